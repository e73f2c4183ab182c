// Stand-in for Oracle's bind parameter: the stand-in database runs no SQL, so the value is not kept
// (see OracleConnection.cs).
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Char
    }

    public class OracleParameter
    {
        public OracleParameter(string tcName, OracleDbType tnType, object loValue, ParameterDirection tnDirection)
        {
        }
    }
}
