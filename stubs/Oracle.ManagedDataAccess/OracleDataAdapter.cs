// Stand-in for Oracle's data adapter: it runs no SQL, it hands back a table that the query names
// from the stand-in database (see OracleConnection.cs).
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleDataAdapter
    {
        private readonly string gcCommandtext;
        private readonly OracleConnection moConnection;

        public OracleDataAdapter(string tcCommandtext, OracleConnection loConnection)
        {
            gcCommandtext = tcCommandtext;
            moConnection = loConnection;
            SelectCommand = new OracleCommand();
        }

        public OracleCommand SelectCommand { get; }

        /// <summary>
        /// Fills loDatatable with the rows of the first held table whose name the command text
        /// names as a whole word, in any case, and returns their count.
        /// </summary>
        public int Fill(DataTable loDatatable)
        {
            foreach (DataTable loTable in moConnection.moDatabase.Tables)
            {
                if (Regex.IsMatch(gcCommandtext, @"\b" + Regex.Escape(loTable.TableName) + @"\b", RegexOptions.IgnoreCase))
                {
                    loDatatable.Load(loTable.CreateDataReader());
                    return loTable.Rows.Count;
                }
            }
            throw new InvalidOperationException("ORA-00942: table or view does not exist");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Holds the bind settings and parameters that the reports set; Fill runs no SQL, so none is
    /// bound.
    /// </summary>
    public class OracleCommand
    {
        public bool BindByName { get; set; }

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();
    }
}
