/*
 * Builds and runs an Oracle turnover breakup query and returns one aggregated DataTable that
 * combines rows from ORDERTEMPLATE and CLOSINGUP for a firm and date range. The caller passes a
 * shared ldclasslibrary object: its open connection, firm number, user id, branch id and filter
 * flags drive the query, and its gcErrormessage field receives any failure text. Branch and party
 * restrictions are first built as SQL fragments, with their named bind values collected in a
 * dictionary. Those fragments are then spliced into one of two query shapes chosen by
 * tnAngleselection, and only the binds whose names appear in the final text are attached. The
 * finally block disposes the shared connection and data adapter and sets both to null, so each
 * call needs a freshly opened connection on loLdcommon. Caught exceptions and the two precondition
 * checks return null with gcErrormessage set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
namespace brokerage
{
    public partial class brokqry : BLL.BllDisposable
    {
        /// <summary>
        /// On success this returns the filled table. Angle 1 totals quantities per branch, family,
        /// subfamily, commodity type, instrument and segment. Angle 2 adds the transaction code and
        /// summed brokerage share columns, and shows the family and subfamily columns as literals.
        /// </summary>
        public DataTable getTurnoverbreakup(DateTime tdStartdate, DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection)
        {
            // Declared outside the try so the catch can write the partly or fully built SQL into
            // the error log.
            string lcSqlcommand = string.Empty;

            try
            {
                // Checked before anything else. A closed connection returns null here, and the
                // finally block still disposes the connection object and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection is lost. Please reopen the LEDGERPOINT SUITE Your Data might be lost";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused: the message is set, the connection
                // is closed and null is returned before any SQL is built.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "64 Bit application started in 32 Bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Both filters start empty. Every non-empty value begins with its own AND, so it
                // can be appended directly after a fixed WHERE condition.
                string lcBranchfilter = "";
                string lcPartyfilter = string.Empty;
                // Bind values are keyed by parameter name without the colon. Assigning the same
                // key again, as happens with userid, only overwrites it with the same value.
                Dictionary<string, object> loBinds = new Dictionary<string, object>();
                // :firm occurs several times in each query. With BindByName set further down, this
                // single entry serves every occurrence.
                loBinds["firm"] = loLdcommon.gcFirmnumber;
                // The dates are bound as dates, without their time of day, so neither the .NET
                // culture nor the session's date format comes into the comparison.
                loBinds["startdate"] = tdStartdate.Date;
                loBinds["enddate"] = tdEnddate.Date;
                // Only branch ids starting with "1", other than "15", get a branch restriction.
                // Any other id leaves lcBranchfilter empty, and the query covers every branch of the
                // firm.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "1")
                {
                    // An empty gcBranchid would already have made the Substring call above throw,
                    // and control would have gone to the catch.
                    if (loLdcommon.gcBranchid != "15")
                    {
                        // When gnSubho is 1, the rows are restricted to a set of sub-branches.
                        // Otherwise the else branch matches only the caller's gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int I;
                            // Up to 75 sub-branch codes, or any number of them for an individual
                            // login, are listed inline as OR'ed binds. Longer lists switch to the
                            // GETUSRBRNCHVIEW subquery keyed by user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = " and (";
                                // Emits one equality per entry and stops after the last entry or
                                // just before the first blank one. Example: {"101","102",""} gives
                                // " and (ordertemplate.BRANCHCODE = :br0 OR
                                // ordertemplate.BRANCHCODE = :br1)". At I=1 the next entry is
                                // blank, so ")" is added and the loop breaks. Entry 0 is always
                                // emitted and bound.
                                for (I = 0; I <= loLdcommon.gaSubbranchho.Length - 1; I++)
                                {
                                    lcBranchfilter = lcBranchfilter + "ordertemplate.BRANCHCODE = :br" + I;
                                    // Each emitted equality gets a matching bind named br0, br1
                                    // and so on, which keeps the bind names in step with the text.
                                    loBinds["br" + I] = loLdcommon.gaSubbranchho[I];
                                    // A look-ahead picks the joiner. A non-blank next entry adds
                                    // OR, while a blank next entry or the end of the array closes
                                    // the parenthesis.
                                    if (I + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[I + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += " OR ";
                                        }
                                        else
                                        {
                                            lcBranchfilter += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchfilter += ")";
                                    }
                                }

                                // The party filter is built only on this inline-list path. With
                                // the view-based branch filter, or without sub-HO rights, it stays
                                // empty.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    I = 0;
                                    lcPartyfilter += " and (";
                                    // Walks gaSubbranchcode with the same look-ahead and
                                    // blank-stop rule as the branch loop, binding dl0, dl1 and so
                                    // on. If several flags are set, the first match in the chain
                                    // below picks the column for every entry.
                                    for (I = 0; I <= loLdcommon.gaSubbranchcode.Length - 1; I++)
                                    {
                                        loBinds["dl" + I] = loLdcommon.gaSubbranchcode[I];
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.FAMILY = :dl" + I;
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.SUBFAMILY = :dl" + I;
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.ORIGINALDEALERCODE = :dl" + I;
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " CORIGINALDEALERCODE = :dl" + I;
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // This case puts two comparisons on the same bind, so
                                            // a row matches on either the original dealer or the
                                            // buy-side dealer. Both stay inside the outer
                                            // parenthesis together with the other entries.
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.ORIGINALDEALERCODE = :dl" + I + " or BUYORIGINALDEALER = :dl" + I;
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.TEAMLEADERCODE = :dl" + I;
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.INTRODUCERCODE = :dl" + I;
                                        }
                                        else
                                        {
                                            lcPartyfilter = lcPartyfilter + "ordertemplate.RELATIONSHIPMGR = :dl" + I;
                                        }
                                        if (I + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[I + 1].Trim() != string.Empty)
                                            {
                                                lcPartyfilter += " OR ";
                                            }
                                            else
                                            {
                                                lcPartyfilter += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcPartyfilter += ")";
                                        }

                                    }



                                }
                            }
                            else
                            {
                                // For longer sub-branch lists, a row must have a BRANCHTODATE that
                                // parses as a date and a branch returned by the view for this firm
                                // and user. Its branch code must also equal the TRBRANCH main
                                // branch number as text.
                                lcBranchfilter = " AND (TO_DATE( BRANCHTODATE, 'YYYY-MM-DD') IS NOT NULL) ";
                                lcBranchfilter = lcBranchfilter + " And ordertemplate.BRANCHCODE IN (Select BRANCHCODE From GETUSRBRNCHVIEW Where FIRMNUMBER = :firm And USERID = :userid";
                                // userid is bound here and again under access control; both
                                // assignments write the same value.
                                loBinds["userid"] = loLdcommon.gcUserid;
                                lcBranchfilter += ") AND ordertemplate.BRANCHCODE = TO_CHAR (TRBRANCH.MAINBRANCHNUMBER)";
                            }
                        }
                        else
                        {
                            // Without sub-HO rights, only the caller's own branch code is matched.
                            lcBranchfilter = "AND ordertemplate.BRANCHCODE = :branchcode";
                            loBinds["branchcode"] = loLdcommon.gcBranchcode;
                        }
                    }
                }

                // Any value other than 1 or 2 leaves lcSqlcommand empty.
                switch (tnAngleselection)
                {
                    // Angle 1 gives quantity totals only. The two halves are joined by UNION ALL
                    // and must keep the same column count and order, so a column added to one
                    // SELECT must be added at the same position in the other.
                    case 1:

                        lcSqlcommand = "Select INSCODENAME, SEGMENT, ";
                        lcSqlcommand += "BRANCHTODATE, FAMILYTODATE,";
                        lcSqlcommand += "COMMODITY.COMMTYPCODE, ";
                        lcSqlcommand += "ORDERTEMPLATE.BRANCHCODE, TRBRANCH.BRANCHNAME, FAMILY, FAMILYTABLE.FAMILYNAME,";
                        lcSqlcommand += "SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, ";
                        // The alias appears only in this first SELECT. A UNION takes its result
                        // column names from the first SELECT, so the column is
                        // BRANCHBROKERAGEAPPLIED for rows from both halves.
                        lcSqlcommand += " AccSlab ,TRSUBFAMILY.FamilyGroupName ,Enableslabwisebrokerage ,AccSlabName ,BRANCHBROKERAGETYPE as  BRANCHBROKERAGEAPPLIED";
                        // Order rows scale the fill quantity by both the order multiplier and the
                        // commodity multiplier. For example, FILLQTY 10 with ORDERQTYMULTFACT 2
                        // and TRADQTYMULTFACT 100 gives a CONTRACTQTY of 2000, while the same fill
                        // in CLOSINGUP gives 1000.
                        lcSqlcommand += " ,SUM(ORDERTEMPLATE.FILLQTY * ORDERTEMPLATE.ORDERQTYMULTFACT * COMMODITY.TRADQTYMULTFACT) CONTRACTQTY, SUM(ORDERTEMPLATE.FILLQTY) UNITS";
                        lcSqlcommand += " ,'All' TRANSACTIONMODE ";
                        lcSqlcommand += " FROM ORDERTEMPLATE JOIN COMMODITY ON ORDERTEMPLATE.COMMCODE = COMMODITY.COMMCODE";
                        lcSqlcommand += " JOIN TRBRANCH ON TRBRANCH.BRANCHCODE = ORDERTEMPLATE.BRANCHCODE JOIN TRSUBFAMILY ON ORDERTEMPLATE.SUBFAMILY = TRSUBFAMILY.SUBFAMILYCODE JOIN FAMILYTABLE ON ORDERTEMPLATE.FAMILY = FAMILYTABLE.FAMILYCODE";
                        // The inner joins drop any row whose commodity, branch, subfamily or
                        // family code has no match in the lookup tables. Round-off rows are
                        // excluded.
                        lcSqlcommand += " WHERE ORDERTEMPLATE.TRROUNDOFF <> 'Y' ";
                        // With access control on, each row must pass GETACCESSCONTROLCODE for this
                        // firm and user, evaluated over all of the row's hierarchy codes.
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcSqlcommand += " AND GETACCESSCONTROLCODE(:firm";
                            lcSqlcommand += ", ORDERTEMPLATE.BRANCHCODE, ORDERTEMPLATE.FAMILY, ORDERTEMPLATE.SUBFAMILY, ORDERTEMPLATE.ORIGINALDEALERCODE";
                            lcSqlcommand += ", ORDERTEMPLATE.TEAMLEADERCODE, ORDERTEMPLATE.INTRODUCERCODE, ORDERTEMPLATE.RELATIONSHIPMGR";
                            lcSqlcommand = lcSqlcommand + ", :userid) = 1";
                            loBinds["userid"] = loLdcommon.gcUserid;
                        }
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FIRMNUMBER = :firm";
                        // The branch and party fragments carry their own leading AND, so they
                        // append straight after this condition.
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILLQTY <> 0 " + lcBranchfilter + lcPartyfilter;
                        // Both bounds are inclusive and are compared against the date-only values
                        // bound above.
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILDATE >= :startdate ";
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILDATE <= :enddate ";
                        lcSqlcommand += " GROUP BY INSCODENAME, SEGMENT, BRANCHTODATE, FAMILYTODATE, COMMODITY.COMMTYPCODE";
                        lcSqlcommand += " ,ORDERTEMPLATE.BRANCHCODE, TRBRANCH.BRANCHNAME, FAMILY, FAMILYTABLE.FAMILYNAME";
                        lcSqlcommand += " ,SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, AccSlab, TRSUBFAMILY.FamilyGroupName, Enableslabwisebrokerage, AccSlabName";
                        lcSqlcommand += " ,BRANCHBROKERAGETYPE";
                        // UNION ALL keeps rows from both sources separate. An order total and a
                        // closing total with the same keys therefore appear as two rows in the
                        // result.
                        lcSqlcommand += " UNION ALL ";
                        lcSqlcommand += " SELECT ";
                        lcSqlcommand += "INSCODENAME, SEGMENT, ";
                        lcSqlcommand += "CLOSINGUP.BRANCHTODATE, CLOSINGUP.FAMILYTODATE,";
                        lcSqlcommand += "COMMODITY.COMMTYPCODE, CLOSINGUP.";
                        lcSqlcommand += "BRANCHCODE, TRBRANCH.BRANCHNAME, FAMILY, FAMILYTABLE.FAMILYNAME,";
                        lcSqlcommand += "CLOSINGUP.SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, ";
                        lcSqlcommand += " AccSlab ,TRSUBFAMILY.FamilyGroupName ,Enableslabwisebrokerage ,AccSlabName ,CLOSINGUP.BRANCHBROKERAGETYPE";
                        // Closing quantities use only the commodity factor, with no order
                        // multiplier.
                        lcSqlcommand += " ,SUM(CLOSINGUP.FILLQTY * COMMODITY.TRADQTYMULTFACT) CONTRACTQTY, SUM(CLOSINGUP.FILLQTY) UNITS";
                        lcSqlcommand += " ,'All' TRANSACTIONMODE ";
                        lcSqlcommand += " FROM CLOSINGUP JOIN COMMODITY ON CLOSINGUP.COMMCODE = COMMODITY.COMMCODE";
                        lcSqlcommand += " JOIN TRBRANCH ON TRBRANCH.BRANCHCODE = CLOSINGUP.BRANCHCODE JOIN TRSUBFAMILY ON CLOSINGUP.SUBFAMILY = TRSUBFAMILY.SUBFAMILYCODE JOIN FAMILYTABLE ON CLOSINGUP.FAMILY = FAMILYTABLE.FAMILYCODE";
                        lcSqlcommand += " WHERE CLOSINGUP.TRROUNDOFF <> 'Y' ";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcSqlcommand += " AND GETACCESSCONTROLCODE(:firm";
                            lcSqlcommand += ", CLOSINGUP.BRANCHCODE, CLOSINGUP.FAMILY, CLOSINGUP.SUBFAMILY, CLOSINGUP.ORIGINALDEALERCODE";
                            lcSqlcommand += ", CLOSINGUP.TEAMLEADERCODE, CLOSINGUP.INTRODUCERCODE, CLOSINGUP.RELATIONSHIPMGR";
                            lcSqlcommand = lcSqlcommand + ", :userid) = 1";
                            loBinds["userid"] = loLdcommon.gcUserid;
                        }
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FIRMNUMBER = :firm";
                        // The branch and dealer filters were written against ORDERTEMPLATE. This
                        // Replace retargets them at CLOSINGUP, and it is case-sensitive, so only
                        // the lowercase "ordertemplate." prefix is rewritten. TRBRANCH and
                        // GETUSRBRNCHVIEW references are left as they are.
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILLQTY <> 0 " + lcBranchfilter.Replace("ordertemplate.", "CLOSINGUP.") + lcPartyfilter.Replace("ordertemplate.", "CLOSINGUP.");
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILDATE >= :startdate ";
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILDATE <= :enddate ";
                        lcSqlcommand += " GROUP BY INSCODENAME, SEGMENT, CLOSINGUP.BRANCHTODATE, CLOSINGUP.FAMILYTODATE, COMMODITY.COMMTYPCODE";
                        lcSqlcommand += " ,CLOSINGUP.BRANCHCODE, TRBRANCH.BRANCHNAME, CLOSINGUP.FAMILY, FAMILYTABLE.FAMILYNAME";
                        lcSqlcommand += " ,CLOSINGUP.SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, AccSlab, TRSUBFAMILY.FamilyGroupName, Enableslabwisebrokerage, AccSlabName";
                        lcSqlcommand += " ,BRANCHBROKERAGETYPE";
                        // The ORDER BY sorts the combined result and names columns of the first
                        // SELECT, so these entries must stay names or aliases from that SELECT.
                        lcSqlcommand += " ORDER BY BRANCHCODE";
                        lcSqlcommand += ", FAMILY";
                        lcSqlcommand += ", SUBFAMILY";
                        lcSqlcommand += ", COMMTYPCODE";
                        lcSqlcommand += ", INSCODENAME";
                        lcSqlcommand += ", SEGMENT";
                        break;
                    // Angle 2 gives brokerage share totals and quantities per branch, commodity
                    // type, instrument, segment and transaction code, taken from the same two
                    // sources.
                    case 2:
                        lcSqlcommand = "Select INSCODENAME, SEGMENT, ";
                        // The family and subfamily columns are literals here. The GROUP BY below
                        // still groups on the real family, subfamily and related columns, so rows
                        // with the same visible keys can appear more than once.
                        lcSqlcommand += " '' FAMILY, '' FAMILYNAME, '' SUBFAMILY, '' SUBFAMILYNAME, ";
                        lcSqlcommand += "ORDERTEMPLATE.BRANCHCODE, TRBRANCH.BRANCHNAME, COMMODITY.COMMTYPCODE, ORDERTEMPLATE.TRANSACTIONCODE";
                        // COALESCE turns a null share into 0 before summing, so a group whose
                        // values are all null shows 0 rather than null.
                        lcSqlcommand += " ,SUM( COALESCE(DIRECTOFFICEBROK, 0))   DIRECTOFFICEBROK, SUM( COALESCE(MKTDEVBROK, 0))  MKTDEVBROK, SUM( COALESCE(INTRODUCERBROK, 0))  INTRODUCERBROK, SUM( COALESCE(DEALERBROK, 0))  DEALERBROK";
                        lcSqlcommand += " ,SUM( COALESCE(OWNBRSHARE, 0))  OWNBRSHARE , SUM( COALESCE(RMBRSHARE, 0))  RMBRSHARE, SUM( COALESCE(CMDTYBRSHARE1, 0))  CMDTYBRSHARE1, SUM( COALESCE(CMDTYBRSHARE2, 0))  CMDTYBRSHARE2 ";
                        lcSqlcommand += " ,SUM( COALESCE(CMDTYBRSHARE3, 0))  CMDTYBRSHARE3, SUM( COALESCE(TRADERBRSHARE, 0))  TRADERBRSHARE ,SUM( COALESCE(TRADERBRSHARE2, 0))  TRADERBRSHARE2,SUM( COALESCE(SETTLEBRSHARE, 0))  SETTLEBRSHARE";
                        lcSqlcommand += " ,SUM( COALESCE(DIRECTOFFICEBROKAMT, 0))  DIRECTOFFICEBROKAMT, SUM( COALESCE(MKTDEVBROKAMT, 0))   MKTDEVBROKAMT, SUM( COALESCE(INTRODUCERBROKAMT, 0))   INTRODUCERBROKAMT, SUM( COALESCE(DEALERBROKAMT, 0))   DEALERBROKAMT";
                        lcSqlcommand += " ,SUM( COALESCE(OWNBRSHAREAMT, 0))   OWNBRSHAREAMT,SUM( COALESCE(RMBRSHAREAMT, 0))   RMBRSHAREAMT,SUM( COALESCE(CMDTYBRSHAREAMT1, 0))   CMDTYBRSHAREAMT1,SUM( COALESCE(CMDTYBRSHAREAMT2, 0))   CMDTYBRSHAREAMT2 ,SUM( COALESCE(CMDTYBRSHAREAMT3, 0))   CMDTYBRSHAREAMT3,SUM( COALESCE(TRADERBRSHAREAMT, 0))   TRADERBRSHAREAMT,SUM( COALESCE(SETTLEBRSHAREAMT, 0))   SETTLEBRSHAREAMT";
                        lcSqlcommand += " ,SUM(ORDERTEMPLATE.FILLQTY * ORDERTEMPLATE.ORDERQTYMULTFACT * COMMODITY.TRADQTYMULTFACT) CONTRACTQTY, SUM(ORDERTEMPLATE.FILLQTY) UNITS";
                        lcSqlcommand += " ,'All' TRANSACTIONMODE ";
                        lcSqlcommand += " FROM ORDERTEMPLATE JOIN COMMODITY ON ORDERTEMPLATE.COMMCODE = COMMODITY.COMMCODE";
                        lcSqlcommand += " JOIN TRBRANCH ON TRBRANCH.BRANCHCODE = ORDERTEMPLATE.BRANCHCODE JOIN TRSUBFAMILY ON ORDERTEMPLATE.SUBFAMILY = TRSUBFAMILY.SUBFAMILYCODE JOIN FAMILYTABLE ON ORDERTEMPLATE.FAMILY = FAMILYTABLE.FAMILYCODE";
                        lcSqlcommand += " WHERE ORDERTEMPLATE.TRROUNDOFF <> 'Y' ";
                        // The order half keeps only orders whose ORDERGENERALIDG appears in
                        // ORDERDETTABLE for this firm with one of the listed transaction codes.
                        lcSqlcommand += " AND ORDERGENERALIDG IN (SELECT ORDERDETTABLE.ORDERGENERALIDG FROM ORDERDETTABLE";
                        lcSqlcommand = lcSqlcommand + " where orderdettable.firmnumber = :firm";
                        // The party filter is appended after the subquery's closing parenthesis,
                        // so it restricts the ORDERTEMPLATE rows and not the subquery.
                        lcSqlcommand = lcSqlcommand + " AND orderdettable.TRANSACTIONCODE IN ('BK', 'CX', 'CO', 'BO', 'OK', 'AL', 'AF', 'AM', 'AL','BN')) " + lcPartyfilter + "";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcSqlcommand += " AND GETACCESSCONTROLCODE(:firm";
                            lcSqlcommand += ", ORDERTEMPLATE.BRANCHCODE, ORDERTEMPLATE.FAMILY, ORDERTEMPLATE.SUBFAMILY, ORDERTEMPLATE.ORIGINALDEALERCODE";
                            lcSqlcommand += ", ORDERTEMPLATE.TEAMLEADERCODE, ORDERTEMPLATE.INTRODUCERCODE, ORDERTEMPLATE.RELATIONSHIPMGR";
                            lcSqlcommand = lcSqlcommand + ", :userid) = 1";
                            loBinds["userid"] = loLdcommon.gcUserid;
                        }
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FIRMNUMBER = :firm";
                        // Only the branch filter goes here, because the party filter was already
                        // added above.
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILLQTY <> 0 " + lcBranchfilter;
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILDATE >= :startdate ";
                        lcSqlcommand = lcSqlcommand + " AND ORDERTEMPLATE.FILDATE <= :enddate ";
                        lcSqlcommand += " GROUP BY INSCODENAME, SEGMENT, BRANCHTODATE, FAMILYTODATE, COMMODITY.COMMTYPCODE";
                        lcSqlcommand += " ,ORDERTEMPLATE.BRANCHCODE, TRBRANCH.BRANCHNAME, FAMILY, FAMILYTABLE.FAMILYNAME";
                        lcSqlcommand += " ,SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, AccSlab, TRSUBFAMILY.FamilyGroupName, Enableslabwisebrokerage, AccSlabName";
                        lcSqlcommand += " ,BRANCHBROKERAGETYPE";
                        lcSqlcommand += " ,ORDERTEMPLATE.TRANSACTIONCODE";
                        lcSqlcommand += " UNION ALL ";
                        lcSqlcommand += " SELECT ";
                        lcSqlcommand += "INSCODENAME, SEGMENT, ";
                        lcSqlcommand += " '' FAMILY, '' FAMILYNAME, '' SUBFAMILY, '' SUBFAMILYNAME,";
                        lcSqlcommand += "CLOSINGUP.BRANCHCODE, TRBRANCH.BRANCHNAME, COMMODITY.COMMTYPCODE, CLOSINGUP.TRANSACTIONCODE";
                        lcSqlcommand += " ,SUM( COALESCE(DIRECTOFFICEBROK, 0))   DIRECTOFFICEBROK, SUM( COALESCE(MKTDEVBROK, 0))  MKTDEVBROK, SUM( COALESCE(INTRODUCERBROK, 0))  INTRODUCERBROK, SUM( COALESCE(DEALERBROK, 0))  DEALERBROK";
                        lcSqlcommand += " ,SUM( COALESCE(CLOSINGUP.OWNBRSHARE, 0))  OWNBRSHARE , SUM( COALESCE(CLOSINGUP.RMBRSHARE, 0))  RMBRSHARE, SUM( COALESCE(CLOSINGUP.CMDTYBRSHARE1, 0))  CMDTYBRSHARE1, SUM( COALESCE(CLOSINGUP.CMDTYBRSHARE2, 0))  CMDTYBRSHARE2 ";
                        lcSqlcommand += " ,SUM( COALESCE(CLOSINGUP.CMDTYBRSHARE3, 0))  CMDTYBRSHARE3, SUM( COALESCE(CLOSINGUP.TRADERBRSHARE, 0))  TRADERBRSHARE ,SUM( COALESCE(CLOSINGUP.TRADERBRSHARE2, 0))  TRADERBRSHARE2,SUM( COALESCE(CLOSINGUP.SETTLEBRSHARE, 0))  SETTLEBRSHARE";
                        lcSqlcommand += " ,SUM( COALESCE(DIRECTOFFICEBROKAMT, 0))  DIRECTOFFICEBROKAMT, SUM( COALESCE(MKTDEVBROKAMT, 0))   MKTDEVBROKAMT, SUM( COALESCE(INTRODUCERBROKAMT, 0))   INTRODUCERBROKAMT, SUM( COALESCE(DEALERBROKAMT, 0))   DEALERBROKAMT";
                        lcSqlcommand += " ,SUM( COALESCE(CLOSINGUP.OWNBRSHAREAMT, 0))   OWNBRSHAREAMT,SUM( COALESCE(CLOSINGUP.RMBRSHAREAMT, 0))   RMBRSHAREAMT,SUM( COALESCE(CLOSINGUP.CMDTYBRSHAREAMT1, 0))   CMDTYBRSHAREAMT1,SUM( COALESCE(CLOSINGUP.CMDTYBRSHAREAMT2, 0))   CMDTYBRSHAREAMT2 ,SUM( COALESCE(CLOSINGUP.CMDTYBRSHAREAMT3, 0))   CMDTYBRSHAREAMT3,SUM( COALESCE(CLOSINGUP.TRADERBRSHAREAMT, 0))   TRADERBRSHAREAMT,SUM( COALESCE(CLOSINGUP.SETTLEBRSHAREAMT, 0))   SETTLEBRSHAREAMT";
                        lcSqlcommand += " ,SUM(CLOSINGUP.FILLQTY * COMMODITY.TRADQTYMULTFACT) CONTRACTQTY, SUM(CLOSINGUP.FILLQTY) UNITS";
                        lcSqlcommand += " ,'All' TRANSACTIONMODE ";
                        lcSqlcommand += " FROM CLOSINGUP JOIN COMMODITY ON CLOSINGUP.COMMCODE = COMMODITY.COMMCODE";
                        lcSqlcommand += " JOIN TRBRANCH ON TRBRANCH.BRANCHCODE = CLOSINGUP.BRANCHCODE JOIN TRSUBFAMILY ON CLOSINGUP.SUBFAMILY = TRSUBFAMILY.SUBFAMILYCODE JOIN FAMILYTABLE ON CLOSINGUP.FAMILY = FAMILYTABLE.FAMILYCODE";
                        lcSqlcommand += " WHERE CLOSINGUP.TRROUNDOFF <> 'Y' ";
                        // The closing half ties the subquery to the closing row's own
                        // TRANSACTIONCODE instead of the fixed list, and still limits it to this
                        // firm.
                        lcSqlcommand += " AND ORDERGENERALIDG IN (SELECT ORDERDETTABLE.ORDERGENERALIDG FROM ORDERDETTABLE";
                        lcSqlcommand = lcSqlcommand + " where orderdettable.firmnumber = :firm";
                        lcSqlcommand = lcSqlcommand + " AND orderdettable.TRANSACTIONCODE = CLOSINGUP.TRANSACTIONCODE) " + lcPartyfilter.Replace("ordertemplate.", "CLOSINGUP.") + "";
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            lcSqlcommand += " AND GETACCESSCONTROLCODE(:firm";
                            lcSqlcommand += ", CLOSINGUP.BRANCHCODE, CLOSINGUP.FAMILY, CLOSINGUP.SUBFAMILY, CLOSINGUP.ORIGINALDEALERCODE";
                            lcSqlcommand += ", CLOSINGUP.TEAMLEADERCODE, CLOSINGUP.INTRODUCERCODE, CLOSINGUP.RELATIONSHIPMGR";
                            lcSqlcommand = lcSqlcommand + ", :userid) = 1";
                            loBinds["userid"] = loLdcommon.gcUserid;
                        }
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FIRMNUMBER = :firm";
                        // The branch filter is retargeted at CLOSINGUP in the same way as in angle
                        // 1.
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILLQTY <> 0 " + lcBranchfilter.Replace("ordertemplate.", "CLOSINGUP.");
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILDATE >= :startdate ";
                        lcSqlcommand = lcSqlcommand + " AND CLOSINGUP.FILDATE <= :enddate ";
                        lcSqlcommand += " GROUP BY INSCODENAME, SEGMENT, CLOSINGUP.BRANCHTODATE, CLOSINGUP.FAMILYTODATE, COMMODITY.COMMTYPCODE";
                        lcSqlcommand += " ,CLOSINGUP.BRANCHCODE, TRBRANCH.BRANCHNAME, CLOSINGUP.FAMILY, FAMILYTABLE.FAMILYNAME";
                        lcSqlcommand += " ,CLOSINGUP.SUBFAMILY, TRSUBFAMILY.SUBFAMILYNAME, AccSlab, TRSUBFAMILY.FamilyGroupName, Enableslabwisebrokerage, AccSlabName";
                        lcSqlcommand += " ,BRANCHBROKERAGETYPE";
                        lcSqlcommand += " ,CLOSINGUP.TRANSACTIONCODE";
                        lcSqlcommand += " ORDER BY BRANCHCODE";
                        lcSqlcommand += ", FAMILY";
                        lcSqlcommand += ", SUBFAMILY";
                        lcSqlcommand += ", COMMTYPCODE";
                        lcSqlcommand += ", INSCODENAME";
                        lcSqlcommand += ", SEGMENT";
                        break;
                }
                // Receives the columns the chosen SELECT produces; with UNION ALL, their names
                // come from the first half.
                System.Data.DataTable loDatatable = new System.Data.DataTable();

                Oracle.ManagedDataAccess.Client.OracleCommand loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                // BindByName matches parameters by name rather than by position, which lets :firm,
                // :userid and the other placeholders repeat or appear in any order.
                loCommand.BindByName = true;
                foreach (KeyValuePair<string, object> loBind in loBinds)
                {
                    // A bind is attached only if its placeholder occurs in the final text. Entries
                    // collected for fragments that never reached the text are not sent.
                    if (lcSqlcommand.Contains(":" + loBind.Key))
                    {
                        loCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter(loBind.Key, loBind.Value));
                    }
                }
                // The adapter is kept on the shared object; the finally block disposes it and
                // clears the field.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);

                loLdcommon.moDataadapter.Fill(loDatatable);
                // The connection is closed once the table is filled; the finally block then
                // disposes it as well.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlcommand = null;
                return loDatatable;
            }
            catch (Exception loException)
            {
                // lnErr stays 0 unless the stack trace names the response page. Only then is a
                // line number parsed from the trace text.
                int lnErr = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, "response.aspx.cs:line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loException.StackTrace, "response.aspx.cs:line").Index > 0)
                    {
                        lnErr = Convert.ToInt32(loException.StackTrace.Substring(loException.StackTrace.IndexOf("chapo_app.aspx.cs:line", 0) + 6));
                    }
                }
                // The message combines the exception text, this method's name and lnErr. It is
                // logged with the stack trace, the firm and whatever SQL had been built when the
                // failure happened, which is empty if the failure came before the switch.
                loLdcommon.gcErrormessage = "Error : " + loException.Message + Environment.NewLine + "  Method Name :" + MethodBase.GetCurrentMethod().Name + "   Line Number : " + lnErr.ToString();
                loLdcommon.WriteToErrorLog("brokerage/brokqry", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSqlcommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every exit from the try, including the early null returns, so the
                // shared adapter and connection are disposed and set to null each time. The caller
                // must open a new connection on loLdcommon before its next query.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
