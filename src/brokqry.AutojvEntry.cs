/*
 * Builds and runs an Oracle query that totals contract amounts per account for one branch and date
 * range, joins those totals to customer and salesperson details, and returns them as a DataTable.
 * All work goes through the shared loLdcommon object. Its open connection and its firm and
 * financial-year values feed the query, its adapter field holds the command, and its error message
 * field reports the outcome or the failure. On every exit the adapter and connection are disposed
 * and cleared, so each call needs a newly opened connection.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;


namespace brokerage
{
    public partial class brokqry : BllDisposable
    {
        /// <summary>
        /// Returns null when the connection is not open, the bitness check fails, no rows match, or
        /// an exception occurs, and gcErrormessage then says which. A non-null table comes with the
        /// row count in gcErrormessage.
        /// </summary>
        public DataTable getAutojvEntry(ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate)
        {
            String lcSQLStatement = string.Empty;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database not Opened !";
                    return null;

                }
                // On a 64-bit operating system a 32-bit process is refused: the connection is
                // closed and null is returned.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
                        loLdcommon.gcErrormessage = "Please enable 32 bit application in IIS settings !";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                lcSQLStatement = "";
                lcSQLStatement += " select cd.customername,cd.registrationno,ep.empname Sbroker ";
                // The gross, daily, BSE and NSE amount columns all carry the same per-account sum
                // of to_amount and so_amount, and the rate columns are fixed at 0. For example,
                // totals of 100 and 50 give 150 in each amount column and -150 in netamount,
                // because the inner totals are negated.
                lcSQLStatement += ",  (nvl(ad.toutamount,0)+nvl(ad.soutamount,0)) grossamount ";
                lcSQLStatement += ",  (nvl(ad.toutamount,0)+nvl(ad.soutamount,0)) dailybrokamount ";
                lcSQLStatement += ",  0 brokratedaily ";
                lcSQLStatement += ",  (nvl(ad.toutamount,0)+nvl(ad.soutamount,0)) bseamount ,0 bseratedaily ";
                lcSQLStatement += ",  (nvl(ad.toutamount,0)+nvl(ad.soutamount,0)) nseamount ,0 nseratedaily ";
                lcSQLStatement += ",  (nvl(ad.ttotalamount,0)+nvl(ad.stotalamount,0)) netamount ";
                lcSQLStatement += " from ";
                lcSQLStatement += " ( ";
                lcSQLStatement += "    select accode,sum(to_amount) toutamount ";
                lcSQLStatement += "    ,sum(to_amount)*-1 ttotalamount ";

                lcSQLStatement += "    ,sum(so_amount) soutamount ";
                lcSQLStatement += "    ,sum(so_amount)*-1 stotalamount ";
                lcSQLStatement += "    from contractMsequotes ";
                lcSQLStatement += "    where orgbrcode = :firmnumber ";
                // Dates are inlined as text in the invariant culture: '/' separators and English
                // month abbreviations, as 'dd/Mon/yyyy' reads them.
                lcSQLStatement += "    and sauda_date between to_date('" + tdStartdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/Mon/yyyy') ";
                lcSQLStatement += "    and  to_date('" + tdEnddate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/Mon/yyyy')  ";

                // 1<2 is true for every row, so this OR group keeps all rows of the branch and
                // date range, and the tests after it do not narrow the result.
                lcSQLStatement += "    and ( 1<2 ";
                lcSQLStatement += "        or (t_oct<0 ) or (t_tran<0 ) or (t_oamt<0 ) or (t_tamt<0 ) or (t_ramt<0 ) or (t_mtm<0 ) ";
                lcSQLStatement += "        or (s_oct_c<0 ) or (s_oct_p<0 ) or (s_tran<0 ) or (s_oamt<0 ) or (s_tamt<0 ) or (s_ramt<0 ) or (s_mtm<0 ) ";
                lcSQLStatement += "        or nvl(e_ramt,0) <> 0 or nvl(e_mtm,0)<> 0 ";
                lcSQLStatement += "        or (t_ammt+t_ramt+t_mtm+t_ctax+t_ocharge+t_setchg)<> nvl(to_amount,0) ";
                lcSQLStatement += "        or (s_ammt+s_ramt+s_mtm+s_ctax+s_ocharge+s_setchg)<> nvl(so_amount,0) ";

                lcSQLStatement += "    ) ";

                lcSQLStatement += "    group by accode ";
                lcSQLStatement += ") ad ";
                lcSQLStatement += " ,account ac ";
                lcSQLStatement += " , CUSTOMER_VIEW cd ";
                // distinct drops repeated employee rows, so an account is not multiplied by
                // duplicates. The joins on emplcode and cd_code, plus the year filter, pick the
                // salesperson name.
                lcSQLStatement += " , (select distinct emplcode , CD_CODE, END_DT , EMPNAME, CM_YR_CD from employees) ep ";

                lcSQLStatement += " where ac.accode=ad.accode ";
                lcSQLStatement += " and ac.cd_code=cd.customercode ";
                lcSQLStatement += " and ac.orgbrcode = :firmnumber AND ep.cm_yr_cd = to_char(:financialyear) ";
                lcSQLStatement += " and ac.orgbrcode = cd.ORGBRCODE ";
                lcSQLStatement += " and ep.emplcode  = ac.scode ";
                lcSQLStatement += " and ep.cd_code  = ac.cd_code   ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLStatement, loLdcommon.gcConn);
                // Name binding lets the single firmnumber parameter fill both :firmnumber
                // placeholders. Positional binding would need one value per occurrence.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("financialyear", loLdcommon.gcFinancialyear);

                DataTable loDataTable = new DataTable();

                loLdcommon.moDataadapter.Fill(loDataTable);
                // An empty result is reported as null rather than as an empty table, with the
                // message set to say no data was found.
                if (loDataTable.Rows.Count == 0)
                {

                    loLdcommon.gcErrormessage = " No Data Found ! ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loDataTable?.Dispose();
                    loDataTable = null;
                    lcSQLStatement = null;
                    return null;

                }
                loLdcommon.gcErrormessage = " Number of Records Found : " + loDataTable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcSQLStatement = null;
                return loDataTable;
            }
            catch (Exception loError)
            {
                string lcLine = string.Empty;
                // The line number comes from the first "line N" in the stack trace, which .NET
                // includes only when symbol files are available. Without one, the message ends
                // with an empty line number.
                if (Regex.IsMatch(loError.StackTrace, "line \\d+"))
                {
                    if (Regex.Match(loError.StackTrace, "line \\d+").Index > 0)
                        lcLine = Regex.Match(loError.StackTrace, "line (\\d+)").Groups[1].Value;
                }
                loLdcommon.gcErrormessage = "Failed in retraving data due to  :  " + loError.Message + Environment.NewLine + "Error In Procedure :" + MethodBase.GetCurrentMethod().Name + " at line no. : " + lcLine;
                // The SQL text built so far is logged with the error, so a failure during Fill
                // records the whole statement.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSQLStatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                return null;
            }
            finally
            {

                // This block runs after every return above, so the connection and adapter are
                // always disposed and set to null. A later call must first assign and open a new
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
