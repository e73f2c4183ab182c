using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The session object that the front end fills and hands to each report: the open connection,
    /// the user's firm and branch rights, and the message the report leaves.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;

        public string gcErrormessage;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcCommonDatabase;
        public string gcFirmnumber;
        public string gcUserid;
        public string gcLoginipaddress;
        public string gcFinancialyear;

        public int gnSubho;
        public int gnIndividuallogin;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnAccessControl;
        public int gnFinancialyear;

        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;

        /// <summary>
        /// Returns piece tnPart, counting from 1, of the front end's client filter, whose ready SQL
        /// fragments are joined by '~'; an empty string where there is no such piece.
        /// </summary>
        public string Inputstringsplitter(string tcInput, int tnPart)
        {
            string[] laParts = tcInput.Split('~');
            return tnPart <= laParts.Length ? laParts[tnPart - 1] : string.Empty;
        }

        /// <summary>
        /// Appends one entry with the time and the given values to ErrorLog.txt in the
        /// application's base folder.
        /// </summary>
        public void WriteToErrorLog(string tcModule, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcSqlstatement)
        {
            string lcEntry = DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + Environment.NewLine
                + "Module: " + tcModule + Environment.NewLine
                + "Message: " + tcMessage + Environment.NewLine
                + "Firm: " + tcFirmnumber + Environment.NewLine
                + "User: " + tcUserid + Environment.NewLine
                + "SQL: " + tcSqlstatement + Environment.NewLine
                + "Stack trace: " + tcStacktrace + Environment.NewLine + Environment.NewLine;
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), lcEntry);
        }
    }
}
