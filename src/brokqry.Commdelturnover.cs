/*
 * Builds one Oracle query and runs it to return delivery, receive and transfer rows for a single
 * firm whose maturity date falls in a date range, as a DataTable. The loLdcommon object supplies
 * the open connection, the firm, user and branch identity, the branch lists and the filter flags,
 * and it receives any error text. A branch-visibility condition is built first and spliced into
 * the delivery and receive parts of the union. The transfer part uses a separate condition built
 * from the active filter flag. The finally block disposes the connection and the adapter and
 * clears both on loLdcommon, so each call uses up the caller's connection.
 */
using System;
using System.Data;


namespace brokerage
{
    public partial class brokqry : BLL.BllDisposable
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a SQL string literal: O'Neil
        /// becomes O''Neil. A null input returns null, which concatenation then treats as an empty
        /// string.
        /// </summary>
        private static string lfQuote(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("\'", "\'\'");
        }

        public DataTable getCommdelturnover(DateTime tdStartdate, DateTime tdEnddate,
                Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection)
        {
            string lcSqlstr = string.Empty;            
            DataTable loDatatable;

            try
            {
                // Returning here still runs the finally block, so even this early exit disposes
                // the connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is closed.";
                    return null;
                }                

                // A 32-bit process on a 64-bit OS gets the same message as a closed connection,
                // and the connection is closed before returning null.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Connection is closed.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                string lcHierarchybranch = "";

                string lcBranchcodecond = string.Empty;

                // Only branch ids that start with "H", other than "H0", get a branch restriction.
                // For every other id, lcHierarchybranch stays empty and no branch condition is
                // added.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H0")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI = 1;
                            // Lists of up to 75 entries, or any individual login, are written as a
                            // literal IN list. Longer lists are replaced by an EXISTS lookup
                            // against the user's preferred branches in otemployee.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcHierarchybranch = " and a.branchcode in (";
                                lnI = 0;
                                // A blank entry ends the list, and later entries are ignored.
                                // Example: {"B1","B2"," ","B9"} gives " and a.branchcode in ('B1',
                                // 'B2')". 'B1' is followed by ", " because "B2" is not blank, and
                                // 'B2' is followed by ")" and the loop breaks because the next
                                // entry is blank. If there is no blank entry, the last element
                                // closes the parenthesis.
                                for (; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcHierarchybranch = lcHierarchybranch + "\'" + lfQuote(loLdcommon.gaSubbranchho[lnI]) + "\'";
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcHierarchybranch += ", ";
                                        }
                                        else
                                        {
                                            lcHierarchybranch += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcHierarchybranch += ")";
                                    }
                                }

