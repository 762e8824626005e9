/*
 * Builds one Oracle SQL statement as text, runs it on loLdcommon.gcConn and returns the rows as a
 * DataTable, or null with the reason left in loLdcommon.gcErrormessage. The statement opens a WITH
 * clause named brokdata that joins four grouped SELECTs with UNION ALL: brokmove rows, brokdetail
 * rows joined back to brokmove, brokdetail rows alone, and brokmove rows of clients whose
 * signupdate lies in the date range. An outer SELECT then totals brokdata per login_id with
 * client, branch and profile columns, and tnAngleselection picks its columns, filters and
 * ordering. Filter strings are rebuilt between members for the table each member reads, so the
 * steps must keep their order.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace brokerage
{

    public partial class brokqry : BLL.BllDisposable
    {
        /// <summary>
        /// Every list parameter is placed inside 'In ( )' as written. So tcExchangecode,
        /// tcBooktypecode, tcProductfilter, tcFirmFilter, tcZonefilter and tcRegionfilter must
        /// arrive as comma-separated SQL literals, and tcBranchfilter as a list of (firmnumber,
        /// branch) pairs. Each tnEntire... flag uses 0 for 'apply the list' and any other value for
        /// 'no restriction'. tnAngleselection must be one of 1 to 5, 44, 1002 to 1005 or 1044,
        /// because only those values write the GROUP BY, UNION ALL and closing parenthesis that
        /// complete the WITH clause.
        /// </summary>
        public DataTable getBrokeragedetail(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, string tcTransactiontype, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, string tcFirmFilter, Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, int tnEntireproduct, string tcProductfilter, int tnIncludeotherincome, string tcFinalfilter, string tcSortorder, int tnAscdesc)
        {
            // Passed as the remarks argument of WriteToErrorLog when an exception is caught.
            string lcLogremarks = string.Empty;
            // Each filter fragment begins with ' and ' or ' And ' and carries its own leading
            // space. Fragments can therefore be appended one after another behind a WHERE that
            // already holds its first join condition. An empty fragment adds nothing to the
            // statement.
            string lcExchangestring, lcBooktypestring, lcSettlementstring, lcFirmNumberstring, lcDatestring, lcColumnlist, lcFirmidLabel, lcKhareedaarnoLabel;
            // Becomes true once any party-level filter flag is on and is never reset afterwards,
            // so the later members see it too. It decides whether brokdetail is added to the first
            // and fourth FROM lists and whether brok_user_level is tied to brokdetail.
            bool llJoinforparty;
            // lcTranstype2 is assigned only in the first member's 'Both' branch and is read again
            // by the second member's 'Both' branch. lcrejectionoutput is appended into the second
            // and third WHERE clauses and is empty each time it is used.
            string lcBranchstring, lcPartystring, lcProductfilter, lcExcludedbrokeragetype, lcTranstype, lcTranstype2, lcTransstring, lcrejectionoutput;
            StringBuilder loStringbuilder;
            // These hold the branch-scope fragments for the second member and for the third and
            // fourth members. Whether each one is empty decides if admininfo and brok_node_user
            // appear in that member's FROM list and join conditions.
            string lcBranchstring2, lcBranchstring3;
            // Receives the query result and is the method's return value on success.
            DataTable loData;

            try
            {
                // The connection must already be open; otherwise null is returned before any SQL
                // is built. This return sits inside the try, so the finally block still disposes
                // the connection and sets gcConn to null, as on every other exit.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection not open!";
                    return default;
                }
                // A 32-bit process on a 64-bit system is refused. The message is stored, the open
                // connection is closed and null is returned, again passing through the finally
                // block.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "This application requires 64-bit environment.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return default;
                }

                lcExchangestring = string.Empty;
                lcBooktypestring = string.Empty;
                lcSettlementstring = string.Empty;
                lcFirmNumberstring = string.Empty;
                lcDatestring = string.Empty;
                lcColumnlist = string.Empty;
                // These two label texts are compared with '<>' against party_type and
                // brokmove_party_type in the first two members. Rows tagged with either label
                // never reach brokdata from those members. Rows where those columns are null are
                // also dropped, since a comparison with null is not true in SQL.
                lcFirmidLabel = "Firmid";
                lcKhareedaarnoLabel = "Khareedaarno";
                // Starts false, so brokdetail stays out of the first FROM list unless a party
                // filter turns the flag on below.
                llJoinforparty = false;

                // First member, reading brokmove. The exchange clause is written only when codes
                // were given and tnEntireexchange is 0. For example, tcExchangecode 'E1','E2' with
                // a zero flag gives ' And exchange.exchangecode In ('E1','E2')', while any
                // non-zero flag leaves the fragment empty.
                if (string.IsNullOrWhiteSpace(tcExchangecode) == false)
                {
                    lcExchangestring = tnEntireexchange == 0 ? " And exchange.exchangecode In (" + tcExchangecode + ")" : "";
                }

                // Book types are filtered only when both the exchange and the book type are
                // restricted. A non-zero tnEntireexchange therefore drops the book-type list even
                // when tcBooktypecode is filled.
                if (string.IsNullOrWhiteSpace(tcBooktypecode) == false)
                {
                    lcBooktypestring = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " And brokmove.booktypecode In (" + tcBooktypecode + ")" : "";
                }

                lcSettlementstring = "";
                // The settlement clause uses the same double restriction. Start 0 and end 0 add
                // nothing. Start 7 and end 7 give ' and brokmove.settlementno=7'. Start 7 and end
                // 12 give the inclusive range 7 to 12. Start 0 and end 12 also take the range
                // branch and give 0 to 12.
                if (tnEntireexchange == 0 && tnEntirebooktype == 0)
                {
                    if (tnStartsettlement == 0 && tnEndSettlement == 0)
                    {
                        lcSettlementstring = "";
                    }
                    else if (tnStartsettlement == tnEndSettlement)
                    {
                        lcSettlementstring = " and brokmove.settlementno=" + tnStartsettlement.ToString() + "";
                    }
                    else
                    {
                        lcSettlementstring = " and brokmove.settlementno>=" + tnStartsettlement.ToString() + " and brokmove.settlementno<=" + tnEndSettlement.ToString() + "";
                    }
                }

                lcDatestring = "";
                // The date clause on brokmove.transactiondate is built from both bounds. Equal
                // dates give a single equality test and different dates an inclusive range. Each
                // DateTime is formatted as day/month/year text and read back by To_Date with the
                // matching mask, so only the calendar day reaches the SQL and the time of day is
                // dropped.
                if (Convert.ToString(tdStartdate) != string.Empty)
                {
                    if (Convert.ToString(tdEnddate) != string.Empty)
                    {
                        if (tdStartdate == tdEnddate)
                        {
                            lcDatestring = " and brokmove.transactiondate = To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                        }
                        else
                        {
                            lcDatestring = " and brokmove.transactiondate >= To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') and brokmove.transactiondate <= To_Date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                        }
                    }
                }

                // With tnIgnorefirmnumber 0 only the logged-in firm in gcFirmnumber is read. Any
                // other value switches to the caller's tcFirmFilter list, which must already be
                // quoted SQL literals.
                lcFirmNumberstring = tnIgnorefirmnumber == 0 ? " and brokmove.firmnumber='" + loLdcommon.gcFirmnumber + "'" : " and brokmove.firmnumber in (" + tcFirmFilter + ")";
                lcBranchstring = "";
                lcPartystring = "";
                // Branch scoping from the user's settings applies only when gcBranchid starts with
                // '0' and is not exactly '0'. Any other gcBranchid leaves lcBranchstring empty.
                // That also keeps admininfo and brok_node_user out of this member's FROM list and
                // joins, so the login adds no branch restriction.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0")
                    {
                        // gnSubho 1 means the user may see the several sub-branches listed in
                        // gaSubbranchho. Any other value falls through to the single-branch clause
                        // built from gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // An explicit OR list is written for at most 75 entries, or for any
                            // count when gnIndividuallogin is 1. Larger arrays switch to a test on
                            // this user's own brok_node_user rows marked BRANCHHO=1.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchstring = " and (";
                                // With gaSubbranchho of {'B1','B2',''} the fragment becomes ' and
                                // ( brok_node_user.branchcode='B1' or
                                // brok_node_user.branchcode='B2')'. B1 is followed by a non-blank
                                // entry, so ' or ' is added. B2 is followed by a blank, so ')'
                                // closes the group and the loop stops.
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                                {
                                    lcBranchstring = lcBranchstring + " brok_node_user.branchcode='" + loLdcommon.gaSubbranchho[lnIndex] + "'";
                                    // Looks one entry ahead. A following blank entry ends the list
                                    // early, so trailing blank slots are ignored; reaching the
                                    // last element instead closes the group at the end of the
                                    // array.
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcBranchstring += " or ";
                                        }
                                        else
                                        {
                                            lcBranchstring += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchstring += ")";
                                    }
                                }
                            }
                            else
                            {
                                // For more than 75 sub-branches without individual login, the
                                // restriction becomes this firm's and user's rows in
                                // brok_node_user with BRANCHHO=1. brok_node_user reaches brokmove
                                // through admininfo, joined on the creating user id further down.
                                lcBranchstring = " and brok_node_user.firmnumber='" + loLdcommon.gcFirmnumber + "' and brok_node_user.userid='" + loLdcommon.gcUserid + "'";
                                lcBranchstring += " and brok_node_user.BRANCHHO=1 ";
                            }
                            // Party-level filtering is built only on the sub-branch path. The test
                            // checks eight flags, but the chain below takes the first set flag in
                            // its own order: family, subfamily, dealer, curdealer, crossdealer,
                            // teamleader, introducer, and relationship otherwise. For example,
                            // gnDealerfilter and gnTeamleaderfilter both at 1 compare every code
                            // with brok_user_level.dealer only.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                // Set before the FROM list is written, because that list adds
                                // brokdetail only when this flag is already true.
                                llJoinforparty = true;
                                lcPartystring += " and (";
                                // Codes come from gaSubbranchcode, not gaSubbranchho. They are
                                // OR-ed inside a single parenthesis, with the same look-ahead stop
                                // at the first blank entry as the branch list.
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.family='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.subfamily='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // A cross-dealer code matches either the dealer or the
                                        // current dealer column, so each code adds two tests
                                        // joined by 'or' inside the same group. With codes D1 and
                                        // D2 the group reads dealer='D1' or curdealer='D1' or
                                        // dealer='D2' or curdealer='D2'.
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "' or brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.teamleader='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.introducer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else
                                    {
                                        // Reached when only gnRelationshipfilter is set, because
                                        // each of the other seven flags is tested first.
                                        lcPartystring = lcPartystring + " brok_user_level.relationship='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcPartystring += " or ";
                                        }
                                        else
                                        {
                                            lcPartystring += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcPartystring += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-branch rights the user is limited to gcBranchcode,
                            // matched on brok_node_user rows with branchho=0.
                            lcBranchstring = " and brok_node_user.branchho=0 and brok_node_user.branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                lcProductfilter = string.Empty;
                // A zero tnEntireproduct applies the caller's product list to brokmove. Otherwise
                // the fragment stays empty and every product passes.
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = " and brokmove.productcode in (" + tcProductfilter + ") ";
                }

                // The 'Receivable' brokerage type is excluded from this member. The second member
                // swaps in 'Payable' before building its own clause.
                lcExcludedbrokeragetype = "'Receivable'";
                lcTranstype = string.Empty;
                lcTranstype2 = string.Empty;
                lcTransstring = string.Empty;
                // 'Both' keeps the quotes inside the variables and lists SALE and BUY. 'Buy' and
                // 'Sale' store bare words and add the quotes in the clause, and 'Neutral' matches
                // NEUTRAL. Any other text, null included, leaves the clause empty, so no
                // transaction-type filter applies. The comparison is case-sensitive, so 'both'
                // counts as other text.
                if (tcTransactiontype == "Both")
                {
                    lcTranstype = "'SALE'";
                    // lcTranstype2 keeps this quoted 'BUY' for the second member, whose 'Both'
                    // branch reassigns only lcTranstype.
                    lcTranstype2 = "'BUY'";
                    lcTransstring = " and brokmove.transactiontype in (" + lcTranstype + "," + lcTranstype2 + ")";
                }
                else if (tcTransactiontype == "Buy")
                {
                    lcTranstype = "BUY";
                    lcTransstring = " and brokmove.transactiontype='" + lcTranstype + "'";
                }
                else if (tcTransactiontype == "Sale")
                {
                    lcTranstype = "SALE";
                    lcTransstring = " and brokmove.transactiontype='" + lcTranstype + "'";
                }
                else if (tcTransactiontype == "Neutral")
                {
                    var lcneutral = "NEUTRAL";
                    lcTransstring = " and brokmove.transactiontype='" + lcneutral + "' ";
                }

                // login_id is left-padded with zeros to 15 characters, so 4521 becomes
                // 000000000004521; Oracle LPAD also shortens longer values to 15. This column list
                // starts each of the four union members, and the outer select groups on the padded
                // value.
                lcColumnlist = "lpad(brokuser.login_id,15,'0') as login_id, ";
                lcrejectionoutput = string.Empty;
                loStringbuilder = new StringBuilder();
                // Opens the WITH clause. Its parenthesis is closed only by the GROUP BY switch of
                // the fourth member, so everything appended until then belongs to brokdata.
                loStringbuilder.AppendFormat("{0}", "with brokdata as (select ");
                loStringbuilder.AppendFormat("{0}", "brokmove.firmnumber, brokmove.branchcode, " + lcColumnlist);
                // Angles above 1000 put clientName from v_smart_profile ahead of the angle
                // columns. The same test repeats in every member, and UNION ALL needs the same
                // column count in every member.
                if (tnAngleselection > 1000)
                {
                    loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                }
                // The key date depends on the angle group. It is date of birth for 4, 44, 1004 and
                // 1044; DateofIncorporation for 5 and 1005; OTB for 3 and 1003; and
                // Registrationdate for 2 and 1002. Angle 1 adds client name and premises columns.
                // Every group except date of birth also sums capital, and nvl turns an all-null
                // sum into 0.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.dateofbirth) keydate,");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.DateofIncorporation) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.OTB) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                        loStringbuilder.AppendFormat("{0}", "Max(premises.PREMISESNO) as premisesno,");
                        loStringbuilder.AppendFormat("{0}", "Max(premises_committee.committeename) as committeename,");
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                }
                // For angles 2 to 5, 44 and their 1000-offsets, login_id is one of the GROUP BY
                // columns, so each group holds one client and this count is 1. The outer select
                // adds these counts across members.
                loStringbuilder.AppendFormat("{0}", "count(distinct brokuser.login_id) noofclients,");
                switch (tnAngleselection)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 44:
                    case 1002:
                    case 1003:
                    case 1004:
                    case 1005:
                    case 1044:
                        // brokerage sums entry type '03' in two buckets: party codes not starting
                        // with 'A' and party codes starting with 'A'. Each bucket is summed, made
                        // positive and rounded to 2 places before the two are added. Worked: non-A
                        // rows of -10.004 and -5 sum to -15.004, giving 15.00; an A row of 3.456
                        // gives 3.46. brokerage is 18.46 rather than a netted -11.54.
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='03'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.party_code not like 'A%'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.brokeragevalue<>0");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0");
                        loStringbuilder.AppendFormat("{0}", " end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='03'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.party_code like 'A%'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.brokeragevalue<>0");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0");
                        loStringbuilder.AppendFormat("{0}", " end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "as brokerage, ");
                        // brokerage04 uses entry type '04' and splits on whether party_code
                        // contains 'A' anywhere ('%A%'). brokerage, by contrast, tests only the
                        // first character. Each half is again summed, made positive and rounded
                        // before adding.
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='04'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.party_code not like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue else 0 end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='04'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.party_code like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue else 0 end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "as brokerage04, ");
                        // otherincome is the sum of two rounded positive totals built from entry
                        // types '06' and '07'. The '07' part is limited to party codes without 'A'
                        // and descriptions that contain PAGE FEES after upper-casing.
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='06'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue else 0 end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(case when ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='07'");
                        loStringbuilder.AppendFormat("{0}", " and brokmove.party_code not like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " and upper(brokmove.brokmovedesc) like '%PAGE FEES%'");
                        loStringbuilder.AppendFormat("{0}", " or brokmove.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='06'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokmove.brokeragevalue else 0 end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", ", 2) ");
                        loStringbuilder.AppendFormat("{0}", "as otherincome ");
                        break;
                }
                // brokdetail joins only when llJoinforparty is true. admininfo (as logincode) and
                // brok_node_user join only when lcBranchstring is non-empty. The matching join
                // conditions below use the same tests, so a table and its conditions must change
                // together, or the table would join every row.
                loStringbuilder.AppendFormat("{0}", " from brokmove, brokuser, brok_user_level, brok_custodian_level, systemfirmbranch firm, systemfirmbranch branch, exchange, product" + (llJoinforparty ? ", brokdetail " : "") + (string.IsNullOrEmpty(lcBranchstring) ? "" : ", admininfo logincode, brok_node_user "));
                // brokmove.login_id=brokuser.login_id is the first WHERE condition, which lets
                // every later fragment begin with ' and '. tcMainstring and tcSubstring are
                // inserted as given. Later members rewrite the table prefix in tcMainstring but
                // leave tcSubstring unchanged.
                loStringbuilder.AppendFormat("{0}", " where brokmove.login_id=brokuser.login_id " + lcDatestring + lcExchangestring + tcMainstring + tcSubstring);
                loStringbuilder.AppendFormat("{0}", lcBooktypestring + lcSettlementstring + lcFirmNumberstring + lcBranchstring + lcTransstring);
                if (tnEntirebranch == 0)
                {
                    // The branch list is compared as pairs: (firmnumber, '0') when
                    // brokmove.branchcode equals the outer-joined firm.branchcode, otherwise
                    // (firmnumber, branchcode). tcBranchfilter therefore has to list pairs in that
                    // form.
                    loStringbuilder.AppendFormat("{0}", " And (brokmove.firmnumber,case when brokmove.branchcode=firm.branchcode then '0' else brokmove.branchcode end) in (" + tcBranchfilter + ")");
                }
                // (+) is Oracle's outer-join marker. A brokmove row without a matching firm row is
                // kept with null firm columns. branch, exchange and product are inner joins and
                // drop rows that have no match.
                loStringbuilder.AppendFormat("{0}", " and brokmove.firmnumber=firm.firmnumber(+) and brokmove.branchcode=firm.branchcode(+) ");
                // When branch scoping is on, brok_node_user is reached through the admininfo row
                // of the user named in brokmovecreatedby and that user's branchid.
                loStringbuilder.AppendFormat("{0}", " and brokmove.firmnumber=branch.firmnumber and brokmove.branchcode=branch.branchcode and brokmove.exchangecode=exchange.exchangecode and brokmove.productcode=product.productcode " + (string.IsNullOrEmpty(lcBranchstring) ? "" : " and brokmove.brokmovecreatedby=logincode.userid and logincode.branchid=brok_node_user.branchid "));
                loStringbuilder.AppendFormat("{0}", " and brokmove.party_type<>'" + lcFirmidLabel + "'");
                // Each brokmove row must have a custodian level, and each client a brok_user_level
                // row. Both are inner joins, so rows missing either drop out of brokdata.
                loStringbuilder.AppendFormat("{0}", " and brokmove.custodiancode=brok_custodian_level.custodiancode ");
                loStringbuilder.AppendFormat("{0}", " and brokuser.login_id=brok_user_level.login_id ");
                // Only client levels marked active take part in this member.
                loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                loStringbuilder.AppendFormat("{0}", " and brokmove.brokmove_party_type<>'" + lcKhareedaarnoLabel + "' ");
                // lcExcludedbrokeragetype holds 'Receivable' with its quotes here, and the product
                // fragment follows it directly when products are restricted.
                loStringbuilder.AppendFormat("{0}", " and brokmove.brokeragetype<>" + lcExcludedbrokeragetype + lcProductfilter);
                if (llJoinforparty)
                {
                    // Party scoping links brokmove to brokdetail by brokid and brokdetail to the
                    // client level by firm number, then appends the OR group of codes built above.
                    loStringbuilder.AppendFormat("{0}", " and brokmove.brokid = brokdetail.brokid ");
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=brok_user_level.firmnumber " + lcPartystring);
                }
                if (tnEntirebranch == 0)
                {
                    loStringbuilder.AppendFormat("{0}", " And (brokmove.firmnumber,case when brokmove.branchcode=firm.branchcode then '0' else brokmove.branchcode end) in (" + tcBranchfilter + ")");
                }
                // The GROUP BY key is the angle's key date, login_id, drasset for the listed
                // 1000-offset angles, and firm and branch. These match the non-aggregated columns
                // selected above. ' union all ' is written inside each case, so the next member is
                // attached only for the angles listed here.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.dateofbirth");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1004 || tnAngleselection == 1044)
                        {
                            // drasset has no table prefix, so Oracle resolves it from the table in
                            // this member's FROM list that has a column of that name.
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.DateofIncorporation");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1005)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.OTB");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1003)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1002)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "premises.premisesno");
                        loStringbuilder.AppendFormat("{0}", ", premises_committee.committeename");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingno");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                }

                // Second member, reading brokdetail joined to brokmove by brokid. The exchange
                // fragment is rebuilt with the same text. The book-type fragment now tests
                // brokdetail.booktypecode, and when the inputs are blank both fragments keep their
                // empty values from the first member.
                if (!string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    lcExchangestring = tnEntireexchange == 0 ? " And exchange.exchangecode In (" + tcExchangecode + ")" : "";
                }

                if (!string.IsNullOrWhiteSpace(tcBooktypecode))
                {
                    lcBooktypestring = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " And brokdetail.booktypecode In (" + tcBooktypecode + ")" : "";
                }

                lcSettlementstring = "";
                // Settlement filtering is skipped for angles 11, 9 and 5009, and, through
                // Math.Abs, for 6 and -6. The inner test also skips 206 and -206. Otherwise the
                // cases match the first member: start 4 and end 9 give ' and
                // brokdetail.settlementno>=4 and brokdetail.settlementno<=9'.
                if (tnEntireexchange == 0 && tnEntirebooktype == 0 && tnAngleselection != 11 && Math.Abs(tnAngleselection) != 6 && tnAngleselection != 9 && tnAngleselection != 5009)
                {
                    if (Math.Abs(tnAngleselection) != 206)
                    {
                        if (tnStartsettlement == 0 && tnEndSettlement == 0)
                        {
                            lcSettlementstring = "";
                        }
                        else if (tnStartsettlement == tnEndSettlement)
                        {
                            lcSettlementstring = " and brokdetail.settlementno=" + tnStartsettlement.ToString() + "";
                        }
                        else
                        {
                            lcSettlementstring = " and brokdetail.settlementno>=" + tnStartsettlement.ToString() + " and brokdetail.settlementno<=" + tnEndSettlement.ToString() + "";
                        }
                    }
                }

                // Dates now bind brokdetail.brokeragedate instead of brokmove.transactiondate,
                // with the same equality-or-range rule and day/month/year formatting.
                lcDatestring = "";
                if (Convert.ToString(tdStartdate) != string.Empty)
                {
                    if (Convert.ToString(tdEnddate) != string.Empty)
                    {
                        if (tdStartdate == tdEnddate)
                        {
                            lcDatestring = " and brokdetail.brokeragedate = To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                        }
                        else
                        {
                            lcDatestring = " and brokdetail.brokeragedate >= To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') and brokdetail.brokeragedate <= To_Date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                        }
                    }
                }

                // Same firm rule as before, now applied to brokdetail.firmnumber.
                lcFirmNumberstring = tnIgnorefirmnumber == 0 ? " and brokdetail.firmnumber='" + loLdcommon.gcFirmnumber + "'" : " and brokdetail.firmnumber in (" + tcFirmFilter + ")";
                // This member excludes 'Payable' brokerage rows, where the first member excluded
                // 'Receivable'.
                lcExcludedbrokeragetype = "'Payable'";
                // The branch and party fragments are rebuilt from the same loLdcommon settings as
                // in the first member, so lcBranchstring2 comes out with the same text as
                // lcBranchstring. lcPartystring is cleared first so codes are not appended a
                // second time. Setting llJoinforparty again leaves it true.
                lcBranchstring2 = "";
                lcPartystring = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchstring2 = " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                                {
                                    lcBranchstring2 = lcBranchstring2 + " brok_node_user.branchcode='" + loLdcommon.gaSubbranchho[lnIndex] + "'";
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcBranchstring2 += " or ";
                                        }
                                        else
                                        {
                                            lcBranchstring2 += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchstring2 += ")";
                                    }
                                }
                            }
                            else
                            {
                                lcBranchstring2 = " and brok_node_user.firmnumber='" + loLdcommon.gcFirmnumber + "' and brok_node_user.userid='" + loLdcommon.gcUserid + "'";
                                lcBranchstring2 += " and brok_node_user.BRANCHHO=1 ";
                            }
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                llJoinforparty = true;
                                lcPartystring += " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.family='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.subfamily='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "' or brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.teamleader='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.introducer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.relationship='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcPartystring += " or ";
                                        }
                                        else
                                        {
                                            lcPartystring += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcPartystring += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch case, as in the first member: gcBranchcode with
                            // branchho=0.
                            lcBranchstring2 = " and brok_node_user.branchho=0 and brok_node_user.branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // With a non-zero tnEntireproduct, lcProductfilter keeps its empty value from the
                // first member. Otherwise it is rewritten to test brokdetail.productcode.
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = " and brokdetail.productcode in (" + tcProductfilter + ") ";
                }

                // 'Both' builds its list from lcTranstype and lcTranstype2. lcTranstype2 still
                // holds the quoted 'BUY' set in the first member, so this branch depends on that
                // earlier assignment having run with the same tcTransactiontype.
                if (tcTransactiontype == "Both")
                {
                    lcTranstype = "'SALE'";
                    lcTransstring = " and brokdetail.transactiontype in (" + lcTranstype + "," + lcTranstype2 + ")";
                }
                else if (tcTransactiontype == "Buy")
                {
                    lcTranstype = "BUY";
                    lcTransstring = " and brokdetail.transactiontype='" + lcTranstype + "'";
                }
                else if (tcTransactiontype == "Sale")
                {
                    lcTranstype = "SALE";
                    lcTransstring = " and brokdetail.transactiontype='" + lcTranstype + "'";
                }
                else if (tcTransactiontype == "Neutral")
                {
                    var lcneutral = "NEUTRAL";
                    // Here 'Neutral' uses in ('NEUTRAL'), which matches the same rows as the
                    // equality form in the first member.
                    lcTransstring = " and brokdetail.transactiontype in ('" + lcneutral + "')";
                }

                // Second union member begins. It follows the ' union all ' written by the first
                // member's GROUP BY switch and repeats the same leading columns.
                loStringbuilder.AppendFormat("{0}", "select ");
                loStringbuilder.AppendFormat("{0}", "brokdetail.firmnumber, brokdetail.branchcode, " + lcColumnlist);
                if (tnAngleselection > 1000)
                {
                    loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                }
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.dateofbirth) keydate,");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.DateofIncorporation) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.OTB) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                        loStringbuilder.AppendFormat("{0}", "Max(premises.PREMISESNO) as premisesno,");
                        loStringbuilder.AppendFormat("{0}", "Max(premises_committee.committeename) as committeename,");
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                }
                loStringbuilder.AppendFormat("{0}", "count(distinct brokuser.login_id) noofclients,");
                switch (tnAngleselection)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 44:
                    case 1002:
                    case 1003:
                    case 1004:
                    case 1005:
                    case 1044:
                        // Same two-bucket brokerage and brokerage04 as the first member, read from
                        // brokdetail columns.
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "case when ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='03'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code not like 'A%'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0");
                        loStringbuilder.AppendFormat("{0}", " end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", ", 2)");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(case when ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='03'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code like 'A%'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.brokeragevalue<>0");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0");
                        loStringbuilder.AppendFormat("{0}", " end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", ", 2)");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", "as brokerage, ");
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "case when ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='04'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code not like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " then ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " ELSE ");
                        loStringbuilder.AppendFormat("{0}", "0");
                        loStringbuilder.AppendFormat("{0}", " end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", ", 2)");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(case when ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.entry_type");
                        loStringbuilder.AppendFormat("{0}", "='04'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0 end");
                        loStringbuilder.AppendFormat("{0}", "))");
                        loStringbuilder.AppendFormat("{0}", ", 2)");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", "as brokerage04, ");
                        // Here otherincome adds two rounded positive totals. One is for entry type
                        // '06' rows whose upper-cased brokmovedesc contains PAGE FEES. The other
                        // is for '07' rows whose party_code has no 'A'.
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                        loStringbuilder.AppendFormat("{0}", "CASE WHEN brokdetail.entry_type='06'");
                        loStringbuilder.AppendFormat("{0}", " AND UPPER(brokdetail.brokmovedesc) LIKE '%PAGE FEES%'");
                        loStringbuilder.AppendFormat("{0}", " THEN ");
                        loStringbuilder.AppendFormat("{0}", "brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " ELSE ");
                        loStringbuilder.AppendFormat("{0}", "0");
                        loStringbuilder.AppendFormat("{0}", " END");
                        loStringbuilder.AppendFormat("{0}", ")), 2)");
                        loStringbuilder.AppendFormat("{0}", " + ");
                        loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(case when brokdetail.entry_type='07'");
                        loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code not like '%A%'");
                        loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                        loStringbuilder.AppendFormat("{0}", " else 0 end)), 2) ");
                        loStringbuilder.AppendFormat("{0}", " ");
                        loStringbuilder.AppendFormat("{0}", "as otherincome ");
                        break;
                }
                // brokdetail and brokmove are both always listed, and brokdetail is tied to
                // brokmove by brokid in the conditions below. admininfo and brok_node_user join
                // only when lcBranchstring2 is non-empty.
                loStringbuilder.AppendFormat("{0}", " from brokdetail, brokmove, brokuser, brok_user_level, brok_custodian_level, systemfirmbranch firm, systemfirmbranch branch, exchange, product" + (string.IsNullOrEmpty(lcBranchstring2) ? "" : ", admininfo logincode, brok_node_user "));
                // The first condition still links brokmove.login_id to brokuser. Every 'brokmove.'
                // in tcMainstring becomes 'brokdetail.', so a caller clause ' and
                // brokmove.party_code=...' is applied to brokdetail.party_code here. tcSubstring
                // is inserted unchanged.
                loStringbuilder.AppendFormat("{0}", " where brokmove.login_id=brokuser.login_id " + lcDatestring + lcExchangestring + tcMainstring.Replace("brokmove.", "brokdetail.") + tcSubstring);
                loStringbuilder.AppendFormat("{0}", lcBooktypestring + lcSettlementstring + lcFirmNumberstring + lcBranchstring2 + lcrejectionoutput + lcTransstring);
                // Excludes the two labels on brokdetail columns and the 'Payable' brokerage type,
                // then joins to brokmove by brokid with the product fragment appended.
                loStringbuilder.AppendFormat("{0}", " and brokdetail.party_type<>'" + lcFirmidLabel + "'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.brokmove_party_type<>'" + lcKhareedaarnoLabel + "'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.brokeragetype<>" + lcExcludedbrokeragetype);
                loStringbuilder.AppendFormat("{0}", " and brokdetail.brokid = brokmove.brokid " + lcProductfilter + " ");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=firm.firmnumber(+) and brokdetail.branchcode=firm.branchcode(+) ");
                // With branch scoping, brok_node_user is reached through the user who created the
                // brokdetail row.
                loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=branch.firmnumber and brokdetail.branchcode=branch.branchcode and brokdetail.exchangecode=exchange.exchangecode and brokdetail.productcode=product.productcode " + (string.IsNullOrEmpty(lcBranchstring2) ? "" : " and brokdetail.brokmovecreatedby=logincode.userid and logincode.branchid=brok_node_user.branchid "));
                loStringbuilder.AppendFormat("{0}", " and brokdetail.custodiancode=brok_custodian_level.custodiancode ");
                loStringbuilder.AppendFormat("{0}", " and brokuser.login_id=brok_user_level.login_id ");
                loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                if (llJoinforparty)
                {
                    // Party scoping here ties brok_user_level to brokdetail by firm number and
                    // custodian code before the OR group of codes. brokdetail is already joined to
                    // brokmove by brokid above.
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=brok_user_level.firmnumber ");
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.custodiancode=brok_user_level.custodiancode " + lcPartystring);
                }
                // Branch pair filter on brokdetail, with the same '0' substitution when the branch
                // code equals the outer-joined firm row.
                if (tnEntirebranch == 0)
                {
                    loStringbuilder.AppendFormat("{0}", " And (brokdetail.firmnumber,case when brokdetail.branchcode=firm.branchcode then '0' else brokdetail.branchcode end) in (" + tcBranchfilter + ")");
                }
                // GROUP BY mirrors the first member, using brokdetail firm and branch. For angle
                // 1, this member groups by premises number, committee, building number, premises
                // name, building name and brokuser.birthdate instead of login_id, firm and branch.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.dateofbirth");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1004 || tnAngleselection == 1044)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.DateofIncorporation");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1005)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.OTB");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1003)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1002)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "premises.premisesno");
                        loStringbuilder.AppendFormat("{0}", ", premises_committee.committeename");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingno");
                        loStringbuilder.AppendFormat("{0}", ", premises.premisesname");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingname");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.birthdate");
                        loStringbuilder.AppendFormat("{0}", " union all ");
                        break;
                }

                // Third member, reading brokdetail alone with no brokmove table. Exchange and book
                // type are rebuilt as in the second member.
                if (!string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    lcExchangestring = tnEntireexchange == 0 ? " And exchange.exchangecode In (" + tcExchangecode + ")" : "";
                }

                if (!string.IsNullOrWhiteSpace(tcBooktypecode))
                {
                    lcBooktypestring = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " And brokdetail.booktypecode In (" + tcBooktypecode + ")" : "";
                }

                lcSettlementstring = "";
                // The settlement rule skips angles 11 and 9, and, through Math.Abs, 6, -6, 206 and
                // -206. Unlike the second member, it does not skip 5009.
                if (tnEntireexchange == 0 && tnEntirebooktype == 0 && tnAngleselection != 11 && Math.Abs(tnAngleselection) != 6 && tnAngleselection != 9 && Math.Abs(tnAngleselection) != 206)
                {
                    if (tnStartsettlement == 0 && tnEndSettlement == 0)
                    {
                        lcSettlementstring = "";
                    }
                    else if (tnStartsettlement == tnEndSettlement)
                    {
                        lcSettlementstring = " and brokdetail.settlementno=" + tnStartsettlement.ToString() + "";
                    }
                    else
                    {
                        lcSettlementstring = " and brokdetail.settlementno>=" + tnStartsettlement.ToString() + " and brokdetail.settlementno<=" + tnEndSettlement.ToString() + "";
                    }
                }

                // Same brokeragedate equality-or-range clause as the second member.
                lcDatestring = "";
                if (Convert.ToString(tdStartdate) != string.Empty)
                {
                    if (Convert.ToString(tdEnddate) != string.Empty)
                    {
                        if (tdStartdate == tdEnddate)
                        {
                            lcDatestring = " and brokdetail.brokeragedate = To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                        }
                        else
                        {
                            lcDatestring = " and brokdetail.brokeragedate >= To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') and brokdetail.brokeragedate <= To_Date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                        }
                    }
                }

                // Firm rule on brokdetail.firmnumber again.
                lcFirmNumberstring = tnIgnorefirmnumber == 0 ? " and brokdetail.firmnumber='" + loLdcommon.gcFirmnumber + "'" : " and brokdetail.firmnumber in (" + tcFirmFilter + ")";
                // Transaction type here maps to brokdetail.entry_type codes: 'Buy' to '01', 'Sale'
                // to '02' and 'Neutral' to '05'. 'Both' writes ' and 1=1', which passes every row.
                // Other text keeps the previous lcTransstring, which is then empty because the
                // earlier members also found no match.
                if (tcTransactiontype == "Both")
                {
                    lcTransstring = " and 1=1";
                }
                else if (tcTransactiontype == "Buy")
                {
                    lcTransstring = " and brokdetail.entry_type='01'";
                }
                else if (tcTransactiontype == "Sale")
                {
                    lcTransstring = " and brokdetail.entry_type='02'";
                }
                else if (tcTransactiontype == "Neutral")
                {
                    lcTransstring = " and brokdetail.entry_type='05'";
                }

                // The third member's branch and party fragments are rebuilt into lcBranchstring3
                // and a cleared lcPartystring from the same settings.
                lcrejectionoutput = string.Empty;
                lcBranchstring3 = string.Empty;
                lcPartystring = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchstring3 = " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                                {
                                    lcBranchstring3 = lcBranchstring3 + " brok_node_user.branchcode='" + loLdcommon.gaSubbranchho[lnIndex] + "'";
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcBranchstring3 += " or ";
                                        }
                                        else
                                        {
                                            lcBranchstring3 += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchstring3 += ")";
                                    }
                                }
                            }
                            else
                            {
                                lcBranchstring3 = " and brok_node_user.firmnumber='" + loLdcommon.gcFirmnumber + "' and brok_node_user.userid='" + loLdcommon.gcUserid + "'";
                                lcBranchstring3 += " and brok_node_user.BRANCHHO=1 ";
                            }
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                llJoinforparty = true;
                                lcPartystring += " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.family='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.subfamily='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "' or brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.teamleader='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.introducer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.relationship='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcPartystring += " or ";
                                        }
                                        else
                                        {
                                            lcPartystring += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcPartystring += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            lcBranchstring3 = " and brok_node_user.branchho=0 and brok_node_user.branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // As before, only a zero tnEntireproduct rewrites the product fragment, now for
                // brokdetail.productcode.
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = " and brokdetail.productcode in (" + tcProductfilter + ") ";
                }

                // Third union member begins after the ' union all ' written by the second member's
                // GROUP BY switch.
                loStringbuilder.AppendFormat("{0}", "select ");
                loStringbuilder.AppendFormat("{0}", "brokdetail.firmnumber, brokdetail.branchcode, " + lcColumnlist + "");
                if (tnAngleselection > 1000)
                {
                    loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                }
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.dateofbirth) keydate,");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.DateofIncorporation) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.OTB) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                        loStringbuilder.AppendFormat("{0}", "Max(premises.PREMISESNO) as premisesno,");
                        loStringbuilder.AppendFormat("{0}", "Max(premises_committee.committeename) as committeename,");
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                }
                loStringbuilder.AppendFormat("{0}", "count(distinct brokuser.login_id) noofclients,");
                // brokerage and brokerage04 use the same entry-type buckets as before, with no
                // brokeragevalue<>0 test. otherincome is the constant 0, so this member adds no
                // other-income amount to the outer totals.
                loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(");
                loStringbuilder.AppendFormat("{0}", "case when brokdetail.entry_type");
                loStringbuilder.AppendFormat("{0}", "='03'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code not like 'A%'");
                loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                loStringbuilder.AppendFormat("{0}", " else 0 end");
                loStringbuilder.AppendFormat("{0}", ")), 2) ");
                loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(");
                loStringbuilder.AppendFormat("{0}", "case when brokdetail.entry_type");
                loStringbuilder.AppendFormat("{0}", "='03'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code like 'A%'");
                loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                loStringbuilder.AppendFormat("{0}", " else 0 end");
                loStringbuilder.AppendFormat("{0}", ")), 2) ");
                loStringbuilder.AppendFormat("{0}", "as brokerage, ROUND(ABS(SUM(");
                loStringbuilder.AppendFormat("{0}", "case when brokdetail.entry_type");
                loStringbuilder.AppendFormat("{0}", "='04'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code not like '%A%'");
                loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                loStringbuilder.AppendFormat("{0}", " else 0 end");
                loStringbuilder.AppendFormat("{0}", ")), 2) ");
                loStringbuilder.AppendFormat("{0}", "+ ROUND(ABS(SUM(");
                loStringbuilder.AppendFormat("{0}", "case when brokdetail.entry_type");
                loStringbuilder.AppendFormat("{0}", "='04'");
                loStringbuilder.AppendFormat("{0}", " and brokdetail.party_code like '%A%'");
                loStringbuilder.AppendFormat("{0}", " then brokdetail.brokeragevalue");
                loStringbuilder.AppendFormat("{0}", " else 0 end");
                loStringbuilder.AppendFormat("{0}", ")), 2) ");
                loStringbuilder.AppendFormat("{0}", "as brokerage04, 0 otherincome ");
                // brokmove is absent here, so every column comes from brokdetail, brokuser and the
                // lookup tables. admininfo and brok_node_user join only when lcBranchstring3 is
                // non-empty.
                loStringbuilder.AppendFormat("{0}", " from brokdetail, brokuser, brok_user_level, brok_custodian_level, systemfirmbranch firm, systemfirmbranch branch, exchange, product" + (string.IsNullOrEmpty(lcBranchstring3) ? "" : ", admininfo logincode, brok_node_user "));
                // brokdetail.login_id joins brokuser directly. The exchange, book-type and
                // settlement fragments follow immediately, ahead of the firm fragment.
                loStringbuilder.AppendFormat("{0}", " where brokdetail.login_id=brokuser.login_id " + lcDatestring + lcExchangestring + lcBooktypestring + lcSettlementstring);
                // tcMainstring is rewritten from brokmove to brokdetail names; tcSubstring again
                // goes in unchanged.
                loStringbuilder.AppendFormat("{0}", lcFirmNumberstring + tcMainstring.Replace("brokmove.", "brokdetail.") + tcSubstring + lcBranchstring3);
                loStringbuilder.AppendFormat("{0}", lcProductfilter + lcrejectionoutput + lcTransstring);
                loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=firm.firmnumber(+) and brokdetail.branchcode=firm.branchcode(+) ");
                // With branch scoping, brok_node_user is reached through the user who created the
                // brokdetail row.
                loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=branch.firmnumber and brokdetail.branchcode=branch.branchcode and brokdetail.exchangecode=exchange.exchangecode and brokdetail.productcode=product.productcode " + (string.IsNullOrEmpty(lcBranchstring3) ? "" : " and brokdetail.brokmovecreatedby=logincode.userid and logincode.branchid=brok_node_user.branchid "));
                loStringbuilder.AppendFormat("{0}", " and brokdetail.custodiancode=brok_custodian_level.custodiancode ");
                loStringbuilder.AppendFormat("{0}", " and brokuser.login_id=brok_user_level.login_id ");
                loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                if (tnEntirebranch == 0)
                {
                    loStringbuilder.AppendFormat("{0}", " And (brokdetail.firmnumber,case when brokdetail.branchcode=firm.branchcode then '0' else brokdetail.branchcode end) in (" + tcBranchfilter + ")");
                }
                // Party scoping ties brok_user_level to brokdetail by firm number and custodian
                // code, then adds the OR group.
                if (llJoinforparty)
                {
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=brok_user_level.firmnumber ");
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.custodiancode=brok_user_level.custodiancode " + lcPartystring);
                }
                // This GROUP BY has no trailing ' union all '; the separator is written after the
                // switch. For angles 3 and 5, drasset comes before login_id here. That does not
                // change the groups, because the order of GROUP BY columns does not affect which
                // rows are grouped together.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.dateofbirth");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1004 || tnAngleselection == 1044)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.DateofIncorporation");
                        if (tnAngleselection == 1005)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.OTB");
                        if (tnAngleselection == 1003)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1002)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "premises.premisesno");
                        loStringbuilder.AppendFormat("{0}", ", premises_committee.committeename");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingno");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokdetail.firmnumber, brokdetail.branchcode");
                        break;
                }
                // Written for every angle value, unlike the separators of the first two members.
                loStringbuilder.AppendFormat("{0}", " union all ");

                // Fourth member, reading brokmove for clients whose brokuser.signupdate falls in
                // the date range. The book-type fragment returns to brokmove.booktypecode.
                lcrejectionoutput = string.Empty;
                if (!string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    lcExchangestring = tnEntireexchange == 0 ? " And exchange.exchangecode In (" + tcExchangecode + ")" : "";
                }

                if (!string.IsNullOrWhiteSpace(tcBooktypecode))
                {
                    lcBooktypestring = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " And brokmove.booktypecode In (" + tcBooktypecode + ")" : "";
                }

                lcSettlementstring = "";
                // One combined test replaces the nested form. With both entire flags 0 and at
                // least one settlement bound non-zero, equal bounds give an equality and different
                // bounds an inclusive range. For example, 0 and 5 give settlementno from 0 to 5.
                if (tnEntireexchange == 0 && tnEntirebooktype == 0 && (tnStartsettlement != 0 || tnEndSettlement != 0))
                {
                    if (tnStartsettlement == tnEndSettlement)
                    {
                        lcSettlementstring = " and brokmove.settlementno=" + tnStartsettlement.ToString() + "";
                    }
                    else
                    {
                        lcSettlementstring = " and brokmove.settlementno>=" + tnStartsettlement.ToString() + " and brokmove.settlementno<=" + tnEndSettlement.ToString() + "";
                    }
                }

                // Firm rule returns to brokmove.firmnumber.
                lcFirmNumberstring = tnIgnorefirmnumber == 0 ? " and brokmove.firmnumber='" + loLdcommon.gcFirmnumber + "'" : " and brokmove.firmnumber in (" + tcFirmFilter + ")";
                // lcBranchstring3 and lcPartystring are cleared before the rebuild, so the third
                // member's text is not appended twice.
                lcBranchstring3 = string.Empty;
                lcPartystring = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchstring3 = " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                                {
                                    lcBranchstring3 = lcBranchstring3 + " brok_node_user.branchcode='" + loLdcommon.gaSubbranchho[lnIndex] + "'";
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcBranchstring3 += " or ";
                                        }
                                        else
                                        {
                                            lcBranchstring3 += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchstring3 += ")";
                                    }
                                }
                            }
                            else
                            {
                                lcBranchstring3 = " and brok_node_user.firmnumber='" + loLdcommon.gcFirmnumber + "' and brok_node_user.userid='" + loLdcommon.gcUserid + "'";
                                lcBranchstring3 += " and brok_node_user.BRANCHHO=1 ";
                            }
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                llJoinforparty = true;
                                lcPartystring += " and (";
                                for (var lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.family='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.subfamily='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.dealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "' or brok_user_level.curdealer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.teamleader='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.introducer='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    else
                                    {
                                        lcPartystring = lcPartystring + " brok_user_level.relationship='" + loLdcommon.gaSubbranchcode[lnIndex] + "'";
                                    }
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcPartystring += " or ";
                                        }
                                        else
                                        {
                                            lcPartystring += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcPartystring += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch case with branchho=0, as in the earlier members.
                            lcBranchstring3 = " and brok_node_user.branchho=0 and brok_node_user.branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // A zero tnEntireproduct rewrites the product fragment for brokmove.productcode;
                // otherwise the empty value carries over.
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = " and brokmove.productcode in (" + tcProductfilter + ") ";
                }

                // Fourth union member begins after the separator written unconditionally above.
                loStringbuilder.AppendFormat("{0}", "select ");
                loStringbuilder.AppendFormat("{0}", "brokmove.firmnumber, brokmove.branchcode, " + lcColumnlist + "");
                if (tnAngleselection > 1000)
                {
                    loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                }
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.dateofbirth) keydate,");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.DateofIncorporation) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.OTB) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                        loStringbuilder.AppendFormat("{0}", "Max(premises.PREMISESNO) as premisesno,");
                        loStringbuilder.AppendFormat("{0}", "Max(premises_committee.committeename) as committeename,");
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.Registrationdate) keydate,");
                        loStringbuilder.AppendFormat("{0}", "nvl(sum(brokuser.capital),0) capital,");
                        break;
                }
                loStringbuilder.AppendFormat("{0}", "count(distinct brokuser.login_id) noofclients,");
                // brokerage here is one rounded positive sum of all brokeragevalue rows in the
                // group, with no entry-type split. brokerage04 and otherincome are the constant 0,
                // which keeps the column count in line with the other members.
                loStringbuilder.AppendFormat("{0}", "ROUND(ABS(SUM(brokmove.brokeragevalue)), 2) as brokerage ");
                loStringbuilder.AppendFormat("{0}", ", 0 brokerage04, 0 otherincome ");
                // brokdetail joins only when llJoinforparty is true, and any of the three earlier
                // rebuilds may have set it.
                loStringbuilder.AppendFormat("{0}", " from brokmove, brokuser, brok_user_level, brok_custodian_level, systemfirmbranch firm, systemfirmbranch branch, exchange, product" + (llJoinforparty ? ", brokdetail " : "") + (string.IsNullOrEmpty(lcBranchstring3) ? "" : ", admininfo logincode, brok_node_user "));
                // The date range is applied to brokuser.signupdate as an inclusive range, even
                // when start and end are equal. This member adds no transaction-date,
                // brokeragedate or transaction-type clause.
                loStringbuilder.AppendFormat("{0}", " where brokmove.login_id=brokuser.login_id and brokuser.signupdate >= To_Date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ");
                loStringbuilder.AppendFormat("{0}", " and brokuser.signupdate <= To_Date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')");
                loStringbuilder.AppendFormat("{0}", lcExchangestring + lcBooktypestring + lcSettlementstring + lcFirmNumberstring);
                // For angles 5 and 1005, every 'brokuser.dateofbirth' in tcMainstring becomes
                // 'brokuser.DateofIncorporation'. Other angles turn 'brokdetail.' prefixes back
                // into 'brokmove.'. In both branches the party OR group is appended directly here,
                // ahead of the brokid join that links brokdetail.
                if (tnAngleselection == 5 || tnAngleselection == 1005)
                {
                    loStringbuilder.AppendFormat("{0}", tcMainstring.Replace("brokuser.dateofbirth", "brokuser.DateofIncorporation") + tcSubstring + lcBranchstring3 + lcProductfilter + lcPartystring);
                }
                else
                {
                    loStringbuilder.AppendFormat("{0}", tcMainstring.Replace("brokdetail.", "brokmove.") + tcSubstring + lcBranchstring3 + lcProductfilter + lcPartystring);
                }
                loStringbuilder.AppendFormat("{0}", " and brokmove.firmnumber=firm.firmnumber(+) and brokmove.branchcode=firm.branchcode(+) ");
                // With branch scoping, brok_node_user is reached through the user who created the
                // brokmove row.
                loStringbuilder.AppendFormat("{0}", " and brokmove.firmnumber=branch.firmnumber and brokmove.branchcode=branch.branchcode and brokmove.exchangecode=exchange.exchangecode and brokmove.productcode=product.productcode " + (string.IsNullOrEmpty(lcBranchstring3) ? "" : " and brokmove.brokmovecreatedby=logincode.userid and logincode.branchid=brok_node_user.branchid "));
                loStringbuilder.AppendFormat("{0}", " and brokmove.custodiancode=brok_custodian_level.custodiancode ");
                loStringbuilder.AppendFormat("{0}", " and brokuser.login_id=brok_user_level.login_id ");
                loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                if (tnEntirebranch == 0)
                {
                    loStringbuilder.AppendFormat("{0}", " And (brokmove.firmnumber,case when brokmove.branchcode=firm.branchcode then '0' else brokmove.branchcode end) in (" + tcBranchfilter + ")");
                }
                // Party scoping links brokmove to brokdetail by brokid and brokdetail to
                // brok_user_level by firm number. The OR group was already added above.
                if (llJoinforparty)
                {
                    loStringbuilder.AppendFormat("{0}", " and brokmove.brokid = brokdetail.brokid ");
                    loStringbuilder.AppendFormat("{0}", " and brokdetail.firmnumber=brok_user_level.firmnumber ");
                }
                // Each case ends with ') ', which closes the WITH clause opened at the start.
                // After it, the outer SELECT reads brokdata.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.dateofbirth");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1004 || tnAngleselection == 1044)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", ") ");
                        break;
                    case 5:
                    case 1005:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.DateofIncorporation");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1005)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", ") ");
                        break;
                    case 3:
                    case 1003:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.OTB");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1003)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", ") ");
                        break;
                    case 2:
                    case 1002:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "brokuser.Registrationdate");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.login_id");
                        if (tnAngleselection == 1002)
                        {
                            loStringbuilder.AppendFormat("{0}", ", drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", ", brokmove.firmnumber, brokmove.branchcode");
                        loStringbuilder.AppendFormat("{0}", ") ");
                        break;
                    case 1:
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        loStringbuilder.AppendFormat("{0}", "premises.premisesno");
                        loStringbuilder.AppendFormat("{0}", ", premises_committee.committeename");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingno");
                        loStringbuilder.AppendFormat("{0}", ", premises.premisesname");
                        loStringbuilder.AppendFormat("{0}", ", premises.buildingname");
                        loStringbuilder.AppendFormat("{0}", ", brokuser.birthdate");
                        loStringbuilder.AppendFormat("{0}", ") ");
                        break;
                }

                // The outer SELECT groups brokdata per client. After login_id comes the angle's
                // date: OTB for 3, Registrationdate for 2, and brokuser.birthdate as
                // Vaartamaandate for 1. The other angles get only the date-of-birth or
                // incorporation text columns chosen below.
                if (tnAngleselection == 3 || tnAngleselection == 1003)
                {
                    loStringbuilder.AppendFormat("{0}", " select brokdata.login_id, max(brokuser.OTB) OTBdate, ");
                }
                else if (tnAngleselection == 2 || tnAngleselection == 1002)
                {
                    loStringbuilder.AppendFormat("{0}", " select brokdata.login_id, max(brokuser.Registrationdate) Registrationdate, ");
                }
                else if (tnAngleselection == 1)
                {
                    loStringbuilder.AppendFormat("{0}", " select brokdata.login_id, max(brokuser.birthdate) Vaartamaandate, ");
                    loStringbuilder.AppendFormat("{0}", "Max(premises.PREMISESNO) as premisesno, ");
                    loStringbuilder.AppendFormat("{0}", "Max(premises_committee.committeename) as committeename, ");
                    loStringbuilder.AppendFormat("{0}", "Max(premises.buildingno) as buildingno, ");
                    // premisesname takes the premises name when premisesstatus is '01' and the
                    // fixed text '88888' otherwise. MAX then keeps the greatest text across the
                    // group.
                    loStringbuilder.AppendFormat("{0}", "max(case when premises.premisesstatus = '01'  then to_char(premises.premisesname) else '88888' end) as premisesname, ");
                }
                else
                {
                    loStringbuilder.AppendFormat("{0}", " select brokdata.login_id, ");
                    // Angles 4 and 1004 add the residence, contact, identity and code_ columns
                    // from v_smart_profile, each through MAX because the outer query groups per
                    // client. 44 and 1044 add only the formatted birth date and its STAT1 message.
                    if (tnAngleselection == 4 || tnAngleselection == 1004)
                    {
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.RESIDENCE_NUMBER) as residenceno,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Bunglowname)as BUNGLOWNAME,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.BuildingNo) as buildingNo, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Estate_Code)as estatecode, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Estate_Name) as estatename, ");
                        // to_char with 'Dd fmMon YYYY' writes the day, the abbreviated month name
                        // without padding, and the four-digit year. STAT1 appends the fixed
                        // sentence ' and below will be considered.' to that text with the ||
                        // operator.
                        loStringbuilder.AppendFormat("{0}", " to_char(max(brokuser.dateofbirth) ,'Dd fmMon YYYY') as dateofbirth, ");
                        loStringbuilder.AppendFormat("{0}", " to_char(max(brokuser.dateofbirth) ,'Dd fmMon YYYY') || ' and below will be considered.' STAT1,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_Area) as residencearea, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_Street)as residencestreet, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_City)as residencecity,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_State)as residencestate,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_Pincode) as residencepincode,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Residence_Country)as residencecountry, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.EmailID) as email, ");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Mobile) as mobileno,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.Pancard) as pancard,");
                        loStringbuilder.AppendFormat("{0}", " MAX(v_smart_profile.AdharNo) as adharcard, ");
                        // trunc drops the time part, so the value compares and sorts by calendar
                        // day.
                        loStringbuilder.AppendFormat("{0}", " trunc(max(brokuser.dateofbirth)) as dateofbirth1, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.COD_Clientname) Familyname, ");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_otb) codeotb, ");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_ndb) codendb, ");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_capital) codecapital, ");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_nextotbreviewdate) codenextotbreviewdate,");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Cod_Organization) CODORGANIZATION,");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_dateofincorporation) codedateofincorporation, ");
                        loStringbuilder.AppendFormat("{0}", "max(v_smart_profile.code_dateofbirth) codedateofbirth, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(brokuser.Dateofbirth) keydateofbirth, ");
                        loStringbuilder.AppendFormat("{0}", "trunc(max(brokuser.Birthdate)) as Birthdate1, ");
                    }
                    else if (tnAngleselection == 44 || tnAngleselection == 1044)
                    {
                        loStringbuilder.AppendFormat("{0}", " to_char(max(brokuser.dateofbirth) ,'Dd fmMon YYYY') as dateofbirth, ");
                        loStringbuilder.AppendFormat("{0}", " to_char(max(brokuser.dateofbirth) ,'Dd fmMon YYYY') || ' and below will be considered.' STAT1,");
                    }
                    else if (tnAngleselection == 5 || tnAngleselection == 1005)
                    {
                        loStringbuilder.AppendFormat("{0}", " to_char(max(brokuser.DateofIncorporation)  ,'Dd fmMon YYYY') as DateofIncorporation, ");
                    }
                }
                // Angles above 1000 add drausset, with nvl turning a missing drasset into 0.
                if (tnAngleselection > 1000)
                {
                    loStringbuilder.AppendFormat("{0}", " nvl(max(brokdata.drasset),0) drausset, ");
                }
                // minc and mday derive age from the latest date of birth. Worked: for a client 63
                // years and 40 days old, months_between is about 757.3, which divided by 12 and
                // truncated gives 63. add_months by 63 × 12 months lands on the 63rd birthday, and
                // sysdate minus that day truncates to 40.
                switch (tnAngleselection)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 44:
                    case 1002:
                    case 1003:
                    case 1004:
                    case 1005:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", "trunc(months_between(sysdate, max(brokuser.dateofbirth)) / 12) minc, ");
                        loStringbuilder.AppendFormat("{0}", "trunc(sysdate - (add_months (max(brokuser.dateofbirth), trunc(months_between(sysdate, max(brokuser.dateofbirth)) / 12) * 12))) mday, ");
                        // Each profile column passes through MAX, which carries one value per
                        // client through the GROUP BY. OTB goes through otbfunc row by row before
                        // MAX.
                        loStringbuilder.AppendFormat("{0}", "MAX(otbfunc(brokuser.otb)) OTB, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(ndb) NDB, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(brokuser.capital) CAPITAL, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(nextotbreviewdate) nextotbreviewdate, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Org_Division) division,");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Org_Region) region,");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.ORG_ZONE) zone,");
                        loStringbuilder.AppendFormat("{0}", "Max(v_smart_profile.InvestorStatus) InvestorStatus,");
                        loStringbuilder.AppendFormat("{0}", "MAX(brokuser.state) city, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(branch.branchname) branch, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(brokuser.Birthdate) birthdate, ");
                        loStringbuilder.AppendFormat("{0}", "MAX(v_smart_profile.Clientname) clientName, ");
                        break;
                }
                // For angles 3 and 1003, brokerage, brokerage04 and noofclients are summed over
                // the client's rows from all four members, while dates and firm take MAX. Worked:
                // 18.46 from the first member and 5.00 from the second give brokerage 23.46.
                if (tnAngleselection == 3 || tnAngleselection == 1003)
                {
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.brokerage) brokerage, ");
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.noofclients) noofclients, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.keydate) OTBdate, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.firmnumber) firmnumber, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.capital) capital, ");
                    if (tnAngleselection == 1003)
                    {
                        loStringbuilder.AppendFormat("{0}", "max(brokdata.drasset) drausset, ");
                    }
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') ");
                    loStringbuilder.AppendFormat("{0}", "as OTBdatetext, ");
                    // STAT1 joins the formatted OTB date, ' and below will be considered.' and '
                    // with any TYPE code'. For 1003 it also adds ' (excluding drawn assets)'.
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') || ' and below will be considered.' ");
                    loStringbuilder.AppendFormat("{0}", "|| ' with any TYPE code' ");
                    if (tnAngleselection == 1003)
                    {
                        loStringbuilder.AppendFormat("{0}", "|| ' (excluding drawn assets)' ");
                    }
                    loStringbuilder.AppendFormat("{0}", "STAT1, ");
                    loStringbuilder.AppendFormat("{0}", "trunc(max(brokdata.keydate)) as OTBdate1 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.brokerage04) brokerage04 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.capital) totalcapital ");
                    if (tnAngleselection == 1003)
                    {
                        loStringbuilder.AppendFormat("{0}", ", max(brokdata.drasset) drasset ");
                    }
                }
                else if (tnAngleselection == 2 || tnAngleselection == 1002)
                {
                    // Angles 2 and 1002 repeat the same totals under Registrationdate names.
                    // Registrationdate1 is the day-truncated date used by the 'Date' sort option
                    // below.
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.brokerage) brokerage, ");
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.noofclients) noofclients, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.keydate) Registrationdate, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.firmnumber) firmnumber, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.capital) capital, ");
                    if (tnAngleselection == 1002)
                    {
                        loStringbuilder.AppendFormat("{0}", "max(brokdata.drasset) drausset, ");
                    }
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') ");
                    loStringbuilder.AppendFormat("{0}", "as Registrationdatetext, ");
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') || ' and below will be considered.' ");
                    loStringbuilder.AppendFormat("{0}", "|| ' with any TYPE code' ");
                    if (tnAngleselection == 1002)
                    {
                        loStringbuilder.AppendFormat("{0}", "|| ' (excluding drawn assets)' ");
                    }
                    loStringbuilder.AppendFormat("{0}", "STAT1, ");
                    loStringbuilder.AppendFormat("{0}", "trunc(max(brokdata.keydate)) as Registrationdate1 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.brokerage04) brokerage04 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.capital) totalcapital ");
                    if (tnAngleselection == 1002)
                    {
                        loStringbuilder.AppendFormat("{0}", ", max(brokdata.drasset) drasset ");
                    }
                }
                else if (tnAngleselection == 1)
                {
                    // Angle 1 reads premisesno, committeename, buildingno, premisesname and
                    // bungalowname from brokdata. It builds address from the premises and bungalow
                    // names joined by a single space.
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.brokerage) brokerage, ");
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.noofclients) noofclients, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.keydate) Vaartamaandate, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.premisesno) premisesno, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.committeename) committeename, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.firmnumber) firmnumber, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.capital) capital, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.buildingno) buildingno, ");
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') ");
                    loStringbuilder.AppendFormat("{0}", "as Vaartamaandatetext, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.premisesname) premisesname, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.bungalowname) bungalowname, ");
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') || ' and below will be considered.' ");
                    loStringbuilder.AppendFormat("{0}", "|| ' with any TYPE code' ");
                    loStringbuilder.AppendFormat("{0}", "|| ' for the premises' ");
                    loStringbuilder.AppendFormat("{0}", "STAT1, ");
                    loStringbuilder.AppendFormat("{0}", "trunc(max(brokdata.keydate)) as Vaartamaandate1, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.premisesname) || ' ' || max(brokdata.bungalowname) as address, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.buildingno) as buildingaddress ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.brokerage04) brokerage04 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.capital) totalcapital ");
                    loStringbuilder.AppendFormat("{0}", ", max(brokdata.committeename) committee ");
                }
                else
                {
                    // The remaining angles (4, 44, 5 and their 1000-offsets) use generic keydate
                    // names. capital and totalcapital are added only for 5 and 1005, and drausset
                    // and drasset only above 1000.
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.brokerage) brokerage, ");
                    loStringbuilder.AppendFormat("{0}", "sum(brokdata.noofclients) noofclients, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.keydate) keydate, ");
                    loStringbuilder.AppendFormat("{0}", "max(brokdata.firmnumber) firmnumber, ");
                    if (tnAngleselection > 1000)
                    {
                        loStringbuilder.AppendFormat("{0}", "max(brokdata.drasset) drausset, ");
                    }
                    if (tnAngleselection == 5 || tnAngleselection == 1005)
                    {
                        loStringbuilder.AppendFormat("{0}", "max(brokdata.capital) capital, ");
                    }
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') ");
                    loStringbuilder.AppendFormat("{0}", "as keydatetext, ");
                    loStringbuilder.AppendFormat("{0}", "to_char(max(brokdata.keydate),'Dd fmMon YYYY') || ' and below will be considered.' ");
                    if (tnAngleselection == 5 || tnAngleselection == 1005)
                    {
                        loStringbuilder.AppendFormat("{0}", "|| ' with any TYPE code' ");
                    }
                    if (tnAngleselection > 1000)
                    {
                        loStringbuilder.AppendFormat("{0}", "|| ' (excluding drawn assets)' ");
                    }
                    loStringbuilder.AppendFormat("{0}", "STAT1, ");
                    loStringbuilder.AppendFormat("{0}", "trunc(max(brokdata.keydate)) as keydate1 ");
                    loStringbuilder.AppendFormat("{0}", ", sum(brokdata.brokerage04) brokerage04 ");
                    if (tnAngleselection == 5 || tnAngleselection == 1005)
                    {
                        loStringbuilder.AppendFormat("{0}", ", sum(brokdata.capital) totalcapital ");
                    }
                    if (tnAngleselection > 1000)
                    {
                        loStringbuilder.AppendFormat("{0}", ", max(brokdata.drasset) drasset ");
                    }
                }

                // Holds the trimmed tcSortorder in each branch that sorts by the caller's choice.
                string lcSortorder;
                // Only the date-of-birth angles 4, 1004, 44 and 1044 get the full eligibility
                // filter list. Every other angle goes through the default branch, which handles 5,
                // 1, and 2 with 3 separately.
                switch (tnAngleselection)
                {
                    case 4:
                    case 1004:
                    case 44:
                    case 1044:
                        loStringbuilder.AppendFormat("{0}", ", max(brokuser.dateofbirth) dateofbirth, ");
                        loStringbuilder.AppendFormat("{0}", "trunc(months_between(sysdate, max(brokuser.dateofbirth)) / 12) minc, ");
                        loStringbuilder.AppendFormat("{0}", "max(brokuser.clientname) clientname ");
                        // v_smart_profile is outer-joined by login_id, so clients without a
                        // profile row stay in the result with null profile columns.
                        loStringbuilder.AppendFormat("{0}", " from brokdata, brokuser, brok_user_level, systemfirmbranch firm, systemfirmbranch branch ");
                        loStringbuilder.AppendFormat("{0}", ", v_smart_profile ");
                        loStringbuilder.AppendFormat("{0}", " where brokdata.login_id = brokuser.login_id ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = firm.firmnumber(+) ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = firm.branchcode(+) ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = branch.firmnumber ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = branch.branchcode ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.login_id = brok_user_level.login_id ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.login_id = v_smart_profile.login_id(+) ");
                        // The following conditions keep only clients whose birth date is present,
                        // not in the future and not before 1900. They also require no deceased,
                        // dormant, blocked or closed flag, among other checks, and nvl treats a
                        // null flag as 0.
                        loStringbuilder.AppendFormat("{0}", " and brokuser.dateofbirth is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.dateofbirth <= sysdate ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.start_date <= sysdate ");
                        // A null end_date counts as a far-future date, so an open-ended client
                        // level stays valid.
                        loStringbuilder.AppendFormat("{0}", " and coalesce(brok_user_level.end_date, to_date('01/01/3000','dd/mm/yyyy')) >= sysdate ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.signupdate <= sysdate ");
                        // Clients with an active row in susp_trade are removed through NOT IN.
                        loStringbuilder.AppendFormat("{0}", " and brokuser.login_id not in (select susp_trade.login_id from susp_trade where susp_trade.active = 1) ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.custodiancode = brokuser.custodiancode ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.companycode = firm.companycode ");
                        loStringbuilder.AppendFormat("{0}", " and firm.companycode = branch.companycode ");
                        loStringbuilder.AppendFormat("{0}", " and branch.companycode = brok_user_level.companycode ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.usertype = brok_user_level.usertype ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.firmnumber = brokdata.firmnumber ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.branchcode = brokdata.branchcode ");
                        // '<>' also drops clients whose status or clienttype is null, because a
                        // comparison with null is not true in SQL.
                        loStringbuilder.AppendFormat("{0}", " and brokuser.status <> 'C' ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.clienttype <> 'PRO' ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.dateofbirth >= to_date('01/01/1900','dd/mm/yyyy') ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.deceased,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.dormant,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.blocked,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brok_user_level.blocked,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.usertype is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brok_user_level.login_id is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.keydate is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.login_id is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode is not null ");
                        loStringbuilder.AppendFormat("{0}", " and firm.branchcode is not null ");
                        loStringbuilder.AppendFormat("{0}", " and branch.branchname is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.clientname is not null ");
                        loStringbuilder.AppendFormat("{0}", " and brokuser.pancard is not null ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.minor,0) = 0 ");
                        // The nri flag may be 0, 1 or null; every other listed flag must be 0 or
                        // null.
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.nri,0) in (0,1) ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.corporate,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.huf,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.trust,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.partnership,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.institution,0) = 0 ");
                        loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.closed,0) = 0 ");
                        // With glEnablesecurity, a row is kept only if brok_node_user has an entry
                        // for the brokdata branch and the current firm and user. Further down, the
                        // same flag also requires a zero or null securitylevel.
                        if (loLdcommon.glEnablesecurity)
                        {
                            loStringbuilder.AppendFormat("{0}", " and exists (select 1 from brok_node_user security_node where security_node.branchcode = brokdata.branchcode ");
                            loStringbuilder.AppendFormat("{0}", " and security_node.firmnumber='" + loLdcommon.gcFirmnumber + "'");
                            loStringbuilder.AppendFormat("{0}", " and security_node.userid='" + loLdcommon.gcUserid + "'");
                            loStringbuilder.AppendFormat("{0}", ") ");
                        }
                        // tcFinalfilter follows ' and 1=1 ', so it must be empty or begin with '
                        // and '.
                        loStringbuilder.AppendFormat("{0}", " and 1=1 " + tcFinalfilter);
                        if (tnEntireZone == 0)
                        {
                            loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_zone in (" + tcZonefilter + ")");
                        }
                        if (tnEntireregion == 0)
                        {
                            loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_region in (" + tcRegionfilter + ")");
                        }
                        if (tnEntirebranch == 0)
                        {
                            // In the outer query the branch list is compared with the raw
                            // (firmnumber, branchcode) pair, without the '0' substitution used
                            // inside the members.
                            loStringbuilder.AppendFormat("{0}", " and (brokdata.firmnumber, brokdata.branchcode) in (" + tcBranchfilter + ")");
                        }
                        if (loLdcommon.glEnablesecurity)
                        {
                            loStringbuilder.AppendFormat("{0}", " and nvl(brokuser.securitylevel,0) = 0 ");
                        }
                        loStringbuilder.AppendFormat("{0}", " group by ");
                        // Grouping per login_id and client name gives one output row per client,
                        // or one per client and drasset above 1000.
                        loStringbuilder.AppendFormat("{0}", "brokdata.login_id, brokuser.clientname");
                        if (tnAngleselection > 1000)
                        {
                            loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                        }
                        loStringbuilder.AppendFormat("{0}", " order by ");
                        // Sort choices: 'Age' sorts by keydate, 'Birthdate' by keydate1,
                        // 'Brokerage', 'Client' and 'Branch' by their columns, and any other text
                        // by brokerage descending. tnAscdesc 0 adds ' desc'; any other value keeps
                        // ascending order. Example: ' Client ' trims to 'Client' and with
                        // tnAscdesc 0 gives ' brokuser.clientname desc'.
                        lcSortorder = tcSortorder.Trim();
                        if (lcSortorder == "Age")
                        {
                            loStringbuilder.AppendFormat("{0}", " keydate" + (tnAscdesc == 0 ? " desc" : ""));
                        }
                        else if (lcSortorder == "Birthdate")
                        {
                            loStringbuilder.AppendFormat("{0}", " keydate1" + (tnAscdesc == 0 ? " desc" : ""));
                        }
                        else if (lcSortorder == "Brokerage")
                        {
                            loStringbuilder.AppendFormat("{0}", " brokerage" + (tnAscdesc == 0 ? " desc" : ""));
                        }
                        else if (lcSortorder == "Client")
                        {
                            loStringbuilder.AppendFormat("{0}", " brokuser.clientname" + (tnAscdesc == 0 ? " desc" : ""));
                        }
                        else if (lcSortorder == "Branch")
                        {
                            loStringbuilder.AppendFormat("{0}", " branch" + (tnAscdesc == 0 ? " desc" : ""));
                        }
                        else
                        {
                            loStringbuilder.AppendFormat("{0}", " brokerage desc");
                        }
                        // For angles above 1000, drasset is added as a tie-breaker after the
                        // chosen key.
                        if (tnAngleselection > 1000)
                        {
                            loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                        }
                        break;
                    default:
                        // Angles 5 and 1005 join the same lookup tables without the eligibility
                        // list. They tie brokdata to brok_user_level by firm number as well as
                        // login_id.
                        if (tnAngleselection == 5 || tnAngleselection == 1005)
                        {
                            loStringbuilder.AppendFormat("{0}", ", max(brokuser.DateofIncorporation) DateofIncorporation, ");
                            loStringbuilder.AppendFormat("{0}", "max(brokuser.capital) capital, ");
                            loStringbuilder.AppendFormat("{0}", "max(brokuser.clientname) clientname ");
                            loStringbuilder.AppendFormat("{0}", " from brokdata, brokuser, brok_user_level, systemfirmbranch firm, systemfirmbranch branch ");
                            loStringbuilder.AppendFormat("{0}", ", v_smart_profile ");
                            loStringbuilder.AppendFormat("{0}", " where brokdata.login_id = brokuser.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.login_id = v_smart_profile.login_id(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = brok_user_level.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = firm.firmnumber(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = firm.branchcode(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = branch.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = branch.branchcode ");
                            loStringbuilder.AppendFormat("{0}", " and brokuser.login_id = brok_user_level.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                            if (tnEntireZone == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_zone in (" + tcZonefilter + ")");
                            }
                            if (tnEntireregion == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_region in (" + tcRegionfilter + ")");
                            }
                            if (tnEntirebranch == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and (brokdata.firmnumber, brokdata.branchcode) in (" + tcBranchfilter + ")");
                            }
                            loStringbuilder.AppendFormat("{0}", " group by ");
                            loStringbuilder.AppendFormat("{0}", "brokdata.login_id, brokuser.clientname");
                            if (tnAngleselection > 1000)
                            {
                                loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                            }
                            loStringbuilder.AppendFormat("{0}", " order by ");
                            lcSortorder = tcSortorder.Trim();
                            // 'Incorporation' sorts by keydate and 'Capital' by keydate1, the
                            // day-truncated incorporation date. The fallback sorts by brokerage
                            // descending, then keydate.
                            if (lcSortorder == "Incorporation")
                            {
                                loStringbuilder.AppendFormat("{0}", " keydate" + (tnAscdesc == 0 ? " desc" : ""));
                            }
                            else if (lcSortorder == "Capital")
                            {
                                loStringbuilder.AppendFormat("{0}", " keydate1" + (tnAscdesc == 0 ? " desc" : ""));
                            }
                            else if (lcSortorder == "Brokerage")
                            {
                                loStringbuilder.AppendFormat("{0}", " brokerage" + (tnAscdesc == 0 ? " desc" : ""));
                            }
                            else if (lcSortorder == "Client")
                            {
                                loStringbuilder.AppendFormat("{0}", " brokuser.clientname" + (tnAscdesc == 0 ? " desc" : ""));
                            }
                            else if (lcSortorder == "Branch")
                            {
                                loStringbuilder.AppendFormat("{0}", " branch" + (tnAscdesc == 0 ? " desc" : ""));
                            }
                            else
                            {
                                loStringbuilder.AppendFormat("{0}", " brokerage desc, keydate");
                            }
                            if (tnAngleselection > 1000)
                            {
                                loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                            }
                        }
                        else if (tnAngleselection == 1)
                        {
                            loStringbuilder.AppendFormat("{0}", ", max(brokuser.birthdate) birthdate, ");
                            loStringbuilder.AppendFormat("{0}", "max(brokdata.premisesno) premisesno, ");
                            loStringbuilder.AppendFormat("{0}", "max(brokdata.bungalowname) bungalowname, ");
                            loStringbuilder.AppendFormat("{0}", "max(brokuser.clientname) clientname ");
                            loStringbuilder.AppendFormat("{0}", " from brokdata, brokuser, brok_user_level, systemfirmbranch firm, systemfirmbranch branch ");
                            loStringbuilder.AppendFormat("{0}", ", v_smart_profile ");
                            loStringbuilder.AppendFormat("{0}", " where brokdata.login_id = brokuser.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.login_id = v_smart_profile.login_id(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = brok_user_level.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = firm.firmnumber(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = firm.branchcode(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = branch.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = branch.branchcode ");
                            loStringbuilder.AppendFormat("{0}", " and brokuser.login_id = brok_user_level.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                            if (tnEntireZone == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_zone in (" + tcZonefilter + ")");
                            }
                            if (tnEntireregion == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_region in (" + tcRegionfilter + ")");
                            }
                            if (tnEntirebranch == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and (brokdata.firmnumber, brokdata.branchcode) in (" + tcBranchfilter + ")");
                            }
                            loStringbuilder.AppendFormat("{0}", " group by ");
                            loStringbuilder.AppendFormat("{0}", "brokdata.premisesno");
                            loStringbuilder.AppendFormat("{0}", ", brokdata.bungalowname");
                            loStringbuilder.AppendFormat("{0}", ", brokdata.login_id");
                            loStringbuilder.AppendFormat("{0}", ", brokuser.clientname");
                            loStringbuilder.AppendFormat("{0}", ", brokuser.birthdate");
                            loStringbuilder.AppendFormat("{0}", " order by ");
                            loStringbuilder.AppendFormat("{0}", "brokdata.premisesno");
                            loStringbuilder.AppendFormat("{0}", ", brokdata.login_id");
                            loStringbuilder.AppendFormat("{0}", ", brokuser.birthdate");
                            loStringbuilder.AppendFormat("{0}", ", brokuser.clientname");
                        }
                        else if (tnAngleselection == 3 || tnAngleselection == 2 || tnAngleselection == 1003 || tnAngleselection == 1002)
                        {
                            loStringbuilder.AppendFormat("{0}", " from brokdata, brokuser, brok_user_level, systemfirmbranch firm, systemfirmbranch branch ");
                            loStringbuilder.AppendFormat("{0}", ", v_smart_profile ");
                            loStringbuilder.AppendFormat("{0}", " where brokdata.login_id = brokuser.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.login_id = v_smart_profile.login_id(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = brok_user_level.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = firm.firmnumber(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = firm.branchcode(+) ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.firmnumber = branch.firmnumber ");
                            loStringbuilder.AppendFormat("{0}", " and brokdata.branchcode = branch.branchcode ");
                            loStringbuilder.AppendFormat("{0}", " and brokuser.login_id = brok_user_level.login_id ");
                            loStringbuilder.AppendFormat("{0}", " and brok_user_level.active = 1 ");
                            if (tnEntireZone == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_zone in (" + tcZonefilter + ")");
                            }
                            if (tnEntireregion == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and v_smart_profile.org_region in (" + tcRegionfilter + ")");
                            }
                            if (tnEntirebranch == 0)
                            {
                                loStringbuilder.AppendFormat("{0}", " and (brokdata.firmnumber, brokdata.branchcode) in (" + tcBranchfilter + ")");
                            }
                            if (tnAngleselection == 3 || tnAngleselection == 1003)
                            {
                                loStringbuilder.AppendFormat("{0}", " group by ");
                                loStringbuilder.AppendFormat("{0}", "brokdata.login_id, brokuser.clientname");
                                if (tnAngleselection > 1000)
                                {
                                    loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                                }
                                loStringbuilder.AppendFormat("{0}", " order by ");
                                loStringbuilder.AppendFormat("{0}", "brokdata.login_id, brokuser.clientname");
                                if (tnAngleselection > 1000)
                                {
                                    loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                                }
                            }
                            else
                            {
                                loStringbuilder.AppendFormat("{0}", " group by ");
                                loStringbuilder.AppendFormat("{0}", "brokdata.login_id");
                                loStringbuilder.AppendFormat("{0}", ", brokuser.clientname");
                                if (tnAngleselection > 1000)
                                {
                                    loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                                }
                                loStringbuilder.AppendFormat("{0}", " order by ");
                                lcSortorder = tcSortorder.Trim();
                                // 'Date' sorts by Registrationdate1 and the other named choices by
                                // their columns. The fallback sorts by Registrationdate1
                                // ascending, then brokerage descending.
                                if (lcSortorder == "Date")
                                {
                                    loStringbuilder.AppendFormat("{0}", " Registrationdate1" + (tnAscdesc == 0 ? " desc" : ""));
                                }
                                else if (lcSortorder == "Brokerage")
                                {
                                    loStringbuilder.AppendFormat("{0}", " brokerage" + (tnAscdesc == 0 ? " desc" : ""));
                                }
                                else if (lcSortorder == "Client")
                                {
                                    loStringbuilder.AppendFormat("{0}", " clientname" + (tnAscdesc == 0 ? " desc" : ""));
                                }
                                else if (lcSortorder == "Branch")
                                {
                                    loStringbuilder.AppendFormat("{0}", " branch" + (tnAscdesc == 0 ? " desc" : ""));
                                }
                                else
                                {
                                    loStringbuilder.AppendFormat("{0}", " Registrationdate1, brokerage desc");
                                }
                                if (tnAngleselection > 1000)
                                {
                                    loStringbuilder.AppendFormat("{0}", ", brokdata.drasset");
                                }
                            }
                        }
                        break;
                }

                // The finished text runs through an OracleDataAdapter kept in
                // loLdcommon.moDataadapter. The connection is already open, and Fill leaves an
                // open connection open, so it is closed explicitly afterwards.
                loLdcommon.moDataadapter = new OracleDataAdapter(loStringbuilder.ToString(), loLdcommon.gcConn);
                loData = new DataTable();
                loLdcommon.moDataadapter.Fill(loData);
                // A successful run reports the row count in gcErrormessage; 42 rows give 'Total
                // Record Retrived - 42'. Callers therefore read that field on success as well as
                // on failure.
                loLdcommon.gcErrormessage = "Total Record Retrived - " + loData.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The builder is cleared and released once the query text has been used.
                loStringbuilder.Clear();
                loStringbuilder = null;
                return loData;
            }
            catch (Exception ex)
            {
                // lnlineno takes the number after the first ':line ' marker in the stack trace,
                // parsed as an int. It stays 0 when the trace has no such marker or the marker
                // starts the trace.
                int lnlineno = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line "))
                {
                    if (Regex.Match(ex.StackTrace, @":line ").Index > 0)
                    {
                        lnlineno = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // The message joins a fixed notice, the exception text and the method name taken
                // from reflection. The '<br>' inside it is HTML markup for a line break.
                loLdcommon.gcErrormessage = "Error Occurred while fetching details from Configurator.<br>Please try again later in some time." + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + ", Line No : " + lnlineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    // The connection is closed here before logging; the finally block then
                    // disposes it.
                    loLdcommon.gcConn.Close();
                }
                // Logs the method name, stack trace, message and firm, plus the user id followed
                // directly by the login IP address.
                loLdcommon.WriteToErrorLog("brokqry.getBrokeragedetail", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcLogremarks);
                // null again tells the caller the query failed.
                return default;
            }
            finally
            {
                // Runs on every exit, including the early returns. The adapter is disposed and
                // cleared, and gcConn is disposed and set to null. A caller must therefore assign
                // a new connection to loLdcommon.gcConn before the next call, whose first step
                // reads its State.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
