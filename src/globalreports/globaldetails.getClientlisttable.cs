/*
 * Builds an Oracle SQL query for one of several member-list reports, runs it on the connection
 * carried by loLdcommon, and returns the rows as a DataTable, or null on any failure. The work
 * happens in stages. First it derives a branch-scope filter and an optional group filter from the
 * login state in loLdcommon. Next it derives a firm and policy filter. A switch on the absolute
 * report number then picks the SELECT text and appends those filters plus the caller's raw
 * fragments. loLdcommon is shared state: it holds the connection, the data adapter and
 * gcErrormessage, which receives either the row count or the error text. The finally block
 * disposes and nulls both the connection and the adapter on every exit, so each call needs a
 * freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace globalreports
{
    public partial class globaldetails : BLL.BllDisposable
    {
        /// <summary>
        /// tnAngleselection chooses the report, and its sign is ignored, so -5 and 5 build the same
        /// query. tcMainstring and tcSubstring are pasted into the WHERE clause as given.
        /// tcFirmFilter is an optional comma-separated firm list. Firm, user, branch and filter
        /// flags are read from loLdcommon.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon, string tcFirmFilter)
        {
            string lcsqlcmd = string.Empty;

            // Created only after the connection and process checks pass, so the early returns
            // never allocate it.
            DataTable loDatatable;
            // Holds the branch-scope condition, such as a branchobr IN list or a single branchobr
            // match; it stays empty for logins the scope block skips.
            String sqlcmd = "";
            // Holds the OR-group condition built from gaSubbranchcode; it stays empty unless one
            // of the group filter flags is set.
            String sqlcmd_angle = "";
            int cnt = 0;
            // Shared policy and firm condition; only reports 5, 18/20/22/28 and 38/40/42 append
            // it.
            string lcMlmpolicyfilter;

            try
            {
                // The finally block still runs after this return, so even a connection that was
                // not open gets disposed and loLdcommon.gcConn ends up null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is refused with a message; on a 32-bit OS the
                // check is skipped and the query proceeds.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Underlying FOX program running on 32-bit, please update the process for supporting 64-bit !";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                loDatatable = new DataTable();

                #region System GenericLogin

                sqlcmd = "";
                sqlcmd_angle = "";
                cnt = 0;

                sqlcmd = "";
                // Scope filtering applies only when gcBranchid starts with "S" and is not exactly
                // "SYSTEM". For every other id both sqlcmd and sqlcmd_angle stay empty, so only
                // the firm, policy and caller filters limit the rows.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    if (loLdcommon.gcBranchid != "SYSTEM")
                    {

                        #region Subbranch handling special process
                        // With gnSubho set, the allowed branches come from gaSubbranchho;
                        // otherwise the else branch restricts to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {


                            cnt = 0;
                            // Up to 75 entries, or any individual login, are inlined as a literal
                            // IN list. Longer lists are resolved on the server by a subquery keyed
                            // on the firm and login id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                sqlcmd = " AND ( a.branchobr IN (";

                                //Loop Array
                                cnt = 0;
                                // Worked trace for ["A","B",""]: 'A' is followed by ",", then 'B'
                                // sees a blank next entry, so it gets ",'ZZZ'))" and the loop
                                // breaks. The result is " AND ( a.branchobr IN ('A','B','ZZZ'))".
                                for (cnt = 0; cnt <= (loLdcommon.gaSubbranchho.Length - 1); cnt++)
                                {
                                    sqlcmd = sqlcmd + "'" + sqlQuote(loLdcommon.gaSubbranchho[cnt]) + "'";
                                    if (cnt + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        // A blank entry marks the end of the used part of the
                                        // array. The literal 'ZZZ' is appended and both
                                        // parentheses are closed, so the entries after it are
                                        // never read.
                                        if (loLdcommon.gaSubbranchho[cnt + 1].Trim() != string.Empty)
                                        {
                                            sqlcmd = sqlcmd + ",";
                                        }
                                        else
                                        {
                                            sqlcmd = sqlcmd + ",'ZZZ'))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only for the last array element; it closes the
                                        // IN list and the outer parenthesis opened above.
                                        sqlcmd = sqlcmd + "))";
                                    }
                                }
                            }
                            else
                            {
                                sqlcmd = " AND ( a.branchobr IN ";
                                // The subquery returns the distinct branches recorded in Tfirmmbr
                                // for this firm and login id whose subbranch equals the given
                                // literal. Both values pass through sqlQuote.
                                sqlcmd = sqlcmd + "( SELECT DISTINCT b.branch FROM Tfirmmbr b WHERE b.subbranch='ZZZZZZZZZZZ' and b.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "' and b.loginid='" + sqlQuote(loLdcommon.gcUserid) + "'";
                                sqlcmd = sqlcmd + " ) ) ";
                            }


                            // The group condition is built only when at least one of these eight
                            // flags equals 1. It is appended after the branch scope, so both must
                            // hold.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {

                                cnt = 0;
                                // Starting with the always-false "1=2" lets every code be added as
                                // a uniform "OR ..." term, with no special case for the first one.
                                sqlcmd_angle = sqlcmd_angle + " AND ( 1=2 ";

                                //Loop Array
                                cnt = 0;
                                for (cnt = 0; cnt <= (loLdcommon.gaSubbranchcode.Length - 1); cnt++)
                                {
                                    // Only the first set flag in this if/else chain decides the
                                    // column, and it is the same for every code. If both
                                    // gnFamilyfilter and gnDealerfilter are 1, only familyobr is
                                    // tested.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.familyobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.subfamilyobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.dealerobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.curdealerobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // In SQL, AND binds tighter than OR, so each code adds one
                                        // alternative: dealerobr matches the code while
                                        // curdealerobr differs from it.
                                        sqlcmd_angle = sqlcmd_angle + "OR a.dealerobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'" + " AND a.curdealerobr<>" + "'" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.teamleaderobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + "OR a.introducerobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    else
                                    {
                                        // Inside the outer flag test, this branch is reached when
                                        // gnRelationshipfilter is the only flag of the chain that
                                        // is set; it matches personalobr.
                                        sqlcmd_angle = sqlcmd_angle + "OR a.personalobr='" + sqlQuote(loLdcommon.gaSubbranchcode[cnt]) + "'";
                                    }
                                    // The group closes at the last element or before the first
                                    // blank entry. For ["X","Y"] with the family flag, the result
                                    // is " AND ( 1=2 OR a.familyobr='X' OR a.familyobr='Y')".
                                    if (cnt + 1 <= (loLdcommon.gaSubbranchcode.Length - 1) && loLdcommon.gaSubbranchcode[cnt + 1].Trim() != string.Empty)
                                    {
                                        sqlcmd_angle = sqlcmd_angle + " ";
                                    }
                                    else
                                    {
                                        sqlcmd_angle = sqlcmd_angle + ")";
                                        break;
                                    }
                                }

                            }

                        }
                        else
                        {
                            // Without sub-branch handling, the scope is the single branch code
                            // from the login.
                            sqlcmd = " AND (a.branchobr= '" + sqlQuote(loLdcommon.gcBranchcode) + "')";
                        }
                        #endregion

                    }
                }
                #endregion

                #region Determine Policy

                // A comma list is quoted first and then each comma becomes "','". "F1,F2" gives
                // a.firm IN ('F1','F2'). A space after a comma is kept inside the next literal, so
                // "F1, F2" yields ' F2'.
                if (!string.IsNullOrEmpty(tcFirmFilter))
                {
                    // Rows whose policy value is '2' are excluded. NVL takes lmlmpolicy from the
                    // backend row and falls back to udf4_general when there is no backend row.
                    lcMlmpolicyfilter = "AND nvl(c.lmlmpolicy,a.udf4_general)<>'2' AND a.firm IN ('" + sqlQuote(tcFirmFilter).Replace(",", "','") + "')";
                }
                else
                {
                    lcMlmpolicyfilter = "AND nvl(c.lmlmpolicy,a.udf4_general)<>'2' AND a.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "'";
                }
                #endregion

                // The absolute value selects the report. A number with no case leaves lcsqlcmd as
                // the empty string, and that empty text is what goes to the adapter.
                switch (Math.Abs(tnAngleselection))
                {

                    #region Personal Member Detail Summary Report (Angel:5)

                    // Report 5 is a UNION ALL of two halves. The first covers members with a
                    // matching Tmemberbackend row; the second covers members without one. Together
                    // each member is listed once per matching backend row, or once if there is
                    // none.
                    case (5):
                        lcsqlcmd = "SELECT a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.icno,a.Joindate,a.fundstotal";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus";
                        lcsqlcmd = lcsqlcmd + ",( case when a.pcmlm=1 then 'Yes' " + " when a.pcmlm=0 then 'No' end) as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",(case when NVL(c.lmlmpolicy,a.udf4_general) = '1' then 'Yes' " + " when NVL(c.lmlmpolicy,a.udf4_general) = '0' then 'No' end) as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case when a.auto_group_member=1 then 'Yes' " + " when a.auto_group_member=0 then 'No' end) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr";
                        // Adding the numeric literal zero leaves bankidnumber unchanged, and ltrim
                        // strips the sign space that to_char leaves. With banklocalcode 'AB' and
                        // bankidnumber 123, savingno is 'AB2123'.
                        lcsqlcmd = lcsqlcmd + ",a.banklocalcode||'2'||ltrim(to_char(0000000000+a.bankidnumber)) as savingno";
                        lcsqlcmd = lcsqlcmd + ",a.accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch";
                        lcsqlcmd = lcsqlcmd + ",a.mgrobr";
                        lcsqlcmd = lcsqlcmd + ",c.sumorderblock";
                        lcsqlcmd = lcsqlcmd + ",c.sumTotal";
                        lcsqlcmd = lcsqlcmd + ",c.sumCash";
                        lcsqlcmd = lcsqlcmd + ",c.sumarrear";
                        lcsqlcmd = lcsqlcmd + ",a.managerlevel";
                        lcsqlcmd = lcsqlcmd + ",e.countyname";
                        lcsqlcmd = lcsqlcmd + ",i.tobrname as d_branchdesc";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a";
                        // This join is written as LEFT OUTER, but the WHERE test
                        // a.businesstype=c.businesstype below drops unmatched members from this
                        // half.
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tcounty e on a.NICTY=e.countycode LEFT OUTER JOIN Tobr i on c.firm=i.firm and c.branch=i.branch and c.tobr=i.tobr";
                        // With access control on, the inner join keeps only rows whose firm and
                        // branchobr are granted to this login in Tuseraccess.
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcsqlcmd = lcsqlcmd + " INNER JOIN Tuseraccess u";
                            lcsqlcmd = lcsqlcmd + " ON a.firm=u.firm";
                            lcsqlcmd = lcsqlcmd + " and a.branchobr=u.branchobr";
                            lcsqlcmd = lcsqlcmd + " and u.loginid='" + sqlQuote(loLdcommon.gcUserid) + "'";
                        }
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 " + lcMlmpolicyfilter + " AND a.businesstype=c.businesstype ";
                        // The fragments are concatenated verbatim with no separator, so
                        // tcMainstring and tcSubstring must each begin with a space and a
                        // connector such as " AND". Both halves receive the same fragments.
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        lcsqlcmd = lcsqlcmd + " UNION ALL ";
                        lcsqlcmd = lcsqlcmd + "SELECT a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.icno,a.Joindate,a.fundstotal";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus";
                        lcsqlcmd = lcsqlcmd + ",( case when a.pcmlm=1 then 'Yes' " + " when a.pcmlm=0 then 'No' end) as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",(case when NVL(c.lmlmpolicy,a.udf4_general) = '1' then 'Yes' " + " when NVL(c.lmlmpolicy,a.udf4_general) = '0' then 'No' end) as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case when a.auto_group_member=1 then 'Yes' " + " when a.auto_group_member=0 then 'No' end) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.banklocalcode||'2'||ltrim(to_char(0000000000+a.bankidnumber)) as savingno";
                        lcsqlcmd = lcsqlcmd + ",a.accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch";
                        lcsqlcmd = lcsqlcmd + ",a.mgrobr";
                        lcsqlcmd = lcsqlcmd + ",c.sumorderblock";
                        lcsqlcmd = lcsqlcmd + ",c.sumTotal";
                        lcsqlcmd = lcsqlcmd + ",c.sumCash";
                        lcsqlcmd = lcsqlcmd + ",c.sumarrear";
                        // These constants stand in for the county, level and branch-description
                        // columns. The second half has no backend row to draw them from, and UNION
                        // ALL needs the same column count in both halves.
                        lcsqlcmd = lcsqlcmd + ",'' as managerlevel";
                        lcsqlcmd = lcsqlcmd + ",'' as countyname";
                        lcsqlcmd = lcsqlcmd + ",'' as d_branchdesc";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tcounty e on a.NICTY=e.countycode LEFT OUTER JOIN Tobr i on c.firm=i.firm and c.branch=i.branch and c.tobr=i.tobr";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcsqlcmd = lcsqlcmd + " INNER JOIN Tuseraccess u";
                            lcsqlcmd = lcsqlcmd + " ON a.firm=u.firm";
                            lcsqlcmd = lcsqlcmd + " and a.branchobr=u.branchobr";
                            lcsqlcmd = lcsqlcmd + " and u.loginid='" + sqlQuote(loLdcommon.gcUserid) + "'";
                        }
                        // This half keeps only members with no backend row. Here NVL in the policy
                        // filter always falls back to a.udf4_general, because c is null.
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 " + lcMlmpolicyfilter + " AND c.businesstype IS NULL ";
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        // ORDER BY 1 applies to the whole union and sorts by memberid, the first
                        // column.
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";

                        break;
                    #endregion

                    #region Agent List (Angel:28)/Block Manager List (Angel:18)/Ins Mgr List (Angel:20)/Personal Sales Order Statistics Report (Angel:22)

                    // These four reports share one query shape and differ only in the manager
                    // columns added below. The DataTable schema therefore varies with the report
                    // number.
                    case (28):
                    case (18):
                    case (20):
                    case (22):
                        lcsqlcmd = "SELECT a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.icno,a.Joindate,a.fundstotal";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus";
                        lcsqlcmd = lcsqlcmd + ",( case when a.pcmlm=1 then 'Yes' " + " when a.pcmlm=0 then 'No' end) as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",(case when NVL(c.lmlmpolicy,a.udf4_general) = '1' then 'Yes' " + " when NVL(c.lmlmpolicy,a.udf4_general) = '0' then 'No' end) as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case when a.auto_group_member=1 then 'Yes' " + " when a.auto_group_member=0 then 'No' end) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.banklocalcode||'2'||ltrim(to_char(0000000000+a.bankidnumber)) as savingno";
                        lcsqlcmd = lcsqlcmd + ",a.accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch";
                        lcsqlcmd = lcsqlcmd + ",a.mgrobr";
                        lcsqlcmd = lcsqlcmd + ",c.sumorderblock";
                        lcsqlcmd = lcsqlcmd + ",c.sumTotal";
                        lcsqlcmd = lcsqlcmd + ",c.sumCash";
                        lcsqlcmd = lcsqlcmd + ",c.sumarrear";
                        lcsqlcmd = lcsqlcmd + ",a.managerlevel";

                        // Report 18 adds manager status and director flag, 22 adds trainer
                        // columns, 28 adds the director flag, and 20 adds only manager id, name
                        // and level name.
                        if (Math.Abs(tnAngleselection) == (18))//Block Manager List
                        {
                            lcsqlcmd = lcsqlcmd + ",c.managerid,c.managername";
                            lcsqlcmd = lcsqlcmd + ",c.lostatus as mgr_status,c.isdirector as d_isdirector";
                            lcsqlcmd = lcsqlcmd + ",c.managerlevelname";
                        }
                        else if (Math.Abs(tnAngleselection) == (22))//Personal Sales Order Statistics Report
                        {
                            lcsqlcmd = lcsqlcmd + ",c.managerid,c.managername";
                            lcsqlcmd = lcsqlcmd + ",c.trainerid as d_trainerid,c.incometrainertype as d_incometrainertype";
                            lcsqlcmd = lcsqlcmd + ",c.managerlevelname";
                        }
                        else if (Math.Abs(tnAngleselection) == (28))//Agent List
                        {
                            lcsqlcmd = lcsqlcmd + ",c.managerid,c.managername";
                            lcsqlcmd = lcsqlcmd + ",c.isdirector as d_isdirector";
                            lcsqlcmd = lcsqlcmd + ",c.managerlevelname";
                        }
                        else if (Math.Abs(tnAngleselection) == (20))//Ins Mgr List
                        {
                            lcsqlcmd = lcsqlcmd + ",c.managerid,c.managername";
                            lcsqlcmd = lcsqlcmd + ",c.managerlevelname";
                        }

                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tcounty e on a.NICTY=e.countycode LEFT OUTER JOIN Tobr i on c.firm=i.firm and c.branch=i.branch and c.tobr=i.tobr";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcsqlcmd = lcsqlcmd + " INNER JOIN Tuseraccess u";
                            lcsqlcmd = lcsqlcmd + " ON a.firm=u.firm";
                            lcsqlcmd = lcsqlcmd + " and a.branchobr=u.branchobr";
                            lcsqlcmd = lcsqlcmd + " and u.loginid='" + sqlQuote(loLdcommon.gcUserid) + "'";
                        }
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 " + lcMlmpolicyfilter + " AND a.businesstype=c.businesstype ";
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";
                        break;
                    #endregion

                    #region Agent List (Angel:38)/Block Manager List (Angel:40)/Ins Mgr List (Angel:42)

                    // These reports have no access-control join. Report 40 adds no extra columns,
                    // 38 adds status and director flag, and 42 adds trainer columns.
                    case (38):
                    case (40):
                    case (42):
                        lcsqlcmd = "SELECT a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus,a.branchobr,a.mgrobr";
                        lcsqlcmd = lcsqlcmd + ",c.managerid";
                        lcsqlcmd = lcsqlcmd + ",c.managername";
                        lcsqlcmd = lcsqlcmd + ",c.sumarrear";
                        lcsqlcmd = lcsqlcmd + ",c.managerlevelname as mgr_levelname";
                        lcsqlcmd = lcsqlcmd + ",e.countyname";
                        lcsqlcmd = lcsqlcmd + ",i.tobrname as d_branchdesc";

                        if (Math.Abs(tnAngleselection) == (38))//Life Agent List
                        {
                            lcsqlcmd = lcsqlcmd + ",c.lostatus as mgr_status,c.isdirector as d_isdirector";
                        }
                        else if (Math.Abs(tnAngleselection) == (42))//Ins Mgr List
                        {
                            lcsqlcmd = lcsqlcmd + ",c.trainerid as d_trainerid,c.incometrainertype as d_incometrainertype";
                        }

                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c";
                        lcsqlcmd = lcsqlcmd + " ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype LEFT OUTER JOIN Tcounty e on a.NICTY=e.countycode";
                        lcsqlcmd = lcsqlcmd + " LEFT OUTER JOIN Tobr i on c.firm=i.firm and c.branch=i.branch and c.tobr=i.tobr";
                        // Requiring c.mgrobr=a.mgrobr drops members without a backend row, because
                        // a null mgrobr never compares equal. The policy filter follows.
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 AND c.mgrobr=a.mgrobr " + lcMlmpolicyfilter + " ";
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";
                        break;
                    #endregion

                    #region Downline Personal List by Firm Report (Angel:5018)/Downline Mgr List by Firm Report (Angel:5020)/Downline Ins Mgr List by Firm Report (Angel:5022)

                    // All three numbers build the same query with no policy filter and no
                    // access-control join. The inner join keeps only members whose branch matches
                    // an active (lostatus=0) Tdmobrlist entry of the session firm.
                    case (5018):
                    case (5020):
                    case (5022):
                        lcsqlcmd = "SELECT i.dmobrstandardcode,i.tobrname,a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus";
                        lcsqlcmd = lcsqlcmd + ",( case when a.pcmlm=1 then 'Yes' " + " when a.pcmlm=0 then 'No' end) as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",(case when NVL(c.lmlmpolicy,a.udf4_general) = '1' then 'Yes' " + " when NVL(c.lmlmpolicy,a.udf4_general) = '0' then 'No' end) as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case when a.auto_group_member=1 then 'Yes' " + " when a.auto_group_member=0 then 'No' end) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.banklocalcode||'2'||ltrim(to_char(0000000000+a.bankidnumber)) as savingno";
                        lcsqlcmd = lcsqlcmd + ",a.accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch";
                        lcsqlcmd = lcsqlcmd + ",a.personalobr";
                        lcsqlcmd = lcsqlcmd + ",c.sumarrear";
                        // The derived table always uses the login's gcFirmnumber, not
                        // tcFirmFilter, so a member of another firm finds no match.
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype inner join (select firm,dmobrcode as dmobrstandardcode,lostatus,tobrname from Tdmobrlist where lostatus=0 and firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "') i ";
                        lcsqlcmd = lcsqlcmd + "on a.firm=i.firm and a.branch=i.dmobrstandardcode WHERE a.automtc=1 ";
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";
                        break;
                    #endregion

                    #region Life Level List (Angel:19)/Block Level List(Angel:21)/Ins Mgr List(Angel:23)

                    // Comma joins with WHERE conditions act as inner joins. Each member must have
                    // a Tmanagerlevel row through its parent datasession and business type with
                    // the same firm, branch, mgrobr and level. It must also have an active
                    // Tdmobrlist entry matched on branchobr.
                    case (19):
                    case (21):
                    case (23):
                        lcsqlcmd = "SELECT a.memberid,a.membername,a.idno";
                        lcsqlcmd = lcsqlcmd + ",a.lostatus,a.branchobr,d.managerlevelname";
                        lcsqlcmd = lcsqlcmd + ",i.dmobrstandardcode,i.tobrname";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a ";
                        lcsqlcmd = lcsqlcmd + ",Tmanagerlevel d";
                        lcsqlcmd = lcsqlcmd + ",(select firm,dmobrcode as dmobrstandardcode,lostatus,tobrname from Tdmobrlist where lostatus=0 and firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "') i ";
                        lcsqlcmd = lcsqlcmd + " WHERE a.parentdatasessionid=d.datasessionid and a.parentbtype=d.businesstype";
                        lcsqlcmd = lcsqlcmd + " and a.branchobr=i.dmobrstandardcode and a.firm=i.firm";
                        lcsqlcmd = lcsqlcmd + " and a.firm=d.firm and a.branch=d.branch and a.mgrobr=d.mgrobr";
                        lcsqlcmd = lcsqlcmd + " and a.managerlevel=d.managerlevel and a.automtc=1";
                        // Report 19 also requires d.lmdt=1 and report 23 requires d.lbdt=1; report
                        // 21 adds no level flag.
                        if (Math.Abs(tnAngleselection) == 19)//Life Level List
                        {
                            lcsqlcmd = lcsqlcmd + " and d.lmdt=1";
                        }
                        else if (Math.Abs(tnAngleselection) == 23)//Ins Level List
                        {
                            lcsqlcmd = lcsqlcmd + " and d.lbdt=1 ";
                        }
                        lcsqlcmd = lcsqlcmd + tcMainstring + tcSubstring + sqlcmd + sqlcmd_angle;
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";
                        break;


                    #endregion

                    #region Personal Member Statistics Report (Angel:4)

                    // Report 4 stacks four group listings: family, subfamily, dealer and premium
                    // group. A member found in several group tables appears once per group. Only
                    // active members of the session firm are listed. Only sqlcmd and tcMainstring
                    // are applied; the group filter, tcSubstring and tcFirmFilter are not.
                    case (4):
                        // In a UNION the result column names come from this first SELECT. The
                        // later alias PersonalBranchObr therefore does not rename the column, and
                        // the DataTable still shows personalobr.
                        lcsqlcmd = "SELECT 'Family' as MemberGroup";
                        lcsqlcmd = lcsqlcmd + ",a.memberid,a.membername,a.idno,a.icno";
                        // In this Family half only 1 and 0 map to Yes or No, and any other value
                        // gives NULL. The later halves map every value except 0 to 'Yes'.
                        lcsqlcmd = lcsqlcmd + ",( case when a.pcmlm=1 then 'Yes' " + " when a.pcmlm=0 then 'No' end) as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",a.udf1_general,a.udf2_general,a.udf4_general";
                        lcsqlcmd = lcsqlcmd + ",(case when NVL(c.lmlmpolicy,a.udf4_general) = '1' then 'Yes' " + " when NVL(c.lmlmpolicy,a.udf4_general) = '0' then 'No' end) as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case when a.auto_group_member=1 then 'Yes' " + " when a.auto_group_member=0 then 'No' end) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch";
                        lcsqlcmd = lcsqlcmd + ",a.personalobr";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 AND a.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "'";
                        lcsqlcmd = lcsqlcmd + " AND a.memberid IN ";
                        // Membership means the member's id appears as a parentid in the group
                        // table for the same firm and branchobr.
                        lcsqlcmd = lcsqlcmd + "(SELECT h.parentid FROM Tmemberfamily h WHERE h.firm=a.firm and h.branchobr=a.branchobr)";
                        lcsqlcmd = lcsqlcmd + " AND 1=1 " + sqlcmd;
                        lcsqlcmd = lcsqlcmd + " AND a.lostatus=0";
                        lcsqlcmd = lcsqlcmd + " " + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ALL ";
                        lcsqlcmd = lcsqlcmd + "SELECT 'Subfamily' as MemberGroup";
                        lcsqlcmd = lcsqlcmd + ",a.memberid,a.membername,a.idno,a.icno as icno";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN a.pcmlm=0 THEN 'No' ELSE 'Yes' END as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",a.udf1_general,a.udf2_general,a.udf4_general ";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN NVL(c.lmlmpolicy,a.udf4_general)='0' THEN 'No' ELSE 'Yes' END as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case whEN a.auto_group_member=0 then 'No' else 'Yes' end ) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr as branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.accountno as accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm as firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch as branch";
                        lcsqlcmd = lcsqlcmd + ", A.PersonalObr as PersonalBranchObr";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 AND a.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "'";
                        lcsqlcmd = lcsqlcmd + " AND a.memberid IN ";
                        lcsqlcmd = lcsqlcmd + "(SELECT i.parentid FROM Tmembersubfamily i WHERE i.firm=a.firm and i.branchobr=a.branchobr)";
                        lcsqlcmd = lcsqlcmd + " AND 1=1 " + sqlcmd;
                        lcsqlcmd = lcsqlcmd + " AND a.lostatus=0";
                        lcsqlcmd = lcsqlcmd + " " + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ALL ";
                        lcsqlcmd = lcsqlcmd + "SELECT 'Dealer' as MemberGroup";
                        lcsqlcmd = lcsqlcmd + ",a.memberid,a.membername,a.idno,a.icno as icno";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN a.pcmlm=0 THEN 'No' ELSE 'Yes' END as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",a.udf1_general,a.udf2_general,a.udf4_general ";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN NVL(c.lmlmpolicy,a.udf4_general)='0' THEN 'No' ELSE 'Yes' END as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case whEN a.auto_group_member=0 then 'No' else 'Yes' end ) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr as branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.accountno as accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm as firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch as branch";
                        lcsqlcmd = lcsqlcmd + ", A.PersonalObr as PersonalBranchObr";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 AND a.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "'";
                        lcsqlcmd = lcsqlcmd + " AND a.memberid IN ";
                        lcsqlcmd = lcsqlcmd + "(SELECT j.parentid FROM Tmemberdealer j WHERE j.firm=a.firm and j.branchobr=a.branchobr)";
                        lcsqlcmd = lcsqlcmd + " AND 1=1 " + sqlcmd;
                        lcsqlcmd = lcsqlcmd + " AND a.lostatus=0";
                        lcsqlcmd = lcsqlcmd + " " + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " UNION ALL ";
                        lcsqlcmd = lcsqlcmd + "SELECT 'Premium group' as MemberGroup";
                        lcsqlcmd = lcsqlcmd + ",a.memberid,a.membername,a.idno,a.icno as icno";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN a.pcmlm=0 THEN 'No' ELSE 'Yes' END as ProductiveCustomer";
                        lcsqlcmd = lcsqlcmd + ",a.udf1_general,a.udf2_general,a.udf4_general ";
                        lcsqlcmd = lcsqlcmd + ",CASE WHEN NVL(c.lmlmpolicy,a.udf4_general)='0' THEN 'No' ELSE 'Yes' END as MemberHavePolicy";
                        lcsqlcmd = lcsqlcmd + ",( case whEN a.auto_group_member=0 then 'No' else 'Yes' end ) as AutoGroupMember";
                        lcsqlcmd = lcsqlcmd + ",a.branchobr as branchobr";
                        lcsqlcmd = lcsqlcmd + ",a.accountno as accountno";
                        lcsqlcmd = lcsqlcmd + ",a.firm as firm";
                        lcsqlcmd = lcsqlcmd + ",a.branch as branch";
                        lcsqlcmd = lcsqlcmd + ", A.PersonalObr as PersonalBranchObr";
                        lcsqlcmd = lcsqlcmd + " FROM Tmemberln a LEFT OUTER JOIN Tmemberbackend c ON a.datasessionid=c.datasessionid and a.businesstype=c.businesstype";
                        lcsqlcmd = lcsqlcmd + " WHERE a.automtc=1 AND a.firm='" + sqlQuote(loLdcommon.gcFirmnumber) + "'";
                        lcsqlcmd = lcsqlcmd + " AND a.memberid IN ";
                        // The premium group table is matched on its memberid column rather than a
                        // parentid.
                        lcsqlcmd = lcsqlcmd + "(SELECT g.memberid FROM Tpremiummembergroup g WHERE g.firm=a.firm and g.branchobr=a.branchobr)";
                        lcsqlcmd = lcsqlcmd + " AND 1=1 " + sqlcmd;
                        lcsqlcmd = lcsqlcmd + " AND a.lostatus=0";
                        lcsqlcmd = lcsqlcmd + " " + tcMainstring;
                        lcsqlcmd = lcsqlcmd + " ORDER BY ";
                        lcsqlcmd = lcsqlcmd + "1 ASC";
                        break;
                        #endregion
                }

                // The adapter is stored on loLdcommon. The finally block disposes and clears it
                // after the fill.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcsqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // gcErrormessage carries a status on success as well, so callers read the row
                // count from it.
                loLdcommon.gcErrormessage = "Total count: " + loDatatable.Rows.Count;

                // Closing here is followed by disposal in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcsqlcmd = null;
                return (loDatatable);

            }
            //Exception handling
            catch (Exception loex)
            {

                // The line number stays 0 when the stack trace carries no "line N" text.
                int lnlinenumber = 0;
                //get line number
                if (System.Text.RegularExpressions.Regex.IsMatch(loex.StackTrace, "line [0-9]+"))
                {
                    // The match must start after position 0, so a trace beginning with "line" is
                    // not parsed.
                    if (System.Text.RegularExpressions.Regex.Match(loex.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnlinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loex.StackTrace, "line [0-9]+").Value.Substring(5));
                    }
                }
                // The message joins the exception text with the method name and the parsed line,
                // for example "...->485".
                loLdcommon.gcErrormessage = "Fail to retrieve member details - \n\r" + loex.Message + System.Environment.NewLine + "Error No.:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "->" + lnlinenumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // The log receives the query text as far as it was built. The user id and login
                // address are joined without a separator.
                loLdcommon.WriteToErrorLog("Routines:WebProcedure." + System.Reflection.MethodInfo.GetCurrentMethod().Name, loex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcsqlcmd);
                return null;
            }
            finally
            {
                // This runs on every exit, including the early null returns, so the caller's
                // connection is always disposed and set to null. A new connection must be assigned
                // and opened before the next call.
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); } loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null) { loLdcommon.gcConn.Dispose(); } loLdcommon.gcConn = null;
            }


        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal; for example,
        /// O'Neil becomes O''Neil. A null input returns null, which C# string concatenation adds as
        /// nothing, giving ''.
        /// </summary>
        private static string sqlQuote(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }
}
