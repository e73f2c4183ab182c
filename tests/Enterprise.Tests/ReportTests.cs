/*
 * Runs each report with the same arguments the front end uses and checks the rows it returns, the
 * message it leaves in gcErrormessage, and what it leaves in gcConn and moDataadapter afterwards.
 * Newsession writes the test's XML to reports.xml and builds a session around it. The connection
 * is opened or left closed depending on the test. The failure tests compare the session's message
 * with the text newly appended to ErrorLog.txt.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs the reports as the front end does, each on a fresh stand-in connection to a data file
    /// that the test writes. One class, so the tests run one at a time and share ErrorLog.txt
    /// safely.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// After the XML is read into a DataSet, each repeated child element becomes a table.
        /// Tmemberln gets two rows, and NETPOSITION and openposition_saudavgrate get one row each.
        /// The adapter returns the first table whose name appears as a whole word in the query.
        /// </summary>
        private const string gcData =
            "<reports>" +
            "<Tmemberln><memberid>M1</memberid></Tmemberln>" +
            "<Tmemberln><memberid>M2</memberid></Tmemberln>" +
            "<NETPOSITION><PARTY_CODE>C1</PARTY_CODE></NETPOSITION>" +
            "<openposition_saudavgrate><clientcode>C1</clientcode><clientname>Asha</clientname><clientadd2>Park St</clientadd2>" +
            "<clientadd3>Pune</clientadd3><clientmobile>98</clientmobile><ACTIVEORSQUAREOFFFLAG>0</ACTIVEORSQUAREOFFFLAG></openposition_saudavgrate>" +
            "</reports>";

        private readonly LdAddon.ldclasslibrary moLdAddon = new LdAddon.ldclasslibrary();
        /// <summary>
        /// One date, taken when the test object is created, fills every date argument of a report.
        /// </summary>
        private readonly DateTime gdToday = DateTime.Today;

        /// <summary>
        /// When tlOpen is false the connection's State keeps its default, ConnectionState.Closed,
        /// because nothing reads the file.
        /// </summary>
        private static Ldcommon.ldclasslibrary Newsession(string tcData, bool tlOpen)
        {
            string lcFile = Path.Combine(AppContext.BaseDirectory, "reports.xml");
            // The file is overwritten on each call, so each session sees only the data its test
            // passed in; the constructor only records the path, and Open reads the file later.
            File.WriteAllText(lcFile, tcData);
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcFirmnumber = "F01";
            loLdcommon.gcUserid = "ADMIN";
            loLdcommon.gcBranchid = "HO";
            loLdcommon.gcConn = new OracleConnection("Data Source=" + lcFile);
            if (tlOpen)
            {
                loLdcommon.gcConn.Open();
            }
            return loLdcommon;
        }

        private DataTable Clientlist(Ldcommon.ldclasslibrary loLdcommon)
        {
            return new globalreports.globaldetails().getClientlisttable(5, 0, "", "", "", "", "", loLdcommon, "");
        }

        private DataTable Notional(Ldcommon.ldclasslibrary loLdcommon)
        {
            return new portfolioposition.portpos().Futuresnotionalplincl(1, "", 1, "", 0, 0, gdToday, gdToday, 0, 0, 0, "", "", "", 0, "", "", false, "", 0, 0, gdToday, "", loLdcommon, "", "", moLdAddon, 0);
        }

        private DataTable Billfinance(Ldcommon.ldclasslibrary loLdcommon)
        {
            return new billplusfinance.billfinance().getBillplusfinance(gdToday, gdToday, gdToday, gdToday, 1, "", 1, "", "", "", "", loLdcommon, moLdAddon, "", "", "", "");
        }

        [Fact]
        public void Clientlist_returns_the_members_and_releases_the_connection()
        {
            Ldcommon.ldclasslibrary loLdcommon = Newsession(gcData, true);
            DataTable loDatatable = Clientlist(loLdcommon);
            // Two rows, one for each Tmemberln element, M1 and M2.
            Assert.Equal(2, loDatatable.Rows.Count);
            Assert.Equal("Total count: 2", loLdcommon.gcErrormessage);
            // The test expects the report to clear the session's connection once it has finished.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Notional_returns_the_positions_and_releases_the_connection()
        {
            Ldcommon.ldclasslibrary loLdcommon = Newsession(gcData, true);
            DataTable loDatatable = Notional(loLdcommon);
            Assert.Equal("C1", loDatatable.Rows[0]["PARTY_CODE"]);
            Assert.Equal("Query Output=1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // Unlike the other reports, this one is also expected to clear the session's adapter.
            Assert.Null(loLdcommon.moDataadapter);
        }

        [Fact]
        public void Billfinance_composes_the_address_and_releases_the_connection()
        {
            Ldcommon.ldclasslibrary loLdcommon = Newsession(gcData, true);
            DataTable loDatatable = Billfinance(loLdcommon);
            // The address is built from name, add2, add3 and mobile, each followed by a space:
            // "Asha " + "Park St " + "Pune " + "98 ".
            Assert.Equal("Asha Park St Pune 98 ", loDatatable.Rows[0]["clientaddress"]);
            // The four source columns are expected to be gone once they have been merged into
            // clientaddress.
            Assert.False(loDatatable.Columns.Contains("clientname") || loDatatable.Columns.Contains("clientadd2") || loDatatable.Columns.Contains("clientadd3") || loDatatable.Columns.Contains("clientmobile"));
            Assert.Equal("No of Records:1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Each_report_refuses_a_closed_connection()
        {
            // Each report checks the connection itself and returns null. The three reports use
            // different texts: Billfinance's text is errcode.lderr002, which Notional's literal
            // matches.
            Ldcommon.ldclasslibrary loLdcommon = Newsession(gcData, false);
            Assert.Null(Clientlist(loLdcommon));
            Assert.Equal("Database connection is not open", loLdcommon.gcErrormessage);

            // Each report gets a fresh unopened session, so no report sees the state the previous
            // one left behind.
            loLdcommon = Newsession(gcData, false);
            Assert.Null(Notional(loLdcommon));
            Assert.Equal("Connection Not Open", loLdcommon.gcErrormessage);

            loLdcommon = Newsession(gcData, false);
            Assert.Null(Billfinance(loLdcommon));
            Assert.Equal(Ldcommon.ErrorRec.errcode.lderr002, loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Each_report_returns_null_and_logs_when_its_query_fails()
        {
            string lcLogfile = Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");
            Func<Ldcommon.ldclasslibrary, DataTable>[] laReports = { Clientlist, Notional, Billfinance };
            string[] laMethods = { "getClientlisttable", "Futuresnotionalplincl", "getBillplusfinance" };
            for (int lnIndex = 0; lnIndex < laReports.Length; lnIndex++)
            {
                // The log's length is taken before the call, so only the entry this report writes
                // is searched.
                int lnLoglength = File.Exists(lcLogfile) ? File.ReadAllText(lcLogfile).Length : 0;
                // The data holds only a table named Other, so the adapter finds none of the tables
                // the report's query names and throws ORA-00942.
                Ldcommon.ldclasslibrary loLdcommon = Newsession("<reports><Other><x>1</x></Other></reports>", true);
                Assert.Null(laReports[lnIndex](loLdcommon));
                Assert.Contains("ORA-00942", loLdcommon.gcErrormessage);
                Assert.Contains(laMethods[lnIndex], loLdcommon.gcErrormessage);
                // The same message the report leaves in the session must appear in the newly
                // appended part of the log.
                Assert.Contains(loLdcommon.gcErrormessage, File.ReadAllText(lcLogfile).Substring(lnLoglength));
            }
        }

        [Fact]
        public void Notional_keeps_the_connection_open_for_the_gst_bill()
        {
            Ldcommon.ldclasslibrary loLdcommon = Newsession(gcData, true);
            // The test expects that when the caller is named CLWISE_BILLGST, the report keeps both
            // the connection and the adapter.
            Assert.NotNull(CLWISE_BILLGST(loLdcommon));
            Assert.Equal(ConnectionState.Open, loLdcommon.gcConn.State);
            Assert.NotNull(loLdcommon.moDataadapter);
        }

        /// <summary>
        /// Named as the GST bill that calls the report, which keeps the connection for its own
        /// next query.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataTable CLWISE_BILLGST(Ldcommon.ldclasslibrary loLdcommon)
        {
            // Same arguments as Notional; only the calling method's name differs, and NoInlining
            // keeps this frame on the call stack.
            return new portfolioposition.portpos().Futuresnotionalplincl(1, "", 1, "", 0, 0, gdToday, gdToday, 0, 0, 0, "", "", "", 0, "", "", false, "", 0, 0, gdToday, "", loLdcommon, "", "", moLdAddon, 0);
        }

        [Fact]
        public void Inputstringsplitter_returns_the_numbered_piece_or_empty()
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            // The input splits on '~' into three pieces; piece 2 is " and a=1" with its leading
            // space kept.
            Assert.Equal(" and a=1", loLdcommon.Inputstringsplitter(" and x=0~ and a=1~ and b=2", 2));
            // Part 4 exceeds the three pieces, so an empty string comes back instead of an index
            // error.
            Assert.Equal(string.Empty, loLdcommon.Inputstringsplitter(" and x=0~ and a=1~ and b=2", 4));
        }
    }
}
