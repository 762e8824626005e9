/*
 * Builds and runs an Oracle query that returns trade rows for a date range as a DataTable, joining
 * rows from tro_genrep with rows from OPL_GENREP through a UNION. getSubbrokerage first checks the
 * shared connection and the process bitness. It then turns the caller's arguments and the session
 * state held in loLdcommon (branch, firm, user, filter flags and code arrays) into SQL filter
 * fragments, some as literal text and some as named bind placeholders collected in loBinds.
 * tnAngleselection picks the query shape, the fragments are spliced into it, and an
 * OracleDataAdapter fills the table. On every path the finally block disposes both the adapter and
 * loLdcommon.gcConn, so each call needs a freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace brokerage
{
    public partial class brokqry:BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null with loLdcommon.gcErrormessage set when the connection
        /// is not open, when a 32-bit process runs on a 64-bit OS, or when any step throws. Only
        /// tnAngleselection values 1, 1001, 2 and 1002 add text to lcQuery; any other value leaves
        /// it empty. tcMainstring is spliced into the SQL as raw text, not bound.
        /// </summary>
        public DataTable getSubbrokerage (int tnEntireexchange, string tcExchangecode,int tnEntirebooktype, string tcBooktypecode,
                                    int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate,
                                    int tnIgnorefirmnumber, int tnAngleselection,  int tnDatasessionid,string tcBackend, string tcMainstring, 
                                    string tcSubstring, string tcTransactiontype,int tnEntireZone,string tcZonefilter,int tnEntireregion,string tcRegionfilter,
                                    int tnEntirebranch,string tcBranchfilter,string tcFirmFilter,Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass whatever query text was built
            // so far to the error log.
            string lcQuery = string.Empty;
            try
            {
                // This early return still runs the finally block, which disposes gcConn and sets
                // it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open) {loLdcommon.gcErrormessage = "Database connection not avialble."; return null;}

                // A 32-bit process on a 64-bit OS is rejected before any SQL is built, and the
                // connection is closed first.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "32/64 Bit issue. Pls start the application again.";

                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }


                string lcBranchfilter = string.Empty;
                string lcExchangefilter = string.Empty;
                string lcBooktypefilter = string.Empty;
                string lcSettlementfilter = string.Empty;
                string lcTransactiontype = string.Empty;
                
                DataTable loDatatable = new DataTable();
                // Stays empty unless the branch logic below sets it. When empty, the select list
                // gets a bare ", orosubbranch" with no view prefix.
                string lcSubbranchcolumn = string.Empty;
                // The caller's code lists ('A^B') are bound value by value as :name0, :name1, ...
                Dictionary<string, object> loBinds = new Dictionary<string, object>();
                // Trims the list, strips one leading and one trailing single quote, splits on '^',
                // stores each value in loBinds under name+index, and returns the placeholders
                // joined by commas. Example: ("exchange", "'NSE^BSE'") stores exchange0=NSE and
                // exchange1=BSE and returns ":exchange0,:exchange1". A null list throws on Trim,
                // which is caught below and gives a null result.
                Func<string, string, string> lfBindlist = (tcName, tcList) => string.Join(",", Regex.Replace(tcList.Trim(), "^'|'$", "").Split('^')
                    .Select((lcValue, lnIndex) => { loBinds[tcName + lnIndex.ToString()] = lcValue; return ":" + tcName + lnIndex.ToString(); }));


                lcBranchfilter = "";
                // Starts as "1=1" because the query always splices this after a bare "and". Users
                // whose branch does not take the restricted path below keep an always-true
                // condition here.
                string lcViewbranchfilter = "1=1";
                string lcPartyfilter = string.Empty;

                // Only branch ids starting with "U", other than "UL01", get branch restrictions
                // from session state. Every other branch id leaves lcBranchfilter empty and the
                // view filter as "1=1".
                if ( loLdcommon.gcBranchid.Substring(0,1) == "U" )
                {
                    if (loLdcommon.gcBranchid != "UL01")
                    {
                        lcSubbranchcolumn = "vw_crgenrep_uqry.orosubbranch";
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCount = 1;
                            // Up to 75 sub-branch codes, or any count for an individual login, are
                            // written out as an OR list. Larger sets fall to the else branch,
                            // which limits rows to the logged-in firm and user.
                            if ((loLdcommon.gaSubbranchho.Length <= 75) || (loLdcommon.gnIndividuallogin == 1))
                            {
                                lcBranchfilter = " and ( ";
                                lcViewbranchfilter = "( ";
                                // Builds matching OR lists for the table and the view and closes
                                // the bracket at the last entry or before the first blank entry.
                                // Example: ["B1","B2",""] gives " and ( tro_genrep.orobranch =
                                // 'B1'  OR  tro_genrep.orobranch = 'B2'  )". At index 0 the next
                                // entry is non-blank, so OR is added. At index 1 the next entry is
                                // blank, so the list closes and the loop stops.
                                for (lnCount = 0; lnCount <= loLdcommon.gaSubbranchho.Length - 1; lnCount++)
                                {
                                    lcBranchfilter = lcBranchfilter + " tro_genrep.orobranch = '" + loLdcommon.gaSubbranchho[lnCount] + "' ";
                                    lcViewbranchfilter = lcViewbranchfilter + " orosubbranch = '" + loLdcommon.gaSubbranchho[lnCount] + "' ";

                                    if ((lnCount + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCount + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += " OR ";
                                            lcViewbranchfilter += " OR ";
                                        }
                                        else
                                        {
                                            lcBranchfilter += " )";
                                            lcViewbranchfilter += " )";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchfilter += " )";
                                        lcViewbranchfilter += " )";
                                    }
                                }



                                // When any party-level flag is set, a second OR list over
                                // gaSubbranchcode is built. It is appended only to the OPL_GENREP
                                // half of the union.
                                if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) ||
                                    (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) ||
                                    (loLdcommon.gnRelationshipfilter == 1) || (loLdcommon.gnCurDealerfilter == 1) || (loLdcommon.gnCrossdealerfilter == 1))
                                {
                                    lnCount = 0;
                                    lcPartyfilter += " and ( ";
                                    // The column is taken from the first set flag in this order:
                                    // family, subfamily, dealer, currdealer, crossdealer,
                                    // teamleader, introducer. gnRelationshipfilter has no branch
                                    // of its own, so it falls to the final else and compares
                                    // tro_genrep.users. The same ') '/break rule on blank entries
                                    // as the branch loop applies.
                                    for (lnCount = 0; lnCount <= loLdcommon.gaSubbranchcode.Length - 1; lnCount++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.family = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.subfamily = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.dealer = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.currdealer = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // A cross-dealer code matches either the dealer or the
                                            // crossdealer column, so each entry adds two
                                            // comparisons joined by "or" inside the outer bracket.
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.dealer = '" + loLdcommon.gaSubbranchcode[lnCount] + "' or tro_genrep.crossdealer = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.teamleader = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.users = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }
                                        else
                                        {
                                            lcPartyfilter = lcPartyfilter + " tro_genrep.users = '" + loLdcommon.gaSubbranchcode[lnCount] + "' ";
                                        }

                                        if ((lnCount + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCount + 1].Trim() != string.Empty)
                                            {
                                                lcPartyfilter += " OR ";
                                            }
                                            else
                                            {
                                                lcPartyfilter += " )";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcPartyfilter += " )";
                                        }
                                    }
                                }



                            }
                            else
                            {
                                // Restricts rows to those whose branch equals their firm number,
                                // for the logged-in firm and user only. The view filter gets the
                                // same condition.
                                lcBranchfilter = " and ( tro_genrep.orobranch = tro_genrep.firmnumber ) ";

                                lcBranchfilter = lcBranchfilter + " AND (( tro_genrep.firmnumber = '" + loLdcommon.gcFirmnumber + "' and tro_genrep.users = '" + loLdcommon.gcUserid + "' ";
                                lcBranchfilter += " ) )";


                                lcViewbranchfilter = "( orobranch = tro_genrep.firmnumber ) ";

                                lcViewbranchfilter = lcViewbranchfilter + " AND (( tro_genrep.firmnumber = '" + loLdcommon.gcFirmnumber + "' and tro_genrep.users = '" + loLdcommon.gcUserid + "' ";
                                lcViewbranchfilter += " ) )";

                            }

                        }
                        else
                        {
                            // Without sub-branch rights, both filters compare against the
                            // session's single branch code.
                            lcBranchfilter = " and tro_genrep.orobranch = '" + loLdcommon.gcBranchcode + "' ";

                            lcViewbranchfilter = " vw_crgenrep_uqry.orobranch = '" + loLdcommon.gcBranchcode + "' ";
                        }
                    }
                }


             
                // Exchange codes go through lfBindlist, so each becomes a named bind variable
                // instead of literal text.
                if (!(string.IsNullOrWhiteSpace( tcExchangecode)))
                {
                    lcExchangefilter = " and tro_genrep.exchangecode in ( " + lfBindlist("exchange", tcExchangecode) + "  )";
                    
                }

                if (!(string.IsNullOrWhiteSpace(tcBooktypecode))) 
                {
                    // The book-type list applies only when neither "entire exchange" nor "entire
                    // book type" is set. Otherwise the filter stays empty even when codes are
                    // passed.
                    lcBooktypefilter = (tnEntireexchange == 0 && tnEntirebooktype == 0) ? " and tro_genrep.booktypecode in ( " + lfBindlist("booktype", tcBooktypecode) + "  )" : "";
                    
                }

                lcSettlementfilter = "";
                // Settlement numbers are compared as quoted strings. Example: start 5, end 9 gives
                // "between  '5' and '9'", and start 7, end 7 gives "= '7'". With tnEntireexchange
                // set, or an angle of 6 or -6, no settlement filter is added.
                if ((tnEntireexchange == 0) && (Math.Abs(tnAngleselection) != 6))
                {
                    if (tnStartsettlement == tnEndSettlement)
                    {
                        lcSettlementfilter = " and ( tro_genrep.SETTLMNT = '" + tnStartsettlement.ToString() + "' )";
                    }
                    else
                    {
                        lcSettlementfilter = " and ( tro_genrep.SETTLMNT between  '" + tnStartsettlement.ToString() + "' and '" + tnEndSettlement.ToString() + "' )";
                    }
                }

                // When tnIgnorefirmnumber is 0, the session firm is used as a literal. Otherwise
                // tcFirmFilter is split into bound placeholders named firm0, firm1, and so on.
                string lcFirmnumberfilter = (tnIgnorefirmnumber == 0) ? " and ( tro_genrep.firmnumber = '" + loLdcommon.gcFirmnumber + "' )" : " and ( tro_genrep.firmnumber in ( " + lfBindlist("firm", tcFirmFilter) + " )  )";

                lcTransactiontype = "";
                // "A" and any unmatched code add no item-code filter. "B" excludes both prefixes,
                // while "C" and "D" each keep only one of them.
                switch (tcTransactiontype)
                {
                    case "A":
                        lcTransactiontype = "";
                        break;
                    case "B":
                        {
                            lcTransactiontype = " AND tro_genrep.itemcode NOT LIKE 'TRO4%' AND tro_genrep.itemcode NOT LIKE 'TRO5%' ";
                            break;
                        }
                    case "C":
                        {
                            lcTransactiontype = " AND tro_genrep.itemcode LIKE 'TRO4%' ";
                            break;
                        }
                    case "D":
                        {
                            lcTransactiontype = " AND tro_genrep.itemcode LIKE 'TRO5%' ";
                            break;
                        }
                }


                string lcZonefilter = string.Empty;
                string lcRegionfilter = string.Empty;

                // Zone codes are bound only when the caller has not chosen the entire zone set.
                // The clause uses the unqualified trozone column.
                if (tnEntireZone == 0)
                {
                    lcZonefilter = " and (trozone in (" + lfBindlist("zone", tcZonefilter) + ") )";
                }

                // The region clause is added whenever tnEntireregion is 0. Both inner branches
                // build the same text, so the zone setting does not change it.
                if (tnEntireregion == 0)
                {
                    if (tnEntireZone == 0)
                    {
                        lcRegionfilter = " and (troregion in (" + lfBindlist("region", tcRegionfilter) + ") )";
                    }
                    else
                    {
                        lcRegionfilter = " and (troregion in (" + lfBindlist("region", tcRegionfilter) + ") )";
                    }
                }


                // An explicit branch list overrides the sub-branch column and is added to both the
                // table filter and the view filter.
                if (tnEntirebranch == 0)
                {
                    lcSubbranchcolumn  = "vw_crgenrep_uqry.orosubbranch";
                    lcBranchfilter = lcBranchfilter + " and (tro_genrep.orobranch in (" + lfBindlist("branch", tcBranchfilter) + ") )";
                    // This calls lfBindlist on the same list again with the same "branch" prefix.
                    // It re-stores identical keys in loBinds, so both clauses share the
                    // placeholders :branch0, :branch1 and so on, and each is added to the command
                    // only once.
                    lcViewbranchfilter = lcViewbranchfilter + "  and ( vw_crgenrep_uqry.orobranch in (" + lfBindlist("branch", tcBranchfilter) + ") )";
                }

                // Cases 1/1001 and 2/1002 build the same two-part UNION. They differ only in how
                // tcMainstring is added to the second part. The 100x variants add a non-negative
                // quantity condition.
                switch (tnAngleselection)
                {
                    case 1:
                    case 1001:
                        // The first select reads tro_genrep joined to vw_crgenrep_uqry on firm
                        // number and user code. Only the view-branch filter, the date range and
                        // the trotranno/trosplitno condition limit it.
                        lcQuery += " select  vw_crgenrep_uqry.oroname orsoname,vw_crgenrep_uqry.orCODE orscode ";
                        lcQuery += "           ," + lcSubbranchcolumn + " orosubbranch,vw_crgenrep_uqry.orobranch ";
                        lcQuery += "           ,vw_crgenrep_uqry.orosubbranch orosubbranchname,vw_crgenrep_uqry.orobranch ";
                        lcQuery += "           ,vw_crgenrep_uqry.zonan zname,vw_crgenrep_uqry.zone zcode,vw_crgenrep_uqry.region regioncode,vw_crgenrep_uqry.regionan regionname,SETTLMNT ";
                        // The session firm number is written as a literal column value, so every
                        // row from this half carries the logged-in firm.
                        lcQuery += "           ,'" + loLdcommon.gcFirmnumber + "' firmnumber ";
                        lcQuery += "           ,tro_genrep.family ,tro_genrep.subfamily ";
                        lcQuery += "           ,tro_genrep.user2  ,tro_genrep.teamleader,tro_genrep.USERS ,tro_genrep.root,tro_genrep.currdealer,tro_genrep.crossdealer,tro_genrep.dealer ";
                        lcQuery += "           ,vw_crgenrep_uqry.cur_name name ";
                        lcQuery += "           ,vw_crgenrep_uqry.cur_name ";
                        lcQuery += "           ,vw_crgenrep_uqry.dealernam ";
                        lcQuery += "           ,tro_genrep.instrumnt ";
                        // Oracle's || treats a null operand as empty text. Missing parts therefore
                        // leave extra spaces, and rtrim removes only those at the end.
                        lcQuery += "           ,rtrim(''||tro_genrep.instrumnt||' '||tro_genrep.MASS||' '||tro_genrep.seriesno||' '||tro_genrep.ctrctcode||' '||tro_genrep.strikprice||' '||tro_genrep.optiontyp) syscode  ";
                        lcQuery += "           ,ctrctcode,optiontyp, strikprice,mass,seriesno,BS , tdate tradedate, stampduty , stampfee rates , currency , remit_flag,ratetru,AMOUNT ";
                        // Quantity for instruments TBL and TBM is divided by 100. All others pass
                        // through unchanged.
                        lcQuery += "           ,case when instrumnt in ('TBL','TBM') then QUANTITY / 100 else QUANTITY end quantity,SOURCE21,remisnno,remisner,remitsno,remitser,TROORDERNO,trosplitno,trotranno";
                        lcQuery += "           ,st_date,sarasple1,SARNAME1,SAMOBILE1,SAREFNO1,SAEMAIL1,sarasple2,SARNAME2,SAMOBILE2 ,SAREFNO2,SAEMAIL2,decjobnum ";
                        lcQuery += "           from tro_genrep,vw_crgenrep_uqry  ";
                        lcQuery += "           where tro_genrep.firmnumber = vw_crgenrep_uqry.firmnumber  ";
                        lcQuery += "           and tro_genrep.users = vw_crgenrep_uqry.cur_code  ";
                        lcQuery += "           and " + lcViewbranchfilter;
                        // Dates are written as day, invariant English month abbreviation and
                        // two-digit year, which matches the 'dd-MON-yy' mask given to to_date.
                        lcQuery += "           and tro_genrep.tdate between to_date( '" + tdStartdate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) ";
                        lcQuery += "           and to_date( '" + tdEnddate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) ";
                        // Keeps rows that have a transaction number and are either unsplit or have
                        // split number 0.
                        lcQuery += "           and trotranno is not null and ( trosplitno is null or trosplitno = 0) ";
                        // In the 1001 variant, rows count only when ACTUAL, or quantity times 100
                        // for the other formats, is zero or more.
                        if(tnAngleselection == 1001){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (quantity *100) end >= 0";
                        }
                        // UNION requires the same number of columns and compatible types in both
                        // selects. It also drops rows that are identical across the two halves.
                        lcQuery += " union " ;
                        lcQuery +=    "     select" ;
                        lcQuery +=                 " pnam orsoname,vw_crgenrep_uqry.name orscode,vw_crgenrep_uqry.orosubbranch orosubbranch,vw_crgenrep_uqry.orobranch "  ;
                        lcQuery +=                 " ,vw_crgenrep_uqry.orosubbranch orosubbranchname,vw_crgenrep_uqry.orobranch " ;
                        // Columns that OPL_GENREP rows lack are filled with '' literals so the
                        // column list lines up with the first select.
                        lcQuery +=                 ",sznam zname ,sz zcode,pz regioncode,prznam regionname,'' SETTLMNT ";
                        lcQuery +=                 ",firmnumber ";
                        // For products TBF, TFX and TFF, the family column takes the code from
                        // BLMREP_ISINBASE instead of the row's own family.
                        lcQuery +=                 ",case when tro_genrep.product in ( 'TBF' , 'TFX' , 'TFF' ) then igcode else tro_genrep.family end family ";
                        lcQuery +=                 ",case when product = 'BLMF' then 'DOLM' else subfamily end  subfamily ";
                        lcQuery +=                 "            ,'' user2  ,'' teamleader,'' USERS,'' root,'' currdealer,'' crossdealer,'' dealer "  ;
                        lcQuery +=                 "            ,'' name  ,vw_crgenrep_uqry.name,' ' dealernam "  ;
                        lcQuery +=                 "            ,product instrumnt   " ;
                         
                        lcQuery +=                 "                                 ,trim(trim(product)||' '||trim(mass)||' '||trim(seriesno)||' '||trim(ctrctcode)||' '||trim(strikprice) ||' '||optiontyp) syscode " ;
                        lcQuery +=                 "            ,ctrctcode,optiontyp, strikprice,mass, seriesno,BS,TRANDATE tradedate, stampduty , stampfee rates,currency, remit_flag,TNXFCTR ratetru,AMOUNT" ;
                        lcQuery +=                 "            ,case when tro_genrep.product in ('TBL','TBM') then QTY /100 else qty end quantity,source21"  ;
                        
                        lcQuery +=                 "              ,'' remisnno,'' remisner,'' remitsno,'' remitser,TROORDERNO,0 trosplitno,0 trotranno" ;
                        lcQuery +=                 "                ,st_date,'' sarasple1,'' SARNAME1,'' SAMOBILE1,'' SAREFNO1,'' SAEMAIL1,'' sarasple2 ,'' SARNAME2,'' SAMOBILE2 ,'' SAREFNO2,'' SAEMAIL2,decjobnum" ;
                        // OPL_GENREP and the rate view are aliased as tro_genrep and
                        // vw_crgenrep_uqry. This lets the filter fragments written against those
                        // names above apply to this half unchanged.
                        lcQuery +=                     "  from OPL_GENREP tro_genrep,Vw_CRGENREPRATE_uqry vw_crgenrep_uqry,BLMREP_ISINBASE blm left join VW_COMPURE_MASTER blmmass on blm.igcode = blmmass.final_grp"
                                                          + " where tro_genrep.ccode = vw_crgenrep_uqry.name " ;                                                         
                        lcQuery += "   and blm.name = tro_genrep.family and tro_genrep.product = blm.igproduct and blm.status='A' ";
                        lcQuery +=                      "  and tro_genrep.clireftyp = vw_crgenrep_uqry.cliretype " ; 
                        lcQuery +=                      "          and ( tro_genrep.trandate between to_date( '" + tdStartdate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) " ;
                        lcQuery +=                      "          and to_date( '" + tdEnddate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) " ;
                        // The zone, region, branch, transaction, party, exchange, book type,
                        // settlement and firm filters are appended only to this second select.
                        // Here tcMainstring is added as raw text, so it must begin with its own
                        // "and".
                        lcQuery +=                      " )" + lcZonefilter + lcRegionfilter + lcBranchfilter + tcMainstring ;
                        lcQuery +=                      lcTransactiontype + lcPartyfilter + lcExchangefilter + lcBooktypefilter + lcSettlementfilter ;
                        lcQuery +=                      lcFirmnumberfilter  ;

                        // Keeps only the listed swap schemes, and only rows that have a buyer code
                        // or client reference type 25.
                        lcQuery +=                  " and swapscheme in ('O','SM','I') ";
                        lcQuery +=                  " and ( tro_genrep.buyer_code is not null or tro_genrep.cliretype = '25') ";
                        if(tnAngleselection == 1001){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (qty *100) end >= 0";
                        }
                        lcQuery +=                  " and tro_genrep.trandate is not null ";
                        lcQuery +=                  " and tro_genrep.qty is not null ";
                        if(tnAngleselection == 1001){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (qty *100) end >= 0";
                        }
                        break;
                    // Builds the same query as case 1. The difference is that tcMainstring is
                    // added after the firm filter and wrapped in "and ( ... )".
                    case 2:
                    case 1002:
                        lcQuery += " select  vw_crgenrep_uqry.oroname orsoname,vw_crgenrep_uqry.orCODE orscode ";
                        lcQuery += "           ," + lcSubbranchcolumn + " orosubbranch,vw_crgenrep_uqry.orobranch ";
                        lcQuery += "           ,vw_crgenrep_uqry.orosubbranch orosubbranchname,vw_crgenrep_uqry.orobranch ";
                        lcQuery += "           ,vw_crgenrep_uqry.zonan zname,vw_crgenrep_uqry.zone zcode,vw_crgenrep_uqry.region regioncode,vw_crgenrep_uqry.regionan regionname,SETTLMNT ";
                        lcQuery += "           ,'" + loLdcommon.gcFirmnumber + "' firmnumber ";
                        lcQuery += "           ,tro_genrep.family ,tro_genrep.subfamily ";
                        lcQuery += "           ,tro_genrep.user2  ,tro_genrep.teamleader,tro_genrep.USERS ,tro_genrep.root,tro_genrep.currdealer,tro_genrep.crossdealer,tro_genrep.dealer ";
                        lcQuery += "           ,vw_crgenrep_uqry.cur_name name ";
                        lcQuery += "           ,vw_crgenrep_uqry.cur_name ";
                        lcQuery += "           ,vw_crgenrep_uqry.dealernam ";
                        lcQuery += "           ,tro_genrep.instrumnt ";
                        lcQuery += "           ,rtrim(''||tro_genrep.instrumnt||' '||tro_genrep.MASS||' '||tro_genrep.seriesno||' '||tro_genrep.ctrctcode||' '||tro_genrep.strikprice||' '||tro_genrep.optiontyp) syscode  ";
                        lcQuery += "           ,ctrctcode,optiontyp, strikprice,mass,seriesno,BS , tdate tradedate, stampduty , stampfee rates , currency , remit_flag,ratetru,AMOUNT ";
                        lcQuery += "           ,case when instrumnt in ('TBL','TBM') then QUANTITY / 100 else QUANTITY end quantity,SOURCE21,remisnno,remisner,remitsno,remitser,TROORDERNO,trosplitno,trotranno";
                        lcQuery += "           ,st_date,sarasple1,SARNAME1,SAMOBILE1,SAREFNO1,SAEMAIL1,sarasple2,SARNAME2,SAMOBILE2 ,SAREFNO2,SAEMAIL2,decjobnum ";
                        lcQuery += "           from tro_genrep,vw_crgenrep_uqry  ";
                        lcQuery += "           where tro_genrep.firmnumber = vw_crgenrep_uqry.firmnumber  ";
                        lcQuery += "           and tro_genrep.users = vw_crgenrep_uqry.cur_code  ";
                        lcQuery += "           and " + lcViewbranchfilter;
                        lcQuery += "           and tro_genrep.tdate between to_date( '" + tdStartdate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) ";
                        lcQuery += "           and to_date( '" + tdEnddate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) ";
                        lcQuery += "           and trotranno is not null and ( trosplitno is null or trosplitno = 0) ";
                        if(tnAngleselection == 1002){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (quantity *100) end >= 0";
                        }
                        lcQuery += " union " ;
                        lcQuery +=    "     select" ;
                        lcQuery +=                 " pnam orsoname,vw_crgenrep_uqry.name orscode,vw_crgenrep_uqry.orosubbranch orosubbranch,vw_crgenrep_uqry.orobranch "  ;
                        lcQuery +=                 " ,vw_crgenrep_uqry.orosubbranch orosubbranchname,vw_crgenrep_uqry.orobranch " ;
                        lcQuery +=                 ",sznam zname ,sz zcode,pz regioncode,prznam regionname,'' SETTLMNT ";
                        lcQuery +=                 ",firmnumber ";
                        lcQuery +=                 ",case when tro_genrep.product in ( 'TBF' , 'TFX' , 'TFF' ) then igcode else tro_genrep.family end family ";
                        lcQuery +=                 ",case when product = 'BLMF' then 'DOLM' else subfamily end  subfamily ";
                        lcQuery +=                 "            ,'' user2  ,'' teamleader,'' USERS,'' root,'' currdealer,'' crossdealer,'' dealer "  ;
                        lcQuery +=                 "            ,'' name  ,vw_crgenrep_uqry.name,' ' dealernam "  ;
                        lcQuery +=                 "            ,product instrumnt   " ;
                         
                        lcQuery +=                 "                                 ,trim(trim(product)||' '||trim(mass)||' '||trim(seriesno)||' '||trim(ctrctcode)||' '||trim(strikprice) ||' '||optiontyp) syscode " ;
                        lcQuery +=                 "            ,ctrctcode,optiontyp, strikprice,mass, seriesno,BS,TRANDATE tradedate, stampduty , stampfee rates,currency, remit_flag,TNXFCTR ratetru,AMOUNT" ;
                        lcQuery +=                 "            ,case when tro_genrep.product in ('TBL','TBM') then QTY /100 else qty end quantity,source21"  ;
                        
                        lcQuery +=                 "              ,'' remisnno,'' remisner,'' remitsno,'' remitser,TROORDERNO,0 trosplitno,0 trotranno" ;
                        lcQuery +=                 "                ,st_date,'' sarasple1,'' SARNAME1,'' SAMOBILE1,'' SAREFNO1,'' SAEMAIL1,'' sarasple2 ,'' SARNAME2,'' SAMOBILE2 ,'' SAREFNO2,'' SAEMAIL2,decjobnum" ;
                        lcQuery +=                     "  from OPL_GENREP tro_genrep,Vw_CRGENREPRATE_uqry vw_crgenrep_uqry,BLMREP_ISINBASE blm left join VW_COMPURE_MASTER blmmass on blm.igcode = blmmass.final_grp"
                                                          + " where tro_genrep.ccode = vw_crgenrep_uqry.name ";                        
                        lcQuery += "   and blm.name = tro_genrep.family and tro_genrep.product = blm.igproduct and blm.status='A' ";
                        lcQuery +=                      "  and tro_genrep.clireftyp = vw_crgenrep_uqry.cliretype " ;
                        lcQuery +=                      "          and ( tro_genrep.trandate between to_date( '" + tdStartdate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) " ;
                        lcQuery +=                      "          and to_date( '" + tdEnddate.ToString("dd-MMM-yy", CultureInfo.InvariantCulture) + "', 'dd-MON-yy' ) " ;
                        lcQuery +=                      " )" + lcZonefilter + lcRegionfilter + lcBranchfilter ;
                        lcQuery +=                      lcTransactiontype + lcPartyfilter + lcExchangefilter + lcBooktypefilter + lcSettlementfilter ;
                        lcQuery +=                      lcFirmnumberfilter  ;
                        // Each '^' in tcMainstring becomes "','". Example: "x in ('a^b')" becomes
                        // "and ( x in ('a','b') )", so the caller writes one quoted list separated
                        // by '^'.
                        if (!String.IsNullOrEmpty(tcMainstring)) { lcQuery += " and ( " + tcMainstring.Replace("^", "','") + " ) "; }

                        lcQuery +=                  " and swapscheme in ('O','SM','I') ";
                        lcQuery +=                  " and ( tro_genrep.buyer_code is not null or tro_genrep.cliretype = '25') ";
                        if(tnAngleselection == 1002){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (qty *100) end >= 0";
                        }
                        lcQuery +=                  " and tro_genrep.trandate is not null ";
                        lcQuery +=                  " and tro_genrep.qty is not null ";
                        if(tnAngleselection == 1002){
                            lcQuery += " and case when qwbid = 'HN' or format = 'AC' then ACTUAL else (qty *100) end >= 0";
                        }
                        break;
                }


                // The adapter is stored on loLdcommon, so the finally block can dispose it on
                // every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                // Binding by name is needed because the branch placeholders appear twice in the
                // SQL and loBinds has no fixed order. Positional binding would pair values with
                // the wrong placeholders.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                foreach (KeyValuePair<string, object> loBind in loBinds)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loBind.Key, loBind.Value);
                }
                // Fill runs the query on the already open connection and loads every row from both
                // halves of the UNION into loDatatable.
                loLdcommon.moDataadapter.Fill(loDatatable);


                // The connection is closed here, and the finally block then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcQuery = null;

                return loDatatable;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;
                // A line number is taken from the stack trace only when the
                // "ldclassliberaryms.vb:" marker appears after its first character. Otherwise
                // lnErrorLine stays 0.
                if (Regex.IsMatch(ex.StackTrace, @"ldclassliberaryms.vb\:"))
                {
                    if (Regex.Match(ex.StackTrace, @"ldclassliberaryms.vb\:").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @"ldclassliberaryms.vb:line (\d+)").Groups[1].Value, out lnErrorLine);
                    }
                }
                // The method name and "LINE #" are joined with no separator, giving text such as
                // "Function : getSubbrokerageLINE #  0".
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Function : " + MethodBase.GetCurrentMethod().Name + "LINE #  " + lnErrorLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // The partly built lcQuery is logged with the stack trace, firm, and user id
                // followed directly by the login IP address.
                loLdcommon.WriteToErrorLog("Broker11 Query", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones. It leaves
                // loLdcommon.moDataadapter and loLdcommon.gcConn null, so the caller must assign
                // and open a new connection before the next call.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null; loLdcommon.gcConn.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
