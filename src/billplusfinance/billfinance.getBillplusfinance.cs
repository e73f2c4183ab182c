/*
 * Builds one large Oracle query that gathers open positions, settlement holdings and ledger cash
 * balances for a firm's clients into a DataTable, then folds each row's client name, two address
 * lines and mobile into one clientaddress column. It first checks the shared connection and the
 * process bitness. It then turns branch and filter settings held on loLdcommon into SQL where
 * fragments and adds the caller's date, client and exchange limits. tnAngleselection picks one of
 * two query shapes. The connection and adapter on loLdcommon are disposed and cleared on every
 * exit path, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;

namespace billplusfinance
{
    public partial class billfinance : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process bitness
        /// check fails, or any exception occurs. On null the reason is left in
        /// loLdcommon.gcErrormessage. On success that field holds the row count instead. The cash
        /// pay-in and pay-out dates bound the open-position, settlement and ledger parts. The
        /// F&amp;O pair bounds only the two later open-position parts. The client code and client
        /// name ranges apply only when both ends are given.
        /// </summary>
        public System.Data.DataTable getBillplusfinance(DateTime tdCashpayindate, DateTime tdCashpayoutdate, DateTime tdFoPayindate, DateTime tdFopayoutdate, int tnEntireexchange, string tcExchangecode, int tnAngleselection, string tcBackend, string tcMainstring, string tcSubstring, string tcClientfilter, Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname)
        {
            // Holds the whole query text as it is built. The catch block passes it to the error
            // log, so a failure while filling the table logs the exact SQL that was sent.
            string lcSqlstring = string.Empty;
            // Each of these holds an SQL fragment that limits rows to the branches the session may
            // see. Each starts with " and", so it can be appended straight after an existing where
            // condition. An empty string means no limit.
            string lcBranchalcwhere, lcSubkalcwhere, lcFamilykalcwhere, lcSubfamilykalcwhere, lcDealerkalcwhere, lcTeamdealerkalcwhere, lcIntroducerkalcwhere;
            DataTable dt;
            // Client-range fragments, one per table alias used in the query: firm_fds columns,
            // a.firm_fbl, a.firm_ft, the client master seen as a, and the bare client master
            // columns.
            string lcclientcodewhere, lcclientcodefilter, lcswhere, lcFwhere, lcClientmasterfilter;
            try
            {
                // The method only reads from an already opened connection. A closed one ends the
                // call with the lderr002 error code, and the finally block still disposes the
                // connection object.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Ldcommon.ErrorRec.errcode.lderr002;
                    return null;
                }
                // A 32-bit process running on a 64-bit system is refused with the lderr185 error
                // code, and the connection is closed before returning null.
                if (System.Environment.Is64BitOperatingSystem == true && System.Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = Ldcommon.ErrorRec.errcode.lderr185;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                lcSqlstring = string.Empty;

                // Every single quote in the four range bounds is doubled. Each value is later
                // placed inside a quoted SQL literal, so a name such as O'Neil becomes O''Neil and
                // stays one literal.
                if (!string.IsNullOrEmpty(tcStartclientcode)) tcStartclientcode = tcStartclientcode.Replace("'", "''");
                if (!string.IsNullOrEmpty(tcEndclientcode)) tcEndclientcode = tcEndclientcode.Replace("'", "''");
                if (!string.IsNullOrEmpty(tcStartclientname)) tcStartclientname = tcStartclientname.Replace("'", "''");
                if (!string.IsNullOrEmpty(tcEndclientname)) tcEndclientname = tcEndclientname.Replace("'", "''");
                // The exchange code list gets the same quote doubling. Its commas are split into
                // separate literals later, when the exchange filter is built.
                if (!string.IsNullOrEmpty(tcExchangecode)) tcExchangecode = tcExchangecode.Replace("'", "''");

                // All branch fragments start empty. When the session's branch id does not match
                // the restricted form checked below, no branch limit is added anywhere in the
                // query.
                lcBranchalcwhere = "";
                lcSubkalcwhere = "";
                lcFamilykalcwhere = "";
                lcSubfamilykalcwhere = "";
                lcDealerkalcwhere = "";
                lcTeamdealerkalcwhere = "";
                lcIntroducerkalcwhere = "";

                int i;
                // A branch limit is built only when gcBranchid starts with "0" and is not exactly
                // "0". Any other branch id leaves every fragment empty, so all branches are
                // returned.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0")
                    {
                        // With gnSubho set to 1, the session covers a list of sub-branches in
                        // gaSubbranchho. Otherwise the single code in gcBranchcode is used (see
                        // the else branch below).
                        if (loLdcommon.gnSubho == 1)
                        {
                            i = 0;
                            // Small lists, 75 entries or fewer, or an individual login, are
                            // written inline as OR conditions. Longer lists are replaced by a
                            // subquery on UserAccess for the firm and user, which keeps the SQL
                            // text short.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // The "1=2 or" seed is always false. It lets every real condition
                                // be joined with "or" in the same way, and the closing ")" is
                                // added inside the loop.
                                lcBranchalcwhere = " and (1=2 or ";
                                lcDealerkalcwhere = " and (1=2 or ";
                                lcSubkalcwhere = " and (1=2 or ";
                                lcFamilykalcwhere = " and (1=2 or ";
                                lcSubfamilykalcwhere = " and (1=2 or ";
                                lcTeamdealerkalcwhere = " and (1=2 or ";
                                // Builds the six fragments together, one condition per entry, each
                                // matching the first 10 characters of a different column. For
                                // {"B1","B2"} the branch fragment becomes " and (1=2 or
                                // substr(alc.alc_id,1,10) = 'B1'  or substr(alc.alc_id,1,10) =
                                // 'B2' )".
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchalcwhere = lcBranchalcwhere + "substr(alc.alc_id,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    lcSubkalcwhere = lcSubkalcwhere + "substr(cln.cln_brkggrp_1,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    lcFamilykalcwhere = lcFamilykalcwhere + "substr(cln.cln_brkggrp_2,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    lcSubfamilykalcwhere = lcSubfamilykalcwhere + "substr(cln.cln_brkggrp_3,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    lcTeamdealerkalcwhere = lcTeamdealerkalcwhere + "substr(cln_teamleaderid,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    lcDealerkalcwhere = lcDealerkalcwhere + "substr(cln_dealerid,1,10) = '" + loLdcommon.gaSubbranchho[i] + "' ";
                                    // An " or " follows only when a next entry exists and is not
                                    // blank. Otherwise the group is closed. A blank entry
                                    // therefore ends the list, and any entries after it are
                                    // ignored.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1 && loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchalcwhere = lcBranchalcwhere + " or ";
                                        lcSubkalcwhere = lcSubkalcwhere + " or ";
                                        lcFamilykalcwhere = lcFamilykalcwhere + " or ";
                                        lcSubfamilykalcwhere = lcSubfamilykalcwhere + " or ";
                                        lcTeamdealerkalcwhere = lcTeamdealerkalcwhere + " or ";
                                        lcDealerkalcwhere = lcDealerkalcwhere + " or ";
                                    }
                                    else
                                    {
                                        // All six fragments are closed at the same point. The
                                        // break makes sure no later entry is added after the
                                        // closing parenthesis.
                                        lcBranchalcwhere = lcBranchalcwhere + ")";
                                        lcSubkalcwhere = lcSubkalcwhere + ")";
                                        lcFamilykalcwhere = lcFamilykalcwhere + ")";
                                        lcSubfamilykalcwhere = lcSubfamilykalcwhere + ")";
                                        lcTeamdealerkalcwhere = lcTeamdealerkalcwhere + ")";
                                        lcDealerkalcwhere = lcDealerkalcwhere + ")";
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The subquery form checks the same six columns against every
                                // BranchCode rows in UserAccess for the current firm and user id,
                                // instead of listing the codes inline.
                                lcBranchalcwhere = " and substr(alc.alc_id,1,10) in ";
                                lcBranchalcwhere = lcBranchalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcBranchalcwhere = lcBranchalcwhere + ")";
                                lcSubkalcwhere = " and substr(cln.cln_brkggrp_1,1,10) in ";
                                lcSubkalcwhere = lcSubkalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcSubkalcwhere = lcSubkalcwhere + ")";
                                lcFamilykalcwhere = " and substr(cln.cln_brkggrp_2,1,10) in ";
                                lcFamilykalcwhere = lcFamilykalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcFamilykalcwhere = lcFamilykalcwhere + ")";
                                lcSubfamilykalcwhere = " and substr(cln.cln_brkggrp_3,1,10) in ";
                                lcSubfamilykalcwhere = lcSubfamilykalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcSubfamilykalcwhere = lcSubfamilykalcwhere + ")";
                                lcDealerkalcwhere = " and substr(cln_dealerid,1,10) in ";
                                lcDealerkalcwhere = lcDealerkalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcDealerkalcwhere = lcDealerkalcwhere + ")";
                                lcTeamdealerkalcwhere = " and substr(cln_teamleaderid,1,10) in ";
                                lcTeamdealerkalcwhere = lcTeamdealerkalcwhere + "(select distinct BranchCode from UserAccess where Firmnumber = '" + loLdcommon.gcFirmnumber + "' and Userid = '" + loLdcommon.gcUserid + "' ";
                                lcTeamdealerkalcwhere = lcTeamdealerkalcwhere + ")";
                            }
                            // A second, narrower limit on top of the branch limit. It applies when
                            // any one of the eight hierarchy flags is 1, and it is matched against
                            // the codes in gaSubbranchcode.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                i = 0;
                                // Seeded with the same always-false "1=2 or" and closed inside the
                                // loop. The fragment is appended to every one of the six union
                                // parts.
                                lcIntroducerkalcwhere = lcIntroducerkalcwhere + " and (1=2 or ";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // Only the first set flag in this order chooses the column:
                                    // Family, SubFamily, Dealer, CurDealer, Crossdealer,
                                    // Teamleader, Introducer. The final else is reached only when
                                    // the relationship flag is the one set. Crossdealer adds two
                                    // OR'd conditions per code, teamleader id and dealer id.
                                    // Dealer and Teamleader match cln_teamleaderid and
                                    // cln_dealerid respectively, as written.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln.cln_brkggrp_1,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln.cln_brkggrp_2,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln_teamleaderid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln_curdealerid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln_teamleaderid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' or substr(cln_dealerid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln_dealerid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln_introducerid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    else
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + "substr(cln.cln_relationshipid,1,10) = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    // Same join-or-close rule as the sub-branch loop: a blank or
                                    // missing next code closes the group and leaves the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1 && loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                    {
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + " or ";
                                    }
                                    else
                                    {
                                        lcIntroducerkalcwhere = lcIntroducerkalcwhere + ")";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch session: each fragment is an equality on the first 10
                            // characters of its column against gcBranchcode. No OR group is
                            // needed, and the hierarchy fragment stays empty.
                            lcBranchalcwhere = " and substr(alc.alc_id,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                            lcSubkalcwhere = " and substr(cln.cln_brkggrp_1,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                            lcFamilykalcwhere = " and substr(cln.cln_brkggrp_2,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                            lcSubfamilykalcwhere = " and substr(cln.cln_brkggrp_3,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                            lcTeamdealerkalcwhere = " and substr(cln_teamleaderid,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                            lcDealerkalcwhere = " and substr(cln_dealerid,1,10) = '" + loLdcommon.gcBranchcode + "' ";
                        }
                    }

                }


                // Target table for the adapter fill. Its columns come from the outer select of the
                // query.
                dt = new System.Data.DataTable();

                // The client-range fragments are reset so that a missing tcClientfilter and a
                // missing code range both add nothing to the query.
                lcclientcodefilter = string.Empty;
                lcswhere = string.Empty;
                lcFwhere = string.Empty;
                lcClientmasterfilter = string.Empty;
                lcclientcodewhere = string.Empty;

                // The pieces read from tcClientfilter are already-formed fragments. They are
                // appended as they are, so each must begin with its own " and".
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    // Pieces 9 to 12 feed the open-position, settlement, F&O open-position and
                    // client-master parts, in that order. Each part uses a different table alias,
                    // so the matching piece must be used with each.
                    lcclientcodefilter = loLdcommon.Inputstringsplitter(tcClientfilter, 9);
                    lcswhere = loLdcommon.Inputstringsplitter(tcClientfilter, 10);
                    lcFwhere = loLdcommon.Inputstringsplitter(tcClientfilter, 11);
                    lcClientmasterfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 12);

                    // Piece 24 is the fragment used by the two ledger parts, which reach client
                    // columns without a table alias.
                    lcclientcodewhere = loLdcommon.Inputstringsplitter(tcClientfilter, 24);
                }
                // A code range is added only when both the start and end codes are present. A
                // start code alone is ignored.
                if (!string.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!string.IsNullOrEmpty(tcEndclientcode))
                    {
                        // The client code is compared as the joined text of three columns, so the
                        // range bounds must be given in that same joined form. For example, tc
                        // "A1", branch "01", sub-broker "X" are compared as "A101X".
                        lcclientcodefilter = lcclientcodefilter + " and (firm_fds_tc || firm_fds_branch_cd|| firm_fds_sub_brk between '" + tcStartclientcode + "' and '" + tcEndclientcode + "') ";
                        lcswhere = lcswhere + " and (a.firm_fbl_tc || a.firm_fbl_branch_cd|| a.firm_fbl_sub_brk between '" + tcStartclientcode + "' and '" + tcEndclientcode + "') ";
                        lcFwhere = lcFwhere + " and (a.firm_ft_tc || a.firm_ft_branch_cd|| a.firm_ft_sub_brk between '" + tcStartclientcode + "' and '" + tcEndclientcode + "') ";
                        // For the client master there is no branch column, so the literal "01"
                        // sits in the middle. A client "A1" with sub-broker "X" is compared as
                        // "A101X", the same form as the other tables.
                        lcClientmasterfilter = lcClientmasterfilter + " and (a.cln_client_code || '01' || a.cln_subbroker between '" + tcStartclientcode + "' and '" + tcEndclientcode + "') ";
                        lcclientcodewhere = lcclientcodewhere + " and (cln_client_code|| '01' || cln_subbroker between '" + tcStartclientcode + "' and '" + tcEndclientcode + "') ";
                    }
                }

                string lcExchangecodefilter = string.Empty;
                // With tnEntireexchange equal to 0, the comma list becomes an IN list over
                // exchange_segment joined with segment_code. For example, "X1,X2" gives IN
                // ('X1','X2'). Any other value adds no exchange limit. Later parts qualify the
                // column names with Replace to match their own aliases.
                lcExchangecodefilter = tnEntireexchange == 0 ? " and exchange_segment || segment_code IN ('" + tcExchangecode.Replace(",", "','") + "') " : "";

                // Two query shapes share one outer select and the same six-part UNION ALL. Mode 1
                // uses settlement holding flag 4 and excludes tds-exempt id 4 in the settlement
                // join. Other values use flag 1 and group settlement also by sales quantity.
                if (tnAngleselection == 1)
                {
                    // The outer select applies DISTINCT to the union of all parts, so rows that
                    // match in every column collapse into one. The result is ordered by branch
                    // name, then client name.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct clientcode, clientname, shortname, holdingquantity, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "initialholdingvalue, marketrate, marketvalue_cashclose, resellybrokerage, sellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, transactiontype, transactiontypebook, resellyqty, sellyqty, resellyholdingqty, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "resellyrate, sellyrate, resellysharebookingprice, sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmename, firmrefno, drcrflag, user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "user_name, branchcode, trade_date, branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, pan_gir_no, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, branchbsecmreg, branchweb, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, statemen_name, statcode, gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from ( ";
                    // Part 1: open positions between the cash pay-in and pay-out dates, with all
                    // amounts set to zero. UNION ALL matches columns by position, so every part
                    // must keep the same column count and order.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select firmitem_openposition_saudavgrate.scripname_hex as clientcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.scripname as clientname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.shortname as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, 0 as initialholdingvalue, 0 as marketrate, 0 as marketvalue_cashclose, 0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, startfodate, endfodate, '' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmname as firmename, firmrefno, firmitem_openposition_saudavgrate.drcr as drcrflag, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.user_id,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.user_name,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchcode, firmitem_openposition_saudavgrate.trade_date,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "scripname_hex, firmpan, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    // The table is aliased as firmitem_openposition_saudavgrate, and the select
                    // list above qualifies its columns with that alias.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate firmitem_openposition_saudavgrate ";

                    // gcFirmnumber is used for both firm_number and lock_number. start_fin_year is
                    // compared here as quoted text taken from gcFinancialyear.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = '" + loLdcommon.gcFinancialyear + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and lock_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // Dates are written as text in the day, three-letter month, four-digit year
                    // pattern. The month abbreviation comes from the current .NET culture, and the
                    // database compares the text with its own date handling.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    // Used unqualified here, since only one table is in scope in this part.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter;
                    // The name range applies to scripname and only when both bounds are given. The
                    // same two-bound rule is repeated in every part.
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and scripname between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }
                    // Adds the client-range piece, the sub-branch fragment on cln_brkggrp_1, and
                    // the hierarchy fragment. Each begins with " and", so the order of appending
                    // does not change the result.
                    lcSqlstring = lcSqlstring + lcclientcodefilter + lcSubkalcwhere + lcIntroducerkalcwhere;

                    // Part 2: settlement holdings summed per grouping and joined to the client
                    // master.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "UNION ALL ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "SELECT firm_Sauda.scripname_hex AS Clientcode, firm_sauda.scripname_rs AS Clientname, firm_sauda.sharename AS shortname,";
                    // Sums run over the grouping of the non-aggregated select columns, so each
                    // distinct combination of scrip, dates and client details yields one row.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "SUM(holdingquantity) AS holdingquantity, SUM(purvalue) AS initialholdingvalue,";
                    // The added term is multiplied by 0.000, and delvamt is 0 in the inner select.
                    // So for non-null values marketrate equals SUM(cl_amt), which is a.CL_RATE1
                    // summed.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "SUM(cl_amt + (SQRT(SQUARE(delvamt-purvalue)))*0.000) as marketrate,";
                    // Closing-rate value: each row's cl_rate1 times its holding quantity, then
                    // summed. For example, 10 shares at 5 plus 4 shares at 5 gives 70.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "SUM(cl_rate1*holdingquantity) as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "SUM(resellybrokerage) AS resellybrokerage,  SUM(sellybrokerage) AS sellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, sum(resellyqty) as resellyqty, sum(sellyqty) as sellyqty, sum(resellyholdingqty) as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0.00 as resellyrate, 0.0000 as sellyrate, 0.0000 as resellysharebookingprice, 0.0000 as sellyresellysharebookingprice,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_partysubsebranchname subbrkarea,cln_join_add1 refadd1,cln_join_add2 refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_join_add3 refadd3,cln_partycode subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "CLN_ADD1 firmaddress4,CLN_ADD2 firmaddress1,CLN_ADD3 firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "CLN_ADD4 firmaddress3,CLN_CITY firmcitystatecountry,CLN_PIN||'/ '||CLN_PHONE1||'/ '||CLN_FAX firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "CLN_NAME AS firmename,cln_father_name AS firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, '' as user_name, '' as branchcode, '' as trade_date,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Firm_FDS_name AS branchname,Firm_FDS_office_add1 AS branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Firm_FDS_office_add2 AS branchadd2, Firm_FDS_office_add3 AS branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd1, clientadd2, clientadd3, clientadd4, clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "CLN_name AS cperson,firm_fds_office_pin AS branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone AS branchphone,firm_fds_office_fax AS branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' AS clientstcn,cln_ffnr as clientffnr,'' AS branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan AS pan_gir_no, Firm_TanNo AS branchtanno, Firm_FDS_NFS AS branchffer, Firm_FDS_MCX_CD_KIOSK AS branchmcxreg, Firm_FDS_CDSL_KIOSK AS branchcdslreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Firm_FDS_NSE_CM_KIOSK branchnsereg,'' AS branchbseecmreg,'' AS branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Firm_FDS_WEB AS branchweb,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    // Middle level: carries the holding figures and the client master address
                    // columns up to the summing select above.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "FROM (SELECT a.Scripname_Hex,a.Scripname_RS,a.CL_RATE1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "c.CL_rate1 purvalue, 0 delvamt, a.CL_RATE1 CL_Amt, a.ShareName,holdingquantity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "resellybrokerage, sellybrokerage, startfodate, endfodate, resellyqty, sellyqty, resellyholdingqty, cln_partysubsebranchname,cln_join_add1,cln_join_add2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_join_add3,cln_partycode,cln_add1,cln_add2,cln_add3,cln_add4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_city,cln_pin,cln_phone1,cln_fax,cln_name ,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_father_name,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_client_code,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_mobile_pager,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_fax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_email_add,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_name AS partyaddress5,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_add1 as partyaddress4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_pin AS partyaddress3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_phone AS partyaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_fax AS partyaddress1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_city  AS partycity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_state AS partystate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_country AS partycountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "CLN_NAME AS cperson,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    // Innermost level: net quantity is purchases minus sales, and both brokerage
                    // columns are that net quantity times cl_rate1. For example, 12 bought and 2
                    // sold at 3 gives 10 and 30.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "FROM (SELECT b.Scripname_Hex,b.SCRIPNAME_RS,b.cl_rate1,b.SHARENAME,";
                    // Net holding from the grouped settlement row. A net of zero still produces a
                    // row.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "b.firm_holding_purchase_qty_rs - b.firm_holding_sales_qty_rs as holdingquantity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(b.firm_holding_purchase_qty_rs - b.firm_holding_sales_qty_rs) * (b.cl_rate1) as resellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(b.firm_holding_purchase_qty_rs - b.firm_holding_sales_qty_rs) * (b.cl_rate1) as sellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, 0 resellyqty, 0 sellyqty, 0 resellyholdingqty,cln.cln_client_code  FROM";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(SELECT firm_holding_partyname_rs,firm_holding_partyname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_purchase_Qty_rs-firm_holding_sales_Qty_rs AS purQty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(P - firm_holding_sales_Qty_rs) AS Delqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_bill_partycode clientcode, firm_holding_partyname_rs firm_holding_scripname ,firm_holding_scripcd_rs firm_holding_scripcd , Firm_Holding_Scripname shortname, firm_holding_scripcd ,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(firm_holding_purchase_Qty_rs) - sum(firm_holding_sales_Qty_rs) as firm_holding_purchase_qty_rs , '' AS pan_gir_no";
                    // Settlement rows are limited by firm, holding flag and settlement date within
                    // the cash range.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "FROM fsfadbfsctrade.settlement WHERE ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // Holding flag 4 is specific to mode 1. The other mode uses 1.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "AND firm_holding_holding_flag = 4 ";
                    // Filters on trade_settlement_date, not startfodate, and uses the cash pay-in
                    // and pay-out pair.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "AND trade_settlement_date >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "AND trade_settlement_date <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    // Adds the settlement client piece (alias a.firm_fbl) with the cln_brkggrp_3
                    // sub-branch fragment and the hierarchy fragment. These are placed before
                    // GROUP BY, so they filter settlement rows before aggregation.
                    lcSqlstring = lcSqlstring + lcswhere + lcSubfamilykalcwhere + lcIntroducerkalcwhere;
                    if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSqlstring = lcSqlstring + Environment.NewLine + "AND firm_holding_partyname_rs between '" + tcStartclientname + "' ";
                        lcSqlstring = lcSqlstring + Environment.NewLine + "AND '" + tcEndclientname + "' ";
                    }
                    // Every non-aggregated column of the settlement select must appear here.
                    // Adding a column to that select without adding it here makes Oracle reject
                    // the query.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "GROUP BY firm_holding_bill_partycode,firm_holding_partyname ,firm_holding_partyname_rs,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_scripcd_rs ,Firm_Holding_Scripname ,firm_holding_scripcd, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_purchase_Qty_rs) b, clntmaster cln ";
                    // Joins grouped holdings to active client master rows by short name equal to
                    // the billing party code. Clients with tds-exempt id 4 are excluded in this
                    // mode.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "WHERE cln.cln_inactive_from = '01-Jan-1900' and cln.cln_short_name = b.clientcode and cln_tds_exempt_id<> 4 ";
                    // Only exchange_segment is qualified with cln. here. segment_code stays
                    // unqualified.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "cln.exchange_segment");

                    // Part 3: open positions again, this time bounded by the F&O pay-in and
                    // pay-out dates rather than the cash dates.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln_client_code, scripname_hex, shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 holdingquantity, 0 initialholdingvalue, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 sellybrokerage, startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmname as firmename, firmrefno, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "pan_gir_no, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    // No alias here, so the exchange filter below is qualified with the full table
                    // name.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = '" + loLdcommon.gcFinancialyear + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and lock_number='" + loLdcommon.gcFirmnumber + "' ";
                    // Uses the F&O client piece (alias a.firm_ft) and the cln_brkggrp_2 fragment.
                    lcSqlstring = lcSqlstring + lcFwhere + lcFamilykalcwhere + lcIntroducerkalcwhere;
                    // These two lines are the only difference in the date range from part 1:
                    // tdFoPayindate and tdFopayoutdate.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdFoPayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdFopayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    // Qualifies exchange_segment with the table name so it is not ambiguous with
                    // other sources in scope.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "openposition_saudavgrate.exchange_segment");
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and scripname between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }

                    // Part 4: open positions joined to the client master as a, bounded by the F&O
                    // dates, with no start_fin_year or lock_number condition.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct b.cln_client_code, b.scripname_hex, b.shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, 0 as initialholdingvalue, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmname as firmename, firmrefno, '' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, pan_gir_no, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    // The client master is aliased a here rather than cln. The fragments appended
                    // below are adjusted to match.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate b, clntmaster a ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where b.firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // The hierarchy fragment is written with the cln. prefix, so Replace swaps it
                    // to a. for this part. Fragments that use bare column names such as
                    // cln_dealerid are unaffected by the swap.
                    lcSqlstring = lcSqlstring + lcClientmasterfilter + lcDealerkalcwhere + lcIntroducerkalcwhere.Replace("cln.", "a.");
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdFoPayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdFopayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    // The join condition comes after the filters. In SQL the order of where
                    // conditions does not change which rows are returned.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and a.cln_client_code = b.cln_client_code ";
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and b.scripname between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }
                    // Qualified with b., since both b and a are in scope.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "b.exchange_segment");

                    // Part 5: each client's ledger balance before the cash pay-in date, credit
                    // minus debit, summed per party code and name.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln.cln_client_code as clientcode, firmcash.firm_ledg_partyname as clientname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, initialbalance as initialholdingvalue,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, null as startfodate, null as endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, cln.cln_partysubsebranchname as subbrkarea,cln.cln_join_add1 as refadd1,cln.cln_join_add2 as refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_join_add3 as refadd3,cln.cln_partycode as subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as firmaddress4,cln.cln_add2 as firmaddress1,cln.cln_add3 as firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add4 as firmaddress3,cln.cln_city as firmcitystatecountry,cln.cln_pin||'/ '||cln.cln_phone1||'/ '||cln.cln_fax as firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as firmename,cln_father_name as firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_name as branchname,firm_fds_office_add1 as branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_add2 as branchadd2, firm_fds_office_add3 as branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as clientadd1, cln.cln_add2 as clientadd2, cln.cln_add3 as clientadd3, cln.cln_add4 as clientadd4, cln.cln_pin as clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as cperson,firm_fds_office_pin as branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone as branchphone,firm_fds_office_fax as branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as clientstcn,cln.cln_ffnr as clientffnr,'' as branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan as pan_gir_no, firm_fds_nfs as branchffer, firm_fds_mcx_cd_kiosk as branchmcxreg, Firm_TanNo as branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_cdsl_kiosk as branchcdslreg, firm_fds_nse_cm_kiosk as branchnsereg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchbseecmreg,'' as branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_web as branchweb,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from (select firm_ledg_partycode,firm_ledg_partyname,";
                    // The CASE repeats the date limit already in the where clause, so in this part
                    // every row counts. For example, credits 100 and debits 30 give an
                    // initialbalance of 70.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(case when trade_date<'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' then ledg_cash_credit_amt-ledg_cash_debit_amt else 0 end) as initialbalance";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.ledger ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number='" + loLdcommon.gcFirmnumber + "' ";
                    // Here start_fin_year is compared to the numeric gnFinancialyear without
                    // quotes, unlike the open-position parts, which quote gcFinancialyear.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date < '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    // Only ledger rows with one of the two listed exchange codes are summed.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and ledg_exch_cd in ('INDEX','NEWFO')";
                    // Grouping by both party code and party name means one party with two name
                    // spellings yields two balance rows.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "group by firm_ledg_partycode,firm_ledg_partyname) firmcash,clntmaster cln ";
                    // Matches ledger party code to client short name for active clients, excluding
                    // tds-exempt id 4.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where cln.cln_inactive_from = '01-jan-1900' and cln.cln_short_name = firmcash.firm_ledg_partycode and cln_tds_exempt_id<> 4 ";
                    // Adds the ledger client piece (piece 24) and the cln_teamleaderid branch
                    // fragment along with the hierarchy fragment.
                    lcSqlstring = lcSqlstring + lcclientcodewhere + lcTeamdealerkalcwhere + lcIntroducerkalcwhere;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_print_name between '" + tcStartclientname + "' ";
                            // In this part the exchange filter, with segment_code qualified as
                            // cln.segment_code, is appended only inside the name-range branch.
                            // Without both name bounds it is not applied here.
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' " + lcExchangecodefilter.Replace("segment_code", "cln.segment_code");
                        }
                    }

                    // Part 6: individual ledger movements within the cash date range, one row per
                    // ledger entry, with credit minus debit as initialholdingvalue.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln.cln_client_code as clientcode, ledg.firm_ledg_partyname as clientname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as shortname, ";
                    // Unlike part 5 this amount is not summed. The outer DISTINCT can still merge
                    // two entries whose columns are all equal.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, ledg_cash_credit_amt-ledg_cash_debit_amt as initialholdingvalue,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, null as startfodate, null as endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, cln.cln_partysubsebranchname as subbrkarea,cln.cln_join_add1 as refadd1,cln.cln_join_add2 as refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_join_add3 as refadd3,cln.cln_partycode as subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as firmaddress4,cln.cln_add2 as firmaddress1,cln.cln_add3 as firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add4 as firmaddress3,cln.cln_city as firmcitystatecountry,cln.cln_pin||'/ '||cln.cln_phone1||'/ '||cln.cln_fax as firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as firmename,cln_father_name as firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_name as branchname,firm_fds_office_add1 as branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_add2 as branchadd2, firm_fds_office_add3 as branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as clientadd1, cln.cln_add2 as clientadd2, cln.cln_add3 as clientadd3, cln.cln_add4 as clientadd4, cln.cln_pin as clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as cperson,firm_fds_office_pin as branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone as branchphone,firm_fds_office_fax as branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as clientstcn,cln.cln_ffnr as clientffnr,'' as branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan as pan_gir_no, firm_fds_nfs as branchffer, firm_fds_mcx_cd_kiosk as branchmcxreg, Firm_TanNo as branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_cdsl_kiosk as branchcdslreg, firm_fds_nse_cm_kiosk as branchnsereg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchbseecmreg,'' as branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_web as branchweb,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    // Ledger and client master are joined in the where clause further down, by
                    // short name equal to party code.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.ledger ledg, clntmaster cln ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number='" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    // These fragments are placed directly after the year condition and before the
                    // date conditions. Each carries its own leading " and".
                    lcSqlstring = lcSqlstring + lcclientcodewhere + lcTeamdealerkalcwhere + lcIntroducerkalcwhere;
                    // Inclusive range over trade_date using the cash dates. Part 5 covers the days
                    // strictly before the start date, so the two parts do not overlap.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and ledg_exch_cd in ('INDEX','NEWFO')";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_inactive_from = '01-jan-1900' and cln.cln_short_name = ledg.firm_ledg_partycode and cln_tds_exempt_id<> 4 ";
                    // Unlike part 5, the exchange filter is always applied here, whether or not a
                    // name range is given.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("segment_code", "cln.segment_code");
                    if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_print_name between '" + tcStartclientname + "' ";
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                    }
                    // Closes the derived table opened by the outer "from (". The ordering applies
                    // to the final distinct result.
                    lcSqlstring = lcSqlstring + Environment.NewLine + ") order by branchname, clientname ";
                }
                else
                {
                    // Mode other than 1: the same outer select and six parts. It differs in the
                    // settlement holding flag, the settlement grouping and join, and where
                    // branchtanno appears in the lists.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct clientcode, clientname, shortname, holdingquantity, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "initialholdingvalue, marketrate, marketvalue_cashclose, resellybrokerage, sellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, transactiontype, transactiontypebook, resellyqty, sellyqty, resellyholdingqty, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "resellyrate, sellyrate, resellysharebookingprice, sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmename, firmrefno, drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "user_id, user_name, branchcode, trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, pan_gir_no, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "from (select firmitem_openposition_saudavgrate.scripname_hex as clientcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.scripname as clientname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.shortname as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, 0 as initialholdingvalue, 0 as marketrate, 0 as marketvalue_cashclose, 0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, startfodate, endfodate, '' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmname as firmename, firmrefno, firmitem_openposition_saudavgrate.drcr as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.user_id,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firmitem_openposition_saudavgrate.user_name,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchcode, firmitem_openposition_saudavgrate.trade_date,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "scripname_hex, firmpan, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate firmitem_openposition_saudavgrate ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = '" + loLdcommon.gcFinancialyear + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and lock_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // Part 1 in this mode is the same as in mode 1: open positions between the
                    // cash dates.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter;
                    if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and scripname between '" + tcStartclientname + "' ";
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                    }
                    // Same fragment set as part 1 in mode 1.
                    lcSqlstring = lcSqlstring + lcclientcodefilter + lcSubkalcwhere + lcIntroducerkalcwhere;

                    // Part 2 for this mode, summing settlement holdings joined to the client
                    // master.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select firm_Sauda.scripname_hex as clientcode, firm_sauda.scripname_rs as clientname, firm_sauda.sharename as shortname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(holdingquantity) as holdingquantity, sum(purvalue) as initialholdingvalue,";
                    // As in mode 1, the square-root term is multiplied by 0.000, so marketrate
                    // reduces to the summed cl_amt for non-null values.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Sum(cl_amt + (sqrt((square(delvamt - purvalue))) * 0.000)) as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "Sum(cl_rate1 * holdingquantity) as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(resellybrokerage) as resellybrokerage, sum(sellybrokerage) as sellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, sum(resellyqty) as resellyqty, sum(sellyqty) as sellyqty, sum(resellyholdingqty) as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0.00 as resellyrate, 0.0000 as sellyrate, 0.0000 as resellysharebookingprice, 0.0000 as sellyresellysharebookingprice,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_partysubsebranchname as subbrkarea,cln_join_add1 as refadd1,cln_join_add2 as refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_join_add3 as refadd3,cln_partycode as subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add1 as firmaddress4,cln_add2 as firmaddress1,cln_add3 as firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add4 as firmaddress3,cln_city as firmcitystatecountry,cln_pin||'/ '||cln_phone1||'/ '||cln_fax as firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_name as firmename,cln_father_name as firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, '' as user_name, '' as branchcode, '' as trade_date,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_name as branchname,firm_fds_office_add1 as branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_add2 as branchadd2, firm_fds_office_add3 as branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd1, clientadd2, clientadd3, clientadd4, clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_name as cperson,firm_fds_office_pin as branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone as branchphone,firm_fds_office_fax as branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as clientstcn,cln_ffnr as clientffnr,'' as branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan as pan_gir_no, firm_fds_nfs as branchffer, firm_fds_mcx_cd_kiosk as branchmcxreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_cdsl_kiosk as branchcdslreg, firm_fds_nse_cm_kiosk as branchnsereg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchbseecmreg,'' as branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_web as branchweb,Firm_TanNo branchtanno,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from (select a.Scripname_Hex,a.Scripname_RS,a.CL_RATE1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "c.CL_rate1 purvalue, 0 delvamt, a.CL_RATE1 CL_Amt, a.ShareName,holdingquantity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "resellybrokerage, sellybrokerage, startfodate, endfodate, resellyqty, sellyqty, resellyholdingqty, cln_partysubsebranchname,cln_join_add1,cln_join_add2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_join_add3,cln_partycode,cln_add1,cln_add2,cln_add3,cln_add4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_city,cln_pin,cln_phone1,cln_fax,cln_name ,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_father_name,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_add4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_client_code,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_mobile_pager,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_fax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_email_add,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_name as partyaddress5,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_add1 as partyaddress4,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_pin as partyaddress3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_phone as partyaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_fax as partyaddress1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_city as partycity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_state as partystate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_dis_country as partycountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln_name as cperson,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "from (select b.Scripname_Hex,b.SCRIPNAME_RS,b.cl_rate1,b.SHARENAME,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "b.firm_holding_purchase_qty_rs-b.firm_holding_sales_qty_rs as holdingquantity,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(b.firm_holding_purchase_qty_rs-b.firm_holding_sales_qty_rs)*(b.cl_rate1) as resellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(b.firm_holding_purchase_qty_rs-b.firm_holding_sales_qty_rs)*(b.cl_rate1) as sellybrokerage,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "startfodate, endfodate, 0 resellyqty, 0 sellyqty, 0 resellyholdingqty,cln.cln_client_code from";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(select firm_holding_partyname_rs,firm_holding_partyname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_purchase_qty_rs-firm_holding_sales_qty_rs as purqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "(p-firm_holding_sales_qty_rs) as delqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_bill_partycode as clientcode, firm_holding_partyname_rs as firm_holding_scripname, firm_holding_scripcd_rs as firm_holding_scripcd, Firm_Holding_Scripname as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(firm_holding_purchase_qty_rs)-sum(firm_holding_sales_qty_rs) as firm_holding_purchase_qty_rs, '' as pan_gir_no";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.settlement ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // Holding flag 1 in this mode, compared with 4 in mode 1.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and firm_holding_holding_flag = 1 ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_settlement_date >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_settlement_date <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + lcswhere + lcSubfamilykalcwhere + lcIntroducerkalcwhere;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and firm_holding_partyname_rs between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }
                    // Unlike mode 1 the grouping also includes firm_holding_sales_qty_rs, so rows
                    // that differ only in sales quantity stay separate before the client join.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "group by firm_holding_bill_partycode,firm_holding_partyname ,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_partyname_rs, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_scripcd_rs ,Firm_Holding_Scripname ,firm_holding_scripcd, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_purchase_qty_rs,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_holding_sales_qty_rs) b,clntmaster cln ";
                    // This join has no tds_exempt_id exclusion, so clients excluded from part 2 in
                    // mode 1 are included here.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where cln.cln_inactive_from = '01-jan-1900' and cln.cln_short_name = b.clientcode ";
                    // Same partial qualification as mode 1: only exchange_segment gets the cln.
                    // prefix.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "cln.exchange_segment");

                    // Part 3, open positions over the F&O date range, matching mode 1.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln_client_code, scripname_hex, shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, 0 as initialholdingvalue, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmname as firmename, firmrefno, '' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, pan_gir_no, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";

                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = '" + loLdcommon.gcFinancialyear + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and lock_number='" + loLdcommon.gcFirmnumber + "' ";
                    // F&O client piece and cln_brkggrp_2 fragment, as in mode 1.
                    lcSqlstring = lcSqlstring + lcFwhere + lcFamilykalcwhere + lcIntroducerkalcwhere;
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdFoPayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdFopayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "openposition_saudavgrate.exchange_segment");
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and scripname between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }

                    // Part 4: open positions joined to the client master as a over the F&O dates.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct b.cln_client_code, b.scripname_hex, b.shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, 0 as initialholdingvalue, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, startfodate, endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, subbrkarea, refadd1, refadd2, refadd3, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "subbrokername, firmaddress4, firmaddress1, firmaddress2, firmaddress3, firmcitystatecountry, firmpinmobrmailfaxetc, firmname as firmename, firmrefno, '' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchname, branchadd1, branchadd2, branchadd3, clientadd1, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "clientadd2, clientadd3, clientadd4, clientpin, ACTIVEORSQUAREOFFFLAG, clientmobile, clientfax, clientemail, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partyaddress5, partyaddress4, partyaddress3, partyaddress2, partyaddress1, partycity, partystate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "partycountry, cperson, branchpin, branchphone, branchfax, clientstcn, clientffnr, branchstcn, pan_gir_no, branchffer, branchmcxreg, branchcdslreg, branchnsereg, branchbseecmreg, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "branchbsecmreg, branchweb, branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.openposition_saudavgrate b, clntmaster a ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where b.firm_number = '" + loLdcommon.gcFirmnumber + "' ";
                    // The cln. to a. swap is needed again, because this part names the client
                    // master a.
                    lcSqlstring = lcSqlstring + lcClientmasterfilter + lcDealerkalcwhere + lcIntroducerkalcwhere.Replace("cln.", "a.");
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and startfodate >= '" + tdFoPayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and endfodate <= '" + tdFopayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and a.cln_client_code = b.cln_client_code ";
                    if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and b.scripname between '" + tcStartclientname + "' ";
                        lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                    }
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("exchange_segment", "b.exchange_segment");

                    // Part 5: opening ledger balance before the cash pay-in date.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln.cln_client_code as clientcode, firmcash.firm_ledg_partyname as clientname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, initialbalance as initialholdingvalue,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, null as startfodate, null as endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, cln.cln_partysubsebranchname as subbrkarea,cln.cln_join_add1 as refadd1,cln.cln_join_add2 as refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_join_add3 as refadd3,cln.cln_partycode as subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as firmaddress4,cln.cln_add2 as firmaddress1,cln.cln_add3 as firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add4 as firmaddress3,cln.cln_city as firmcitystatecountry,cln.cln_pin||'/ '||cln.cln_phone1||'/ '||cln.cln_fax as firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as firmename,cln_father_name as firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_name as branchname,firm_fds_office_add1 as branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_add2 as branchadd2, firm_fds_office_add3 as branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as clientadd1, cln.cln_add2 as clientadd2, cln.cln_add3 as clientadd3, cln.cln_add4 as clientadd4, cln.cln_pin as clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as cperson,firm_fds_office_pin as branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone as branchphone,firm_fds_office_fax as branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as clientstcn,cln.cln_ffnr as clientffnr,'' as branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan as pan_gir_no, firm_fds_nfs as branchffer, firm_fds_mcx_cd_kiosk as branchmcxreg, Firm_TanNo as branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_cdsl_kiosk as branchcdslreg, firm_fds_nse_cm_kiosk as branchnsereg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchbseecmreg,'' as branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_web as branchweb,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from (select firm_ledg_partycode,firm_ledg_partyname,";
                    // The CASE limit matches the where clause on trade_date, so every selected row
                    // adds credit minus debit.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "sum(case when trade_date<'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' then ledg_cash_credit_amt-ledg_cash_debit_amt else 0 end) as initialbalance";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.ledger ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number='" + loLdcommon.gcFirmnumber + "' ";
                    // Condition order differs from mode 1, with the date before the year, but the
                    // filter is the same.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date < '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and ledg_exch_cd in ('INDEX','NEWFO')";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "group by firm_ledg_partycode,firm_ledg_partyname) firmcash,clntmaster cln ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where cln.cln_inactive_from = '01-jan-1900' and cln.cln_short_name = firmcash.firm_ledg_partycode and cln_tds_exempt_id<> 4 ";
                    lcSqlstring = lcSqlstring + lcclientcodewhere + lcTeamdealerkalcwhere + lcIntroducerkalcwhere;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_print_name between '" + tcStartclientname + "' ";
                            // As in mode 1, the exchange filter joins this part only when both
                            // name bounds are given.
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' " + lcExchangecodefilter.Replace("segment_code", "cln.segment_code");
                        }
                    }

                    // Part 6: ledger movements inside the cash date range.
                    lcSqlstring = lcSqlstring + Environment.NewLine + "union all ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "select distinct cln.cln_client_code as clientcode, ledg.firm_ledg_partyname as clientname,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as shortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as holdingquantity, ledg_cash_credit_amt-ledg_cash_debit_amt as initialholdingvalue,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketrate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as marketvalue_cashclose,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellybrokerage, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as sellybrokerage, null as startfodate, null as endfodate, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as transactiontype, '' as transactiontypebook, 0 as resellyqty, 0 as sellyqty, 0 as resellyholdingqty,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "0 as resellyrate, 0 as sellyrate, 0 as resellysharebookingprice, 0 as sellyresellysharebookingprice, cln.cln_partysubsebranchname as subbrkarea,cln.cln_join_add1 as refadd1,cln.cln_join_add2 as refadd2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_join_add3 as refadd3,cln.cln_partycode as subbrokername,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as firmaddress4,cln.cln_add2 as firmaddress1,cln.cln_add3 as firmaddress2,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add4 as firmaddress3,cln.cln_city as firmcitystatecountry,cln.cln_pin||'/ '||cln.cln_phone1||'/ '||cln.cln_fax as firmpinmobrmailfaxetc,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as firmename,cln_father_name as firmrefno,'' as drcrflag,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_id, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as user_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as trade_date, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_name as branchname,firm_fds_office_add1 as branchadd1,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_add2 as branchadd2, firm_fds_office_add3 as branchadd3,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_add1 as clientadd1, cln.cln_add2 as clientadd2, cln.cln_add3 as clientadd3, cln.cln_add4 as clientadd4, cln.cln_pin as clientpin, 0 as ACTIVEORSQUAREOFFFLAG, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdsadd1,firm_fdsadd2,firm_fdsadd3,firm_fdsadd4,firm_fdscity,firm_fdsstate,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fdscountry,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "cln.cln_name as cperson,firm_fds_office_pin as branchpin,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_office_phone as branchphone,firm_fds_office_fax as branchfax,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as clientstcn,cln.cln_ffnr as clientffnr,'' as branchstcn,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_pan as pan_gir_no, firm_fds_nfs as branchffer, firm_fds_mcx_cd_kiosk as branchmcxreg, Firm_TanNo as branchtanno,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_cdsl_kiosk as branchcdslreg, firm_fds_nse_cm_kiosk as branchnsereg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "'' as branchbseecmreg,'' as branchbsecmreg,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "firm_fds_web as branchweb,";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "refshortname, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statemen_name, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "statcode, ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "gstno ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "from fsfadbfsctrade.ledger ledg, clntmaster cln ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "where firm_number='" + loLdcommon.gcFirmnumber + "' ";
                    // The fragments come right after the firm condition here. Each begins with "
                    // and", so placement does not change the result.
                    lcSqlstring = lcSqlstring + lcclientcodewhere + lcTeamdealerkalcwhere + lcIntroducerkalcwhere;
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date >= '" + tdCashpayindate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and trade_date <= '" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "' ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and start_fin_year = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and ledg_exch_cd in ('INDEX','NEWFO')";
                    lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_inactive_from = '01-jan-1900' and cln.cln_short_name = ledg.firm_ledg_partycode and cln_tds_exempt_id<> 4 ";
                    // The exchange filter is applied to this part regardless of the name range.
                    lcSqlstring = lcSqlstring + Environment.NewLine + lcExchangecodefilter.Replace("segment_code", "cln.segment_code");
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and cln.cln_print_name between '" + tcStartclientname + "' ";
                            lcSqlstring = lcSqlstring + Environment.NewLine + "and '" + tcEndclientname + "' ";
                        }
                    }
                    // Closes the outer derived table and orders the distinct result by branch name
                    // and then client name.
                    lcSqlstring = lcSqlstring + Environment.NewLine + ") order by branchname, clientname";
                }
                // The adapter is kept on loLdcommon rather than in a local, and the finally block
                // disposes and clears it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // Fill creates the columns from the result and loads every row. Any SQL error goes
                // to the catch block with the built text still in lcSqlstring.
                loLdcommon.moDataadapter.Fill(dt);
                // Added after Fill, so the query does not need to return this column. It stays
                // DBNull on rows whose client name is blank.
                dt.Columns.Add("clientaddress", typeof(string));
                int lcI = 0;
                // Builds clientaddress row by row. Rows with an empty or whitespace-only client
                // name are skipped.
                for (lcI = 0; lcI <= dt.Rows.Count - 1; lcI++)
                {
                    // The first check rejects null or empty. The inner check also rejects names
                    // made only of spaces, which is what actually decides whether the row is
                    // processed.
                    if (!string.IsNullOrEmpty(Convert.ToString(dt.Rows[lcI]["clientname"])))
                    {
                        if (!string.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[lcI]["clientname"])))
                        {
                            string lakalcname, lakalcadd2, lakalcadd3;
                            string lakalcmobile = string.Empty;
                            // Only rows whose ACTIVEORSQUAREOFFFLAG reads 1 pass their four fields
                            // through kaldecryptvalues. Every other row uses the stored text as
                            // is. The SQL parts that set this column to the literal 0 always take
                            // the plain path.
                            if (Convert.ToInt32(dt.Rows[lcI]["ACTIVEORSQUAREOFFFLAG"]) == 1)
                            {
                                // kaldecryptvalues is called with mode 1 and the shared loLdcommon
                                // for each of the four fields in turn.
                                lakalcname = kaldecryptvalues(dt.Rows[lcI]["clientname"].ToString(), 1, loLdcommon);
                                lakalcadd2 = kaldecryptvalues(dt.Rows[lcI]["clientadd2"].ToString(), 1, loLdcommon);
                                lakalcadd3 = kaldecryptvalues(dt.Rows[lcI]["clientadd3"].ToString(), 1, loLdcommon);
                                lakalcmobile = kaldecryptvalues(dt.Rows[lcI]["clientmobile"].ToString(), 1, loLdcommon);
                            }
                            else
                            {
                                // Convert.ToString turns a DBNull value into an empty string,
                                // which the next step replaces with a space.
                                lakalcname = Convert.ToString(dt.Rows[lcI]["clientname"]);
                                lakalcadd2 = Convert.ToString(dt.Rows[lcI]["clientadd2"]);
                                lakalcadd3 = Convert.ToString(dt.Rows[lcI]["clientadd3"]);
                                lakalcmobile = Convert.ToString(dt.Rows[lcI]["clientmobile"]);
                            }
                            // Empty values become a single space so that Trim below has a string
                            // to work on. Each empty part then still contributes one separating
                            // space.
                            lakalcname = string.IsNullOrEmpty(lakalcname) ? " " : lakalcname;
                            lakalcadd2 = string.IsNullOrEmpty(lakalcadd2) ? " " : lakalcadd2;
                            lakalcadd3 = string.IsNullOrEmpty(lakalcadd3) ? " " : lakalcadd3;
                            lakalcmobile = string.IsNullOrEmpty(lakalcmobile) ? " " : lakalcmobile;
                            // Name, add2, add3 and mobile are trimmed and joined with single
                            // spaces, with a trailing space. For example, "R", empty, "Z", "9"
                            // gives "R  Z 9 ", where the empty add2 leaves two spaces.
                            dt.Rows[lcI]["clientaddress"] = lakalcname.Trim() + " " + lakalcadd2.Trim() + " " + lakalcadd3.Trim() + " " + lakalcmobile.Trim() + " ";
                        }
                    }
                }
                // The four source columns are dropped after the loop, so callers see the combined
                // clientaddress column instead. Other address columns such as clientadd1 remain.
                dt.Columns.Remove("clientname");
                dt.Columns.Remove("clientadd2");
                dt.Columns.Remove("clientadd3");
                dt.Columns.Remove("clientmobile");
                // On success gcErrormessage carries a status text with the final row count, not an
                // error.
                loLdcommon.gcErrormessage = "No of Records:" + dt.Rows.Count.ToString();
                // The text is cleared only after the table is built, so the catch block still logs
                // the SQL if any earlier step fails.
                lcSqlstring = null;
                // The connection is closed before return. The finally block then disposes it and
                // sets loLdcommon.gcConn to null.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return dt;
            }
            catch (Exception ex)
            {
                // Recovers a line number for the message. It stays 0 when the stack trace does not
                // end with ":line N", for example when no line information is available.
                int lnStkline = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    // A match at index 0 would mean the trace is only ":line N" with no frame
                    // text. That case is skipped and the line number stays 0.
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                        lnStkline = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Value.Substring(6));
                }
                // The error text is built in two parts: the exception message, then this method's
                // name and the recovered line number.
                loLdcommon.gcErrormessage = "ERR-2000 : " + ex.Message + System.Environment.NewLine;
                loLdcommon.gcErrormessage += "FUNCTION : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " : Error Line No.: " + lnStkline.ToString();
                // Logs under the "fsctrade" name with the stack trace, the message, the firm
                // number and the SQL text that was built.
                loLdcommon.WriteToErrorLog("fsctrade", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, " ", lcSqlstring);

                // Closes before returning null. The finally block still runs afterwards and
                // disposes the connection.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs on every exit, including the early null returns. It always disposes the
                // adapter and the connection held on loLdcommon and leaves both set to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // After this, gcConn is null, so the caller must give loLdcommon a new, opened
                // connection before the next call. Otherwise the state check at the top fails on a
                // null reference.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
