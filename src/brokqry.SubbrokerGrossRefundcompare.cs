/*
 * Builds and runs an Oracle query that totals debit amounts from accountcursor for each subbroker
 * upline, split into CASH, FO, CURR and all other transaction types, and returns the rows as a
 * DataTable. It first checks that the shared connection in loLdcommon is open and that a 64-bit OS
 * is running a 64-bit process. It then assembles WHERE fragments from exchange, book type,
 * settlement, date, firm, login branch or upline, product and report type, and appends them to a
 * fixed select with outer joins. On success gcErrormessage holds the row count; on failure it
 * holds the message and a stack-trace line number, and null is returned. The finally block always
 * disposes the adapter and the connection and sets both to null, so each call needs a freshly
 * opened gcConn.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Dynamic;
using System.Reflection;
using System.Windows;
using Oracle.ManagedDataAccess.Client;
using Ldcommon; 
using LdAddon; 

namespace brokerage
{
    public partial class brokqry : BLL.BllDisposable
    {

        /// <summary>
        /// Flags named tnEntire* select filtering when they are 0; any other value drops that
        /// filter. Code lists such as tcExchangecode, tcBooktypecode, tcFirmFilter and
        /// tcBranchfilter are expected as quoted, comma-joined values, because they are expanded
        /// into OR chains by replacing each "','" separator.
        /// </summary>
        public System.Data.DataTable getSubbrokerGrossRefundcompare(
        int tnEntireexchange, string tcExchangecode,
        int tnEntirebooktype, string tcBooktypecode,
        int tnStartsettlement, int tnEndSettlement,
        DateTime tdStartdate, DateTime tdEnddate,
        int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, string tcTransactiontype,
        int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter,
        string tcFirmFilter,
        Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon,
        int tnEntireproduct, string tcProductfilter, string tcStartclientname, string tcEndclientname)
        {
            // Declared outside the try so the catch block can log whatever SQL had been built when
            // the error occurred.
            string lcSql = string.Empty;
            try
            {
                // Returns without querying, but the finally block still disposes gcConn and sets
                // it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection not open.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused; the connection is closed here before
                // returning null.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Enable 64 bit operations for this report.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                string lcWhereexc = string.Empty;
                string lcWherebooktype = string.Empty;
                string lcWheresettle = string.Empty;
                string lcWheredate = string.Empty;
                string lcWherefirm = string.Empty;
                System.Data.DataTable loDatatable = new System.Data.DataTable();

                // The same column is used for the login branch restriction and for the
                // tcBranchfilter list, so changing it moves both filters.
                string lcBranchcolumn = "t.subbranchname";
                // Set to true only for a sub-HO login taking the short-list path with at least one
                // upline flag on; it decides whether lcWherebranchd is appended.
                bool llUplineFilter = false;
                string lcWhereproduct;

                if (!string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    // Example: "'A','B'" becomes " and (t.exchange='A' or t.exchange='B') ".
                    lcWhereexc = tnEntireexchange == 0 ? " and (t.exchange=" + tcExchangecode.Replace("','", "' or t.exchange='") + ") " : "";
                }

                if (!string.IsNullOrWhiteSpace(tcBooktypecode))
                {
                    // The book type filter also requires tnEntireexchange to be 0, so choosing all
                    // exchanges drops it too.
                    lcWherebooktype = ((tnEntireexchange == 0) && (tnEntirebooktype == 0)) ? " and (t.booktype=" + tcBooktypecode.Replace("','", "' or t.booktype='") + ") " : "";
                }
                lcWheresettle = "";

                // Settlement filtering needs both a specific exchange and a specific book type.
                // Both bounds 0 means no filter; equal bounds give a single period; otherwise an
                // inclusive range, e.g. 10 and 15 give ">= 10 and <= 15".
                if ((tnEntireexchange == 0) && (tnEntirebooktype == 0))
                {

                    if ((tnStartsettlement == 0) && (tnEndSettlement == 0))
                    {
                        lcWheresettle = "";
                    }
                    else if (tnStartsettlement == tnEndSettlement)
                    {
                        lcWheresettle = " and t.settlementperiod = " + tnStartsettlement.ToString() + " ";
                    }
                    else
                    {
                        lcWheresettle = " and t.settlementperiod >= " + tnStartsettlement.ToString() + " and t.settlementperiod <= " + tnEndSettlement.ToString() + " ";
                    }
                }

                lcWheredate = "";
                // Convert.ToString of a DateTime is not empty for any value, so these checks
                // always pass and a date filter is always added. Equal dates compare
                // trunc(branchdate) to one day; otherwise an inclusive range is used, both written
                // as DATE literals in yyyy-MM-dd form.
                if (Convert.ToString(tdStartdate) != string.Empty)
                {
                    if (Convert.ToString(tdEnddate) != string.Empty)
                    {
                        if (tdStartdate == tdEnddate)
                        {
                            lcWheredate = " AND trunc(t.branchdate) = " + "DATE'" + tdStartdate.ToString("yyyy-MM-dd") + "'" + " ";
                        }
                        else
                        {
                            lcWheredate = " AND trunc(t.branchdate) >= " + "DATE'" + tdStartdate.ToString("yyyy-MM-dd") + "'" + " and trunc(t.branchdate) <= " + "DATE'" + tdEnddate.ToString("yyyy-MM-dd") + "'" + " ";
                        }
                    }
                }

                // With tnIgnorefirmnumber 0 only the login firm is read; otherwise tcFirmFilter is
                // expanded into an OR chain on t.firmnumber.
                lcWherefirm = tnIgnorefirmnumber == 0 ? " and t.firmnumber = '" + loLdcommon.gcFirmnumber + "' " : " and (t.firmnumber=" + tcFirmFilter.Replace("','", "' or t.firmnumber='") + ") ";

                string lcWherebranch = "";
                // Direct user filters
                string lcWherebranchd = "";
                // Branch restriction applies only to logins whose branch id starts with "H" and is
                // not "HO"; HO and all other logins get no restriction from this block. An empty
                // gcBranchid makes Substring throw, which ends in the catch block and a null
                // result.
                if (loLdcommon.gcBranchid.Substring(0,1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Lists of up to 75 subbranches, or individual logins, are written out
                            // as OR terms; longer lists fall back to matching the login firm and
                            // user id on u1.
                            if ((loLdcommon.gaSubbranchho.Length <= 75) || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcWherebranch = " and (";
                                // Stops at the first blank entry after the current one. Example:
                                // {"A","B",""} gives " and (t.subbranchname = 'A' or
                                // t.subbranchname = 'B') ": B is followed by a blank, so ") "
                                // closes the group and the loop breaks.
                                for (int ln = 0; ln <= loLdcommon.gaSubbranchho.Length - 1; ln++)
                                {
                                    lcWherebranch = lcWherebranch + lcBranchcolumn + " = '" + loLdcommon.gaSubbranchho[ln] + "'";
                                    if ((ln + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[ln + 1].Trim() != string.Empty)
                                        {
                                            lcWherebranch = lcWherebranch + " or ";
                                        }
                                        else
                                        {
                                            lcWherebranch = lcWherebranch + ") ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcWherebranch = lcWherebranch + ") ";
                                    }
                                }

                                // Only one u1 column is used for all codes, chosen by the first
                                // flag set in the order family, subfamily, dealer, current dealer,
                                // cross dealer, team leader, introducer; the final else covers the
                                // relationship manager flag.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    llUplineFilter = true;
                                    // No leading "and" is written here; it is added when
                                    // lcWherebranchd is appended to the query.
                                    lcWherebranchd += " (";
                                    for (int ln = 0; ln <= loLdcommon.gaSubbranchcode.Length - 1; ln++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + "u1.subbrokerfamily = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokersubfamily  = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokerupline = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokercurdealerfilter = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross dealer needs the same code to match both
                                            // upline and current dealer inside one OR term.
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokerupline = '" + loLdcommon.gaSubbranchcode[ln] + "' and  u1.subbrokercurdealerfilter = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokerteamleader = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokerintroducer = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }
                                        else
                                        {
                                            lcWherebranchd = lcWherebranchd + " u1.subbrokerrelationshipmgr = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                        }

                                        // Same termination rule as the subbranch loop: a blank
                                        // next entry closes the group and ends the loop early.
                                        if ((ln + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[ln + 1].Trim() != string.Empty)
                                            {
                                                lcWherebranchd = lcWherebranchd + " or ";
                                            }
                                            else
                                            {
                                                lcWherebranchd = lcWherebranchd + ") ";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcWherebranchd = lcWherebranchd + ") ";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Restricts rows to the subbroker whose name equals the login user
                                // id within the login firm.
                                lcWherebranch = " and u1.subbrokerfirm=";
                                lcWherebranch = lcWherebranch + "'" + loLdcommon.gcFirmnumber + "' and u1.subbrokername='" + loLdcommon.gcUserid + "'";
                            }
                        }
                        else
                        {
                            // H-branch logins without sub-HO rights see only their own branch
                            // code.
                            lcWherebranch = " and (" + lcBranchcolumn + " = '" + loLdcommon.gcBranchcode + "') ";
                        }
                    }
                }

                //Entire Product
                lcWhereproduct = string.Empty;
                // tcProductfilter is placed inside IN (...) as it stands, so it must already be a
                // valid SQL value list.
                if (tnEntireproduct == 0)
                {
                    lcWhereproduct = "and t.product in (" + tcProductfilter + ") ";
                }

                //reports variable
                string lcRepWhere = "";
                // Any transaction type not listed here leaves lcRepWhere empty and applies no
                // transtype filter.
                switch (tcTransactiontype)
                {
                    case "Net Brokerage Report":
                        lcRepWhere = " and t.transtype in (3,4)";
                        break;
                    case "LP Brokerage Report":
                        lcRepWhere = " and t.transtype in (3)";
                        break;
                    case "SP Brokerage Report":
                        lcRepWhere = " and t.transtype in (4)";
                        break;
                    case "Waiver Brokerage Report":
                        lcRepWhere = " and t.transtype in (5)";
                        break;
                    default:
                        break;
                }

                lcSql += "select ";
                lcSql += " R1.subbrokerupline ,";
                lcSql += " u1.subbrokername,";
                lcSql += " R1.subbrokerlongname,";
                // Each decode nets debits as negative and credits as positive, but the drcr='D'
                // condition below keeps only debits. Example: debits of 100 CASH and 50 FO for one
                // upline give cash -100, fno -50, alltransactiontypes -150. The divident column
                // collects every trantype other than CASH, FO and CURR.
                lcSql += "sum(decode(trantype,'CASH',decode(drcr,'D',-t.amount,t.amount), 0)) cash,";
                lcSql += " sum(decode(trantype,'FO',decode(drcr,'D',-t.amount,t.amount),0)) fno,";
                lcSql += " sum(decode(trantype,'CURR',decode(drcr,'D',-t.amount,t.amount),0)) curr,";
                lcSql += " sum(decode(trantype,'CASH',0,'FO',0,'CURR',0,decode(drcr,'D',-t.amount,t.amount))) divident,";
                lcSql += " sum(decode(drcr,'D',-t.amount,t.amount)) alltransactiontypes,";
                lcSql += " h.subbrokername subbroker, ";
                lcSql += " h.subbrokerlongname subbrokername, ";        
                lcSql += " h1.subbrokername hsubbroker,";
                lcSql += " h1.subbrokerlongname hsubbrokername";
                // The (+) markers are Oracle outer joins, so accountcursor rows with no
                // marginsubbroker match are kept with null subbroker columns and grouped together.
                lcSql += " from accountcursor t, marginsubbroker R1, subbroker h, subbroker h1, subbroker u1";
                lcSql += " where t.clientid = R1.tradecode(+)";
                lcSql += " and R1.subbrokerupline = h.subbrokerid(+)";
                lcSql += " and R1.subbrokergroupcode = h1.subbrokerid(+)";
                lcSql += " and R1.subbrokerupline = u1.subbrokerid(+)";
                lcSql += " and t.drcr='D'";
                // tcMainstring and tcSubstring are appended as they are, so each must be empty or
                // begin with its own joining AND.
                lcSql = lcSql + lcWheredate + lcWhereexc + tcMainstring + tcSubstring;
                lcSql = lcSql + lcWherebooktype + lcWheresettle + lcWherefirm + lcWherebranch + lcRepWhere;
                if (tnEntirebranch == 0)
                {
                    // Same OR expansion as the exchange filter, applied to t.subbranchname.
                    lcSql = lcSql + " and (" + lcBranchcolumn + "=" + tcBranchfilter.Replace("','", "' or " + lcBranchcolumn + "='") + ") ";
                }
                lcSql += " " + lcWhereproduct;
                if (llUplineFilter)
                {
                    // " and" supplies the joining keyword that lcWherebranchd lacks.
                    lcSql = lcSql + " and" + lcWherebranchd;
                }
                // Every non-aggregated selected column must appear here; adding a selected column
                // requires adding it to this list.
                lcSql += " group by R1.subbrokerupline,h.subbrokername,h.subbrokerlongname,h1.subbrokername,h1.subbrokerlongname,u1.subbrokername,R1.subbrokerlongname";

                // The adapter is stored on loLdcommon so the finally block can dispose it whether
                // or not Fill succeeds.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage carries a status text with the row count rather than
                // an error.
                loLdcommon.gcErrormessage = "Rows Count = " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcSql = null;
                return loDatatable;
            }
            catch (Exception loError)
            {
                int lnLinenumber = 0;

                // Takes the first "line N" from the stack trace; traces without line information
                // leave the number at 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line ([0-9]+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line ([0-9]+)").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line ([0-9]+)").Groups[1].Value);
                    }
                }

                loLdcommon.gcErrormessage = loError.Message + Environment.NewLine + "Method Name=" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number=" + lnLinenumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // Logs the SQL as far as it had been built, which may be empty or partial if the
                // failure came before the query was assembled.
                loLdcommon.WriteToErrorLog("Accountcursors", loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns, so gcConn is disposed and set
                // to null even when it was never opened by this method.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                    loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
