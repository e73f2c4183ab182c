// Stand-in for Oracle's client and an Oracle database together, which can't be had here. The
// database is a DataSet XML file: its tables are the database's tables. No SQL runs.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// A connection to the stand-in database named by the connection string's Data Source.
    /// </summary>
    public class OracleConnection
    {
        private readonly string gcDatasource;
        internal DataSet moDatabase = new DataSet();

        public OracleConnection(string tcConnectionstring)
        {
            DbConnectionStringBuilder loBuilder = new DbConnectionStringBuilder();
            loBuilder.ConnectionString = tcConnectionstring;
            gcDatasource = Convert.ToString(loBuilder["Data Source"]);
        }

        public ConnectionState State { get; private set; }

        /// <summary>
        /// Reads the database's tables from the DataSet XML file.
        /// </summary>
        public void Open()
        {
            DataSet loDatabase = new DataSet();
            loDatabase.ReadXml(gcDatasource);
            moDatabase = loDatabase;
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