                                // The filter condition is built only on this path: a sub-HO branch
                                // id with a short list or an individual login. Otherwise it stays
                                // empty. It is applied only in the transfer part of the query.
                                if (loLdcommon.gnFamilyfilter == 1 ||
                                        loLdcommon.gnSubFamilyfilter == 1 ||
                                        loLdcommon.gnDealerfilter == 1 ||
                                        loLdcommon.gnTeamleaderfilter == 1 ||
                                        loLdcommon.gnIntroducerfilter == 1 ||
                                        loLdcommon.gnRelationshipfilter == 1 ||
                                        loLdcommon.gnCurDealerfilter == 1 ||
                                        loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcBranchcodecond += " and (";
                                    lnI = 0;
                                    // Each code in gaSubbranchcode becomes one bracketed
                                    // comparison, and the comparisons are joined with " or ". As
                                    // with the branch list, a blank next entry closes the group
                                    // and stops the loop. When several flags are 1, the first one
                                    // in this if-chain decides which column is compared.
                                    for (; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.subfam = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.marketingteam = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.branchcode = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.currentdealer = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // The cross-dealer filter matches either the branch
                                            // code with "1" appended or the transfer dealer's
                                            // new_cross_dealer. Example: code D7 gives "(
                                            // a.branchcode = 'D71' or d.new_cross_dealer = 'D7'
                                            // )".
                                            lcBranchcodecond = lcBranchcodecond + "( a.branchcode = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "1\' or d.new_cross_dealer = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.agenttl = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchcodecond = lcBranchcodecond + "( a.introducer = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }
                                        else
                                        {
                                            // The outer test requires at least one flag, so this
                                            // branch is reached only when the relationship flag
                                            // alone is set. It compares a.introducer.
                                            lcBranchcodecond = lcBranchcodecond + "( a.introducer = \'" + lfQuote(loLdcommon.gaSubbranchcode[lnI]) + "\' )";
                                        }

                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcBranchcodecond += " or ";
                                            }
                                            else
                                            {
                                                lcBranchcodecond += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranchcodecond += ")";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This is a correlated subquery on a.branchcode. The later Replace
                                // calls rewrite that reference as well, so the EXISTS follows the
                                // same nvl column as the IN-list form.
                                lcHierarchybranch = " and exists ( select userprefbr from otemployee";
                                lcHierarchybranch = lcHierarchybranch + " where otemployee.firmnumber = \'" + lfQuote(loLdcommon.gcFirmnumber) + "\' and otemployee.userid = \'" + lfQuote(loLdcommon.gcUserid) + "\'";
                                lcHierarchybranch += " and otemployee.userprefbr = a.branchcode )";
                            }
                        }
                        else
                        {
                            // A non-sub-HO user sees only their own branch code.
                            lcHierarchybranch = " and a.branchcode =  \'" + lfQuote(loLdcommon.gcBranchcode) + "\'";
                        }
                    }
                }


                // The three SELECTs list the same columns in the same order, which UNION needs.
                // The oddeal literal tags each row's source table. UNION also removes rows that
                // are identical across or within the parts.
                lcSqlstr = "select";
                lcSqlstr += " a.firmnumber, a.datemove, a.custno, a.custname,";
                lcSqlstr += " a.stockcode, a.buysell, 'Delivery' as oddeal,";
                lcSqlstr += " a.matdate as execdate, a.qty, a.acccomm,";
                lcSqlstr += " a.commamt as cntvalue, a.grosscommval, a.vat, a.stampduty,";
                // INSTR with a start position of -1 searches backwards, so env holds the position
                // of the last '|' in a.env, or 0 if there is none. The final ORDER BY sorts on
                // this number, not on the text.
                lcSqlstr += " a.dnotermdue, a.trstermcommi, round(instr(a.env, '|',-1)) as env,";
                lcSqlstr += " a.offdesk, a.cdpid, a.filler, a.rmdealreference, a.rmloanreference,";
                lcSqlstr += " a.rminftfee, a.custrefkey,";
                lcSqlstr += " a.branchcode";
                lcSqlstr += " from";
                lcSqlstr += " osecofilesdel a";

                // With access control on, the inner join keeps only rows whose branch code is
                // listed as a dealer for this user in this firm.
                if (loLdcommon.gnAccessControl == 1)
                {
                    lcSqlstr += " inner join dlmfdealersinfo_vw c";
                    lcSqlstr += " on c.dealercode = a.branchcode";
                    lcSqlstr += " and c.firmnumber = a.firmnumber";
                    lcSqlstr = lcSqlstr + " and c.userid = \'" + lfQuote(loLdcommon.gcUserid) + "\'";
                }

                lcSqlstr = lcSqlstr + " where a.firmnumber = \'" + lfQuote(loLdcommon.gcFirmnumber) + "\'";
                // In delivery rows, the branch test applies to offdesk when it is not null and to
                // branchcode otherwise. For example, " and a.branchcode in ('B1')" becomes " and
                // nvl(a.offdesk, a.branchcode) in ('B1')".
                lcSqlstr = lcSqlstr + " " + lcHierarchybranch.Replace("a.branchcode", "nvl(a.offdesk, a.branchcode)");
                lcSqlstr += " and a.matdate is not null";

                // The date is formatted with the same day/month/year order as the to_date mask.
                // Both bounds are inclusive, and the same range is repeated in each part of the
                // union.
                lcSqlstr = lcSqlstr + " and a.matdate >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr = lcSqlstr + " and a.matdate <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr += " and a.qty <> 0";
                lcSqlstr += " and a.custno is not null";
                lcSqlstr += " and a.stockcode is not null";
                lcSqlstr += " and a.buysell is not null";
                lcSqlstr += " union";


                lcSqlstr += " select";
                lcSqlstr += " a.firmnumber, a.datemove, a.custno, a.custname,";
                lcSqlstr += " a.stockcode, a.buysell,'Receive' as oddeal ,";
                lcSqlstr += " a.matdate as execdate, a.qty, a.acccomm,";
                lcSqlstr += " a.commamt as cntvalue, a.grosscommval, a.vat, a.stampduty,";
                lcSqlstr += " a.dnotermdue, a.trstermcommi, round(instr(a.env, '|',-1)) as env,";
                lcSqlstr += " a.offdesk, a.cdpid, a.filler, a.rmdealreference, a.rmloanreference,";
                lcSqlstr += " a.rminftfee, a.custrefkey,";
                lcSqlstr += " a.branchcode";
                lcSqlstr += " from";
                lcSqlstr += " osecofilesdelrcv a";


                if (loLdcommon.gnAccessControl == 1)
                {
                    lcSqlstr += " inner join dlmfdealersinfo_vw c";
                    lcSqlstr += " on c.dealercode = a.branchcode";
                    lcSqlstr += " and c.firmnumber = a.firmnumber";
                    lcSqlstr = lcSqlstr + " and c.userid = \'" + lfQuote(loLdcommon.gcUserid) + "\'";
                }

                lcSqlstr = lcSqlstr + " where a.firmnumber = \'" + lfQuote(loLdcommon.gcFirmnumber) + "\'";
                // Receive rows test filler in place of offdesk. Unlike delivery, this part
                // requires a non-null datemove and does not check custno, stockcode or buysell for
                // null.
                lcSqlstr = lcSqlstr + " " + lcHierarchybranch.Replace("a.branchcode", "nvl(a.filler, a.branchcode)");
                lcSqlstr += " and a.datemove is not null";

                lcSqlstr = lcSqlstr + " and a.matdate >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr = lcSqlstr + " and a.matdate <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr += " and a.qty <> 0";
                lcSqlstr += " union";


                lcSqlstr += " select";
                lcSqlstr += " a.firmnumber, a.datemove, a.custno, a.custname,";
                lcSqlstr += " a.stockcode, a.buysell ,'Transfer' as oddeal,";
                lcSqlstr += " a.matdate as execdate,";
                lcSqlstr += " a.qty, a.acccomm,";
                lcSqlstr += " a.commamt as cntvalue, a.grosscommval, a.vat, a.stampduty,";
                lcSqlstr += " a.dnotermdue, a.trstermcommi, round(instr(a.env, '|',-1)) as env,";
                lcSqlstr += " a.offdesk, a.cdpid, a.filler, a.rmdealreference, a.rmloanreference,";
                lcSqlstr += " a.rminftfee, a.custrefkey,";
                lcSqlstr += " a.branchcode";
                // The transfer part applies neither the branch hierarchy nor the access-control
                // join. Its row scope comes only from lcBranchcodecond and the dealer view d.
                lcSqlstr += " from osecofilestrn a";
                // The join to d supplies new_cross_dealer for the cross-dealer filter. The later
                // test "d.dealercode is not null" drops rows with no matching dealer, so the left
                // join keeps only matched rows.
                lcSqlstr += " left join dlmfdealersinfo_vw d";
                lcSqlstr += " on d.dealercode = a.branchcode";
                lcSqlstr += " and d.firmnumber = a.firmnumber";
                lcSqlstr += " where exists ( select 1";
                lcSqlstr += " from osecofilestrn t";
                lcSqlstr += " where t.firmnumber = a.firmnumber";
                lcSqlstr += " and t.custno = a.custno";
                lcSqlstr += " and t.stockcode = a.stockcode";
                lcSqlstr += " and t.qty <> 0 )";
                lcSqlstr += " and a.custno is not null";
                lcSqlstr += " and a.stockcode is not null";
                lcSqlstr += " and a.buysell is not null";
                lcSqlstr += " and a.matdate is not null";
                lcSqlstr = lcSqlstr + " and a.matdate >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr = lcSqlstr + " and a.matdate <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\',\'dd/mm/yyyy\')";
                lcSqlstr += " and a.qty <> 0";
                lcSqlstr += " and a.commamt <> 0";
                lcSqlstr = lcSqlstr + " and a.firmnumber = \'" + lfQuote(loLdcommon.gcFirmnumber) + "\'";
                // When no filter flag was set, this is empty and adds only a space.
                lcSqlstr = lcSqlstr + " " + lcBranchcodecond;
                lcSqlstr += " and d.dealercode is not null";
                lcSqlstr = lcSqlstr + " and d.firmnumber = \'" + lfQuote(loLdcommon.gcFirmnumber) + "\'";
                lcSqlstr += " and a.env is not null";
                lcSqlstr += " and a.datemove is not null";
                lcSqlstr += " and a.grosscommval is not null";
                lcSqlstr += " and a.cdpid is not null";
                lcSqlstr += " and a.trstermcommi is not null";
                // The ORDER BY covers the whole union and refers to the output column names, so
                // env here is the numeric position computed above.
                lcSqlstr += " order by firmnumber asc, env asc";


                loDatatable = new DataTable();
                // The adapter is stored on loLdcommon so that the finally block can dispose it on
                // both the success path and the error path.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                // Once the query succeeds its text is no longer needed. In the catch block,
                // lcSqlstr still holds whatever text had been built when the exception occurred.
                lcSqlstr = null;

                return loDatatable;
            }
            catch (Exception ex)
            {
                int lnlines = 0;
                // The stack trace includes ":line N" only when debug symbols are available. In
                // that case, the first line number found is appended to the method name. Otherwise
                // lnlines stays 0, so the message ends in ".0".
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \b\d+"))
                {
                    //StackTrace is available (i.e. PDB is present)
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \b\d+").Index > 0)
                    { lnlines = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value); }
                }
                // The caller reads this text from gcErrormessage, because the method itself only
                // returns null.
                loLdcommon.gcErrormessage = "### Error:" + ex.Message + System.Environment.NewLine +
                                                           "### Error in method:" +
                                                           System.Reflection.MethodBase.GetCurrentMethod().Name + "." + lnlines.ToString();
                // The SQL text built up to the point of failure is logged with the stack trace and
                // the firm number, so the failing query can be rerun as it was.
                loLdcommon.WriteToErrorLog("", ex.StackTrace, loLdcommon.gcErrormessage,
                        loLdcommon.gcFirmnumber,"", lcSqlstr);
                
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }

                return null;
            }
            finally
            {
                // This block runs after every return above, including the early null returns.
                // Afterwards gcConn is null, so the caller must assign a new connection before
                // making another query through loLdcommon.
                if (loLdcommon.moDataadapter != null)
                { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
