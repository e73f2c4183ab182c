/*
 * Runs three reports the way the front end does and prints each report's message and rows. It
 * builds one session object holding the firm, user, branch and year, and reuses it for all three
 * reports. Before each report it gives that session a newly opened connection to the XML data
 * file. Each report is called inside its own using block.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace example
{
    /// <summary>
    /// Does the front end's part: fills the session for one firm and user at head office, opens a
    /// fresh connection for each report, calls it and prints its message and rows.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] taArgs)
        {
            // The first command-line argument names the data file; with no argument, reports.xml
            // in the executable's folder is used.
            string lcDatafile = taArgs.Length > 0 ? taArgs[0] : Path.Combine(AppContext.BaseDirectory, "reports.xml");
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            LdAddon.ldclasslibrary loLdAddon = new LdAddon.ldclasslibrary();
            // These session values stay the same for all three reports; only gcConn is replaced
            // before each one.
            loLdcommon.gcFirmnumber = "F01";
            loLdcommon.gcUserid = "ADMIN";
            loLdcommon.gcBranchid = "HO";
            loLdcommon.gcBranchcode = "HO";
            // The financial year is set twice, once as text and once as a number, because the
            // session keeps both forms.
            loLdcommon.gcFinancialyear = "2026";
            loLdcommon.gnFinancialyear = 2026;
            DateTime ldToday = DateTime.Today;

            using (globalreports.globaldetails loReport = new globalreports.globaldetails())
            {
                // A new connection is opened before every report rather than once in Main, so each
                // report starts with an open gcConn whatever the previous report did with it.
                Openconnection(loLdcommon, lcDatafile);
                Printreport("globaldetails.getClientlisttable", loReport.getClientlisttable(5, 0, "", "", "", "", "", loLdcommon, ""), loLdcommon);
            }

            using (portfolioposition.portpos loReport = new portfolioposition.portpos())
            {
                Openconnection(loLdcommon, lcDatafile);
                Printreport("portpos.Futuresnotionalplincl", loReport.Futuresnotionalplincl(1, "", 1, "", 0, 0, ldToday, ldToday, 0, 0, 0, "", "", "", 0, "", "", false, "", 0, 0, ldToday, "", loLdcommon, "", "", loLdAddon, 0), loLdcommon);
            }

            using (billplusfinance.billfinance loReport = new billplusfinance.billfinance())
            {
                Openconnection(loLdcommon, lcDatafile);
                Printreport("billfinance.getBillplusfinance", loReport.getBillplusfinance(ldToday, ldToday, ldToday, ldToday, 1, "", 1, "", "", "", "", loLdcommon, loLdAddon, "", "", "", ""), loLdcommon);
            }
        }

        private static void Openconnection(Ldcommon.ldclasslibrary loLdcommon, string tcDatafile)
        {
            loLdcommon.gcConn = new OracleConnection("Data Source=" + tcDatafile);
            // Open reads the whole XML file into memory, so a missing or malformed file throws
            // here and ends Main before the report runs.
            loLdcommon.gcConn.Open();
        }

        private static void Printreport(string tcReport, DataTable loDatatable, Ldcommon.ldclasslibrary loLdcommon)
        {
            // The session's message is printed before the null check, so a report that returned no
            // table still shows why.
            Console.WriteLine("== " + tcReport + ": " + loLdcommon.gcErrormessage);
            if (loDatatable == null)
            {
                return;
            }
            foreach (DataRow loRow in loDatatable.Rows)
            {
                // ItemArray holds the row's values in column order; a DBNull value prints as an
                // empty string between the separators.
                Console.WriteLine("   " + string.Join(" | ", loRow.ItemArray));
            }
        }
    }
}
