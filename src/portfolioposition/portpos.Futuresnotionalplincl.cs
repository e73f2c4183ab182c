/*
 * Builds and runs one Oracle query over futures net positions on the NFO and BFO exchanges, each
 * joined to a series lookup, and returns the rows as a DataTable, or null on failure. The public
 * method gathers filter fragments for branch, folder, exchange, book type, settlement, firm, date
 * and client from its arguments and from the shared loLdcommon session state. Some fragments are
 * spliced in as literals; others become named bind parameters produced by Bindlist. Most fragments
 * are built twice, once for alias A inside the PS1 common table expression and once for alias B in
 * the outer query. The connection on loLdcommon must be open on entry, and it and the adapter are
 * closed and disposed on exit unless the caller is CLWISE_BILLGST.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
using StackTrace = System.Diagnostics.StackTrace;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data.Common;


namespace portfolioposition
{
    public partial class portpos : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success, with gcErrormessage set to the row count. On any
        /// failure it returns null, with gcErrormessage explaining why. Connection state, branch
        /// rights and folder flags are read from loLdcommon rather than from the arguments.
        /// </summary>
        public DataTable Futuresnotionalplincl(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, string tchavingfilter, string tcTransactiontype, Boolean tlIgnorebroughtforward, string tcClientfilter, int tnIgnoreExtra, int tnMarkethistory, DateTime tdMarketdate, string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon, string tcProductfilter, string tcScripfilter, LdAddon.ldclasslibrary loLdAddon, int tnExcludeOptionsbf)
        {
            string lcSqlStatement = String.Empty;
            string lcTablealias, lcTablealias1, lcBranchcode, lcBranchcode1, lcExchangefilter, lcExchangefilter1, lcBooktypefilter, lcBooktypefilter1, lcSettlementstring, lcSettlementstring1, lcEndsettlementfilter, lcEndsettlementfilter1, lcFirmfilter, lcFirmfilter1, lcDatefilter, lcDatefilter1, lcFolderfilter, lcHavingfilter, lcIgnorebroughtfilter;
            DataTable loDatatable;

            try
            {
                // An unopened connection ends the call at once, but the finally block still runs,
                // so for most callers gcConn is disposed and set to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Not Open";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is refused. A 32-bit OS passes this check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Non 64Bit Process not allowed on this computer";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Every fragment is reset before use. Fragments left null append nothing when
                // concatenated, so only the ones assigned below shape the SQL.
                lcTablealias = null;
                lcTablealias1 = null;
                lcBranchcode = null;
                lcBranchcode1 = null;
                lcExchangefilter = null;
                lcExchangefilter1 = null;
                lcBooktypefilter = null;
                lcBooktypefilter1 = null;
                lcSettlementstring = null;
                lcSettlementstring1 = null;
                lcEndsettlementfilter = null;
                lcEndsettlementfilter1 = null;
                lcFirmfilter = null;
                lcFirmfilter1 = null;
                lcHavingfilter = null;
                lcIgnorebroughtfilter = null;
                lcSqlStatement = string.Empty;
                lcDatefilter = "";
                lcDatefilter1 = "";
                lcFolderfilter = "";

                // Branch restrictions apply only when the branch id starts with "C" and is not
                // exactly "CO". An empty branch id makes Substring throw, and the catch then
                // returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "C" && loLdcommon.gcBranchid != "CO")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        
                        int lnLoop = 0;

                        // Up to 75 sub-branches, or any count under individual login, become an
                        // inline OR list. Larger sets are resolved by a subquery against the
                        // USER_RIGHTS table in the common database for this firm and user.
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            lcBranchcode = " and ( "; lcBranchcode1 = " and ( ";
                            for (lnLoop = 0; lnLoop <= loLdcommon.gaSubbranchho.Length - 1; lnLoop++)
                            {
                                lcBranchcode = lcBranchcode + " A.BRANCH_CD ='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
                                lcBranchcode1 = lcBranchcode1 + " B.BRANCH_CD ='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
                                // The chain closes at the last entry or at the first blank entry
                                // after the current one. For example, ["01","02",""] gives " and (
                                // A.BRANCH_CD ='01' OR  A.BRANCH_CD ='02' ) ".
                                if ((lnLoop + 1) <= loLdcommon.gaSubbranchho.Length - 1 && loLdcommon.gaSubbranchho[lnLoop + 1].Trim() != string.Empty)
                                {
                                    lcBranchcode = lcBranchcode + " OR ";
                                    lcBranchcode1 = lcBranchcode1 + " OR ";
                                }
                                else
                                {
                                    lcBranchcode = lcBranchcode + " ) ";
                                    lcBranchcode1 = lcBranchcode1 + " ) ";
                                    break;
                                }

                            }
                        }
                        else
                        {
                            lcBranchcode = " and ( A.BRANCH_CD IN (Select BRANCH_CD FROM " + loLdcommon.gcCommonDatabase + ".USER_RIGHTS WHERE FIRM_ID = '" + loLdcommon.gcFirmnumber + "' AND USER_ID ='" + loLdcommon.gcUserid + "')";
                            lcBranchcode = lcBranchcode + " ) ";
                            lcBranchcode1 = " and ( B.BRANCH_CD IN (Select BRANCH_CD FROM " + loLdcommon.gcCommonDatabase + ".USER_RIGHTS WHERE FIRM_ID = '" + loLdcommon.gcFirmnumber + "' AND USER_ID ='" + loLdcommon.gcUserid + "')";
                            lcBranchcode1 = lcBranchcode1 + " ) ";

                        }

                        // The enabled flag picks one BRANCH_CDn column per entry in a fixed
                        // precedence order. A relationship flag alone enters this block but falls
                        // through to the final else, which uses BRANCH_CD3.
                        if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                        {
                            lnLoop = 0;
                            lcFolderfilter += " and ( ";
                            for (lnLoop = 0; lnLoop <= loLdcommon.gaSubbranchcode.Length - 1; lnLoop++)
                            {
                                if (loLdcommon.gnFamilyfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD1 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD2 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else if (loLdcommon.gnDealerfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD4 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else if (loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD5 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else if (loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    // Cross-dealer matches on either the BRANCH_CD4 or the
                                    // BRANCH_CD5 column. The two tests sit inside the shared
                                    // parentheses, so they join the surrounding OR chain.
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD4 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "' OR BRANCH_CD5='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD6 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";

                                }
                                else if (loLdcommon.gnIntroducerfilter == 1)
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD7 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                }
                                else
                                {
                                    lcFolderfilter = lcFolderfilter + "BRANCH_CD3 ='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";

                                }
                                // Uses the same stop rule as the branch list: the parenthesis
                                // closes at the last entry or before the first blank one.
                                if ((lnLoop + 1) <= loLdcommon.gaSubbranchcode.Length - 1 && loLdcommon.gaSubbranchcode[lnLoop + 1].Trim() != string.Empty)
                                {
                                    lcFolderfilter = lcFolderfilter + " OR ";
                                }
                                else
                                {
                                    lcFolderfilter = lcFolderfilter + " ) ";
                                    break;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Without sub-branch HO rights, the query is limited to the user's single
                        // branch code.
                        lcBranchcode = " and A.BRANCH_CD = '" + loLdcommon.gcBranchcode + "'";
                        lcBranchcode1 = " and B.BRANCH_CD = '" + loLdcommon.gcBranchcode + "'";
                    }
                }
                loDatatable = new DataTable();
                string lcFoldercode = string.Empty;
                string lcFoldercodecl = string.Empty;
                // Inputstringsplitter builds two fragments from the client filter, with modes 2
                // and 20. The first goes into the inner PS1 query and the second into the outer
                // query. An empty filter leaves both empty.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    lcFoldercode = loLdcommon.Inputstringsplitter(tcClientfilter, 2);
                    lcFoldercodecl = loLdcommon.Inputstringsplitter(tcClientfilter, 20);
                }
                // A single parameter list serves every Bindlist call, so the generated names stay
                // unique across all the filters.
                List<OracleParameter> loParameters = new List<OracleParameter>();
                lcTablealias = "A.";
                lcTablealias1 = "B.";
                // Exchange and book-type lists are bound only when tnEntireexchange is 0. Book
                // type also needs tnEntirebooktype to be 0.
                lcExchangefilter = tnEntireexchange == 0 ? Bindlist(lcTablealias + "EXCHANGE_CD", tcExchangecode, loParameters) : "";
                lcExchangefilter1 = tnEntireexchange == 0 ? Bindlist(lcTablealias1 + "EXCHANGE_CD", tcExchangecode, loParameters) : "";
                lcBooktypefilter = tnEntireexchange == 0 && tnEntirebooktype == 0 ? Bindlist(lcTablealias + "book_type", tcBooktypecode, loParameters) : "";
                lcBooktypefilter1 = tnEntireexchange == 0 && tnEntirebooktype == 0 ? Bindlist(lcTablealias1 + "book_type", tcBooktypecode, loParameters) : "";
                lcSettlementstring = "";
                lcSettlementstring1 = "";
                if (tnEntireexchange == 0)
                {
                    // A settlement filter is added only when both bounds are non-zero. Equal
                    // bounds give an equality test; for example, 5 and 8 give "SETT_NO >= 5 and
                    // SETT_NO <= 8".
                    if (tnStartsettlement != 0 && tnEndSettlement != 0)
                    {
                        if (tnStartsettlement == tnEndSettlement)
                        {
                            lcSettlementstring = " and " + lcTablealias + "SETT_NO = " + tnStartsettlement.ToString();
                            lcSettlementstring1 = " and " + lcTablealias1 + "SETT_NO = " + tnStartsettlement.ToString();

                        }
                        else
                        {
                            lcSettlementstring = " and " + lcTablealias + "SETT_NO >= " + tnStartsettlement.ToString() + " and " + lcTablealias + "SETT_NO <= " + tnEndSettlement.ToString();
                            lcSettlementstring1 = " and " + lcTablealias1 + "SETT_NO >= " + tnStartsettlement.ToString() + " and " + lcTablealias1 + "SETT_NO <= " + tnEndSettlement.ToString();
                        }
                    }
                }
                // With tnIgnorefirmnumber at 0, CL_CODE is matched to the session firm number as a
                // literal. Otherwise the '~'-separated tcFirmfilter is bound as parameters.
                lcFirmfilter = (tnIgnorefirmnumber == 0) ? " and " + lcTablealias + "CL_CODE = '" + loLdcommon.gcFirmnumber + "' " : Bindlist(lcTablealias + "CL_CODE", tcFirmfilter, loParameters);
                lcFirmfilter1 = (tnIgnorefirmnumber == 0) ? " and " + lcTablealias1 + "CL_CODE = '" + loLdcommon.gcFirmnumber + "' " : Bindlist(lcTablealias1 + "CL_CODE", tcFirmfilter, loParameters);
                
                // Dates go in as quoted dd-MMM-yyyy literals. The month abbreviation comes from
                // the current culture. Equal start and end dates give a single-day equality test.
                if (tdStartdate == tdEnddate)
                {
                    lcDatefilter = " and " + lcTablealias + "R_TOBEACCDATE = '" + tdStartdate.ToString("dd-MMM-yyyy")  + "'  ";
                    lcDatefilter1 = " and " + lcTablealias1 + "R_TOBEACCDATE = '" + tdStartdate.ToString("dd-MMM-yyyy")  + "'  ";
                }
                else
                {
                    lcDatefilter = " and " + lcTablealias + "R_TOBEACCDATE >= '" + tdStartdate.ToString("dd-MMM-yyyy")  + "' and " + lcTablealias + "R_TOBEACCDATE <= '" + tdEnddate.ToString("dd-MMM-yyyy")  + "'  ";
                    lcDatefilter1 = " and " + lcTablealias1 + "R_TOBEACCDATE >= '" + tdStartdate.ToString("dd-MMM-yyyy")  + "' and " + lcTablealias1 + "R_TOBEACCDATE <= '" + tdEnddate.ToString("dd-MMM-yyyy")  + "'  ";
                }
                lcHavingfilter = "";

                lcSqlStatement += " WITH PS1 AS" + Environment.NewLine;
                lcSqlStatement += " (" + Environment.NewLine;
                // PARTY_CODE takes the short name when the client master flags ACTUAL_FOLIO = '1'.
                // SERIES concatenates instrument, symbol, expiry as DDMONYYYY and strike price
                // into one join key.
                lcSqlStatement += " SELECT BRANCH_CD,CASE WHEN B1.ACTUAL_FOLIO = '1' THEN A.SHORTNAME ELSE A.PARTY_CODE END AS PARTY_CODE,SCRIP_CD,INSTRUMENT||SYMBOL||(to_char(expirydate,'DDMONYYYY'))||STRIKE_PRICE AS SERIES," + Environment.NewLine;
                lcSqlStatement += " LOT_SIZE,AVGRATE_NET,QTY_NET," + Environment.NewLine;
                // BALANCE is the signed position value. For example, an average rate of 250.5 and
                // a net quantity of -100 give -25050.
                lcSqlStatement += " AVGRATE_NET * QTY_NET AS BALANCE," + Environment.NewLine;
                lcSqlStatement += " 0 AS INTERBALANCE" + Environment.NewLine;
                lcSqlStatement += " FROM NETPOSITION A" + Environment.NewLine;
                lcSqlStatement += " LEFT OUTER JOIN EVRANOR_BACKOFFICE.CLIENT_MASTER B1 ON (A.CL_CODE = B1.CL_CODE)" + Environment.NewLine;
                // PS1 keeps only futures instruments from the NFO and BFO exchanges. The fragments
                // appended below narrow it further.
                lcSqlStatement += " WHERE A.EXCHANGE IN ('NFO','BFO') AND INSTRUMENT LIKE 'FUT%'" + Environment.NewLine;
                lcSqlStatement = lcSqlStatement + lcEndsettlementfilter + lcIgnorebroughtfilter + lcHavingfilter;
                lcSqlStatement = lcSqlStatement + lcExchangefilter + lcBooktypefilter + lcSettlementstring + lcFirmfilter + lcBranchcode + lcFolderfilter;
                lcSqlStatement = lcSqlStatement + tcMainstring + tcSubstring + lcDatefilter + lcFoldercode;
                if (tnIgnorefirmnumber == 0)
                    lcSqlStatement += "  AND A.CL_CODE = '" + loLdcommon.gcFirmnumber + "'" + Environment.NewLine;
                if (tnExcludeOptionsbf == 1)
                {
                    lcSqlStatement += " AND A.INSTRUMENT NOT LIKE 'OPT%'" + Environment.NewLine;
                }
                lcSqlStatement += " )" + Environment.NewLine;
                lcSqlStatement += " " + Environment.NewLine;
                lcSqlStatement += " " + Environment.NewLine;
                lcSqlStatement += " " + Environment.NewLine;
                lcSqlStatement += " " + Environment.NewLine;
                lcSqlStatement += " " + Environment.NewLine;
                // SYMBOL joins SCRIP_CD with 'FUTSTK' when SERIES equals exactly 'FUTSTK', and
                // with 'EQT' otherwise.
                lcSqlStatement += " SELECT PARTY_CODE,BRANCH_CD,SCRIP_CD,SERIES,SCRIP_CD || CASE  WHEN SERIES = 'FUTSTK' THEN SERIES ELSE 'EQT' END AS SYMBOL," + Environment.NewLine;
                lcSqlStatement += " BALANCE,L_DATE,SETT_NO,SETT_TYPE,DUE_DATE,LASTTRDRATE,VAMCOST,VARMARGIN,COALMARGIN,COALMARGINAMT,COALMARGINRATE,LASTEP,CLOSEADJMARGIN," + Environment.NewLine;
                lcSqlStatement += " S_BEXCOST,S_BEXBALANCE,PURIFIED_QTY,S_BACOST,OLD_BEXBALANCE,NEW_BEXBALANCE,STMARGIN,GROSS_UTILISED,CALLPUTCALC,INTRINSICVALUE,S_ADMINCD,S_PARTYCD" + Environment.NewLine;
                // The two CASE columns split QTY_NET into a positive side and an absolute negative
                // side. For example, -40 gives 0 and 40, and 60 gives 60 and 0.
                lcSqlStatement += " FROM (SELECT A.BRANCH_CD,A.PARTY_CODE,A.SETT_TYPE,A.SETT_NO,B.SCRIP_CD,'1900-01-01' AS L_DATE,A.SERIES,0 AS L_SETT_NO,CASE WHEN A.QTY_NET > 0 THEN A.QTY_NET ELSE 0 END," + Environment.NewLine;
                lcSqlStatement += " CASE WHEN A.QTY_NET < 0 THEN ABS(A.QTY_NET) ELSE 0 END,A.BALANCE,0 AS BUYVALUE,0 AS SELLVALUE,A.SHORTQTY," + Environment.NewLine;
                // The many constant columns give the subquery a fixed column layout. Most of them
                // are zero or empty placeholders that the outer SELECT passes through as-is.
                lcSqlStatement += " 0 AS CARRYCOST,0 AS STTBUY,0 AS STTSELL,0 AS PREVIOUSCLOSINGRATE,'' AS TRDTYPE,'D' AS NEWFLAG,0 AS LASTTRDRATE,0 AS DSSHORTAGE,0 AS DSASADMIN,0 AS DSALLOTMENT,0 AS DINDEBIT," + Environment.NewLine;
                lcSqlStatement += " 0 AS SP_AMT,A.SHORTQTY,0 AS VAMCOST,'R' AS REMARKS,0 AS VAMCOSTRATE,0 AS TURNOVERAMT,0 AS BEXAMT,0 AS NOTIONALAMT,A.DUE_DATE,0 AS NEW_BEXAMT,0 AS EXCH_BEXCOST," + Environment.NewLine;
                lcSqlStatement += " 0 AS EXCH_BEXBAL,0 AS NEW_EXCH_BEXBAL,0 AS EXCH_BACOST,0 AS OLD_EXCH_BEXBAL,0 AS CURRPRICE,0 AS INTRINSICVALUE,0 AS MARKETVALUE,0 AS UNREALISEDAMT,0 AS BROKERAGE,0 AS OTHERTAX," + Environment.NewLine;
                lcSqlStatement += " 0 AS OLDBALANCE,A.INTERBALANCE,0 AS NEWBALANCE,0 AS CSPAN,0 AS CSPANMARGIN,0 AS EXPOSUREMARGIN,0 AS HOLDING,0 AS PREMIUMAMOUNT,0 AS REALISEDAMT,0 AS GROSSEXPO," + Environment.NewLine;
                lcSqlStatement += " 0 AS SYMBOLWISESTTINLOT,0 AS VARMARGIN,0 AS LASTEP,0 AS CLOSEADJMARGIN,0 AS PURIFIED_QTY,0 AS S_BEXCOST,0 AS S_BEXBALANCE,0 AS COALMARGINRATE,0 AS COALMARGIN,0 AS COALMARGINAMT," + Environment.NewLine;
                lcSqlStatement += " 0 AS STMARGIN,0 AS GROSS_UTILISED,0 AS CALLPUTCALC,0 AS S_BACOST,0 AS OLD_BEXBALANCE,0 AS NEW_BEXBALANCE,0 AS S_ADMINCD,'' AS S_PARTYCD" + Environment.NewLine;
                lcSqlStatement += " FROM PS1 A " + Environment.NewLine;
                // The B-aliased fragments below are appended straight after this join.
                lcSqlStatement += " LEFT OUTER JOIN portpos_from_borsa B ON A.SERIES = B.SERIES" + Environment.NewLine;
                lcSqlStatement = lcSqlStatement + lcExchangefilter1;
                lcSqlStatement = lcSqlStatement + lcBooktypefilter1 + lcSettlementstring1 + lcFirmfilter1 + lcBranchcode1 + lcEndsettlementfilter1;
                lcSqlStatement = lcSqlStatement + tcMainstring + tcSubstring + lcDatefilter1 + lcFoldercodecl;
                lcSqlStatement += " )" + Environment.NewLine;
                OracleDataAdapter loAdapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Binding by name is needed because the list order (exchange A, exchange B, book
                // A, book B, and so on) differs from the order in which the placeholders appear in
                // the SQL. Positional binding would pair them wrongly.
                loAdapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParameter in loParameters)
                    loAdapter.SelectCommand.Parameters.Add(loParameter);
                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(loDatatable);
                loLdcommon.gcErrormessage = "Query Output=" + loDatatable.Rows.Count;
                // The immediate caller's name is compared upper-cased and trimmed. Only
                // CLWISE_BILLGST gets the connection back still open.
                if (new StackTrace().GetFrame(1).GetMethod().Name.ToUpper().Trim() !="CLWISE_BILLGST")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                }
                // The statement is cleared only on success. If an exception is thrown, the catch
                // logs whatever text was built up to that point.
                lcSqlStatement = String.Empty;
                return loDatatable;

            }
            catch (Exception ex)
            {
                int lnInput = 0;

                if (Regex.IsMatch(ex.StackTrace,@"line \d+"))
                {
                    if (Regex.Match(ex.StackTrace,@"line \d+").Index > 0)
                    {
                        lnInput = Convert.ToInt32(Regex.Match(ex.StackTrace,@"line \d+").Value.Substring(5));
                    }
                }
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Error encountered in " + MethodBase.GetCurrentMethod().Name + " on line : " + lnInput;
                // The error log receives the stack trace, the composed message, the firm number
                // and the SQL text.
                loLdcommon.WriteToErrorLog("NOTIONAL REPORTS", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSqlStatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // This runs after every return path, including the early ones. For callers other
                // than CLWISE_BILLGST, the adapter and the connection are disposed and both
                // references set to null, so a later call needs a freshly assigned connection.
                if (new StackTrace().GetFrame(1).GetMethod().Name.ToUpper().Trim() != "CLWISE_BILLGST")
                {
                    if (loLdcommon.moDataadapter != null)
                        loLdcommon.moDataadapter.Dispose();
                    loLdcommon.moDataadapter = null;
                    if (loLdcommon.gcConn != null)
                        loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }
        }

        /// <summary>
        /// Turns a '~'-separated list into an OR group with one Char parameter per value, named
        /// "pflt" plus the list's current count. For example, "NSE~BSE" with an empty list gives "
        /// and ( A.EXCHANGE_CD = :pflt0 OR A.EXCHANGE_CD = :pflt1)  ".
        /// </summary>
        private static string Bindlist(string tcColumn, string tcValues, List<OracleParameter> loParameters)
        {
            // An empty string still splits into one empty value, and so yields one parameter. A
            // null list throws, and the caller's catch then returns null.
            string[] laValues = tcValues.Split('~');
            string lcClause = " and ( ";
            for (int lnIndex = 0; lnIndex < laValues.Length; lnIndex++)
            {
                // Basing the name on the running count keeps every placeholder unique across
                // repeated calls that share the same list.
                string lcName = "pflt" + loParameters.Count;
                loParameters.Add(new OracleParameter(lcName, OracleDbType.Char, laValues[lnIndex], ParameterDirection.Input));
                lcClause += (lnIndex > 0 ? " OR " : "") + tcColumn + " = :" + lcName;
            }
            return lcClause + ")  ";
        }
    }
}
