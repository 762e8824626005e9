/*
 * Builds one Oracle query that returns brokerage slab detail rows for a date range, runs it on the
 * connection held by loLdcommon, and returns the rows as a DataTable. The first part of the union
 * reads clearing rows marked 'Cash HeadWise'. The second part reads one-time open trade entries,
 * which carry the five bracket parameter sets. Filter fragments are built first from the
 * parameters and from the session values on loLdcommon, such as the firm, branch id, financial
 * year and filter flags, and are then spliced into both parts. loLdcommon also holds the adapter
 * and the error message, and every path ends by disposing its connection and setting it to null,
 * so it needs a fresh open connection before each call. On failure the method returns null with
 * the text in gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;

namespace brokerage
{
    public partial class brokqry : BLL.BllDisposable
    {
        /// <summary>
        /// Each tnEntire flag set to 0 restricts its dimension to the paired text value, and any
        /// other value leaves that dimension open. tdStartdate and tdEnddate bound both trade dates
        /// and expiry dates, inclusive. tcTransactiontype "Net" switches both parts to
        /// net-direction rows. A null result means an error and its text is in
        /// loLdcommon.gcErrormessage, while an empty table means no rows matched.
        /// </summary>
        public DataTable getClientBrokslabdtl(int tnEntireexchange,string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, DateTime tdStartdate, DateTime tdEnddate, string tcTransactiontype, int tnEntireproduct, string tcProductfilter, string tcMainstring, string tcSubstring, Ldcommon.ldclasslibrary loLdcommon, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, string tcFirmFilter)
        {
            // Declared before the try so the catch block can write whatever statement text was
            // built to the error log, even when the failure comes part-way through building or
            // running it.
            string SQLCMD = string.Empty;

            try
            {
                // A closed or broken connection is rejected at once with a message from the shared
                // language table. This early return still passes through the finally block, which
                // disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = loLdcommon.gcLangdt.Select("Langcode=164601")[0]["Captionname"].ToString();
                    return null;
                }

                // On a 64-bit operating system a 32-bit process is refused: the message is set,
                // the open connection is closed and null is returned. On a 32-bit operating system
                // this check is skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = loLdcommon.gcLangdt.Select("Langcode=153")[0]["Captionname"].ToString();
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // An empty tcFirmFilter limits rows to the session firm number. Otherwise the text
                // goes inside in (...) as given, so the caller must pass an already quoted,
                // comma-separated list such as '01','02'.
                string lcFirmfilter = string.IsNullOrEmpty(tcFirmFilter) ? " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' " : " and a.firmnumber in (" + tcFirmFilter + ") ";

                // With tnEntireproduct 0 the product text is wrapped as one quoted literal after
                // its single quotes are doubled. The whole string is therefore matched as a single
                // code: "AB'C" becomes 'AB''C'. This version filters on alias b, used by the first
                // part of the union, and is rebuilt on alias a before the second part.
                string lcProductfilter = string.Empty;
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = lcProductfilter + " and b.product in ('" + tcProductfilter.Replace("'", "''") + "')    ";
                }

                // The three login fragments start empty, so users outside the login branch rules
                // add no restriction. The first part of the union uses only
                // lcLoginattbranchfilter, and the open trade part uses lcLoginbranchfilter and
                // lcPartyfilter.
                string lcLoginbranchfilter = "";
                string lcLoginattbranchfilter = "";
                string lcPartyfilter = string.Empty;
                // Only branch ids that start with "L" and are not "L_B_HO" get login restrictions.
                // Every other id, including "L_B_HO", leaves all three fragments empty.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "L")
                {
                    if (loLdcommon.gcBranchid!= "L_B_HO")
                    {
                        // With gnSubho 1 the user is restricted to a list of branches from
                        // gaSubbranchho. Otherwise the else block below limits rows to the single
                        // session branch code.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCounter1 = 1;
                            // The list is spelled out when it has 75 or fewer entries or the login
                            // is individual. Longer lists are replaced by the user id match in the
                            // else block.
                            if ((loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1))
                            {
                                lcLoginbranchfilter = " and (";
                                lcLoginattbranchfilter = " and (";
                                lnCounter1 = 0;


                                // Each entry adds one in (...) test for branchcode and one for
                                // attbranchcode. Example: {"B1","B2",""} gives " and (
                                // a.branchcode in ('B1') or a.branchcode in ('B2') ) ", because
                                // the blank third entry closes the group and stops the loop.
                                for (lnCounter1 = 0; lnCounter1 <= loLdcommon.gaSubbranchho.Length - 1; lnCounter1 += 1)
                                {
                                    lcLoginbranchfilter = lcLoginbranchfilter + " a.branchcode in ('" + loLdcommon.gaSubbranchho[lnCounter1] + "') ";
                                    lcLoginattbranchfilter = lcLoginattbranchfilter + " a.attbranchcode in ('" + loLdcommon.gaSubbranchho[lnCounter1] + "') ";

                                    // After each element, a following non-blank element adds " or
                                    // ". A following blank element closes the group and breaks
                                    // out, and the last element closes it. Entries after the first
                                    // blank are never read.
                                    if ((lnCounter1 + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter1 + 1].Trim() != string.Empty)
                                        {
                                            lcLoginbranchfilter = lcLoginbranchfilter + " or ";
                                            lcLoginattbranchfilter = lcLoginattbranchfilter + " or ";
                                        }
                                        else
                                        {
                                            lcLoginbranchfilter = lcLoginbranchfilter + ") ";
                                            lcLoginattbranchfilter = lcLoginattbranchfilter + ") ";

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcLoginbranchfilter = lcLoginbranchfilter + ") ";
                                        lcLoginattbranchfilter = lcLoginattbranchfilter + ") ";
                                    }
                                }

                                // The party filter is built only when at least one party filter
                                // flag is on. It walks gaSubbranchcode, which is a separate array
                                // from the gaSubbranchho used above, and it is applied only to the
                                // open trade part.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter==1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lnCounter1 = 0;
                                    lcPartyfilter += " and (";
                                    for (lnCounter1 = 0; lnCounter1 <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter1 += 1)
                                    {
                                        // The flags are tested in a fixed priority, and the first
                                        // one set picks the column for every element: family,
                                        // sub-family, dealer, current dealer, cross dealer, team
                                        // leader, introducer. When only the relationship flag is
                                        // set, the final else matches on empcode.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.familycode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.subFamilycode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.branchcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.curbranchcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Cross dealer adds two tests per element joined by
                                            // or, so a row matches when either its branchcode or
                                            // its curbranchcode is the listed code.
                                            lcPartyfilter = lcPartyfilter + " a.branchcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') or a.curbranchcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.TeamLeadercode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.Introdcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }
                                        else
                                        {
                                            lcPartyfilter = lcPartyfilter + " a.empcode in ('" + loLdcommon.gaSubbranchcode[lnCounter1] + "') ";
                                        }

                                        // The same rule as the branch loop applies: " or " before
                                        // a non-blank next element, and ") " with a stop at the
                                        // first blank or after the last element.
                                        if ((lnCounter1 + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCounter1 + 1].Trim() != string.Empty)
                                            {
                                                lcPartyfilter = lcPartyfilter + " or ";
                                            }
                                            else
                                            {
                                                lcPartyfilter += ") ";

                                                break;
                                            }

                                        }
                                        else
                                        {
                                            lcPartyfilter += ") ";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Instead of listing branches, rows must carry a branch code,
                                // belong to the session firm, and have dba and userid that, joined
                                // with '$', equal gcUserid. For example, dba "X" and userid "U1"
                                // must match "X$U1". The trailing " and 1=1 " adds no condition.
                                lcLoginbranchfilter = " and a.branchcode is not null ";
                                lcLoginbranchfilter = lcLoginbranchfilter + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' and a.dba||'$'||a.userid='" + loLdcommon.gcUserid + "' ";
                                lcLoginbranchfilter += " and 1=1 ";


                                // The att-branch version mirrors the branch version above, testing
                                // attbranchcode for presence and keeping the same firm and user id
                                // match.
                                lcLoginattbranchfilter = " and a.attbranchcode is not null ";
                                lcLoginattbranchfilter = lcLoginattbranchfilter + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' and a.dba||'$'||a.userid='" + loLdcommon.gcUserid + "' ";
                                lcLoginattbranchfilter += " and 1=1 ";

                            }
                        }
                        else
                        {
                            // Without sub-HO rights, rows are limited to the session branch code,
                            // as branchcode for open trades and as attbranchcode for the first
                            // part.
                            lcLoginbranchfilter = " and a.branchcode='" + loLdcommon.gcBranchcode + "' ";
                            lcLoginattbranchfilter = " and a.attbranchcode='" + loLdcommon.gcBranchcode + "' ";
                        }
                    }
                }
                string lcZonefilter = string.Empty;
                string lcRegionfilter = string.Empty;
                string lcAttbranchfilter = string.Empty;
                string lcBranchfilter = string.Empty;
                // Zone and region filters use alias g and f in both parts. As with products, the
                // quote-doubled text is matched as one code.
                if (tnEntireZone == 0)
                {
                    lcZonefilter = "and g.zonecode in ('" + tcZonefilter.Replace("'", "''") + "') ";
                }

                if (tnEntireregion == 0)
                {
                    lcRegionfilter = "and g.regioncode in ('" + tcRegionfilter.Replace("'", "''") + "') ";
                }
                // One branch code is applied as attbranchcode in the first part and as branchcode
                // in the open trade part.
                if (tnEntirebranch == 0)
                {
                    lcAttbranchfilter = lcAttbranchfilter + "and a.attbranchcode in ('" + tcBranchfilter.Replace("'", "''") + "') ";
                    lcBranchfilter = lcBranchfilter + "and a.branchcode in ('" + tcBranchfilter.Replace("'", "''") + "') ";
                }

                // The outer select reads the derived table productfilterbase and numbers rows with
                // rownum in the order Oracle returns them. It also stamps the constant
                // 'opentrades' into column medium on every row, whichever part of the union the
                // row came from.
                SQLCMD = SQLCMD + " select productfilterbase.*,rownum rnum,'opentrades' medium, ";
                SQLCMD = SQLCMD + " cmbracket1,ceeffectdate,cebracketpoints, ";
                SQLCMD = SQLCMD + " cmbracket2,cqeffectdate,cqbracketpoints, ";
                SQLCMD = SQLCMD + " cmbracket3,coeffectdate,cobracketpoints, ";
                SQLCMD = SQLCMD + " cmbracket4,cqffectdate, ";
                SQLCMD = SQLCMD + " cmbracket5,cueffectdate,cubracketpoints ";
                SQLCMD = SQLCMD + " ,customerstatus, ";
                SQLCMD = SQLCMD + " zonecode,zonelongname,regioncode, ";
                SQLCMD = SQLCMD + " regionlongname,branchcode,branchlongname, ";
                SQLCMD = SQLCMD + " curbranchcode,curbrancholongname,attbranchcode, ";
                SQLCMD = SQLCMD + " attbrancholongname,custcode,instcode, ";
                SQLCMD = SQLCMD + " custlongname,custstartdate,familycode, ";
                SQLCMD = SQLCMD + " subfamilycode,empcode,teamleadercode, ";
                // replace with a single argument removes every single quote from calltype1.
                SQLCMD = SQLCMD + " Introdcode,expirydate,replace(calltype1,'''')calltype1, ";
                SQLCMD = SQLCMD + " brkcollfor,tradedate,elapsdays, ";
                SQLCMD = SQLCMD + " tnqty,tamt,margintype, ";
                SQLCMD = SQLCMD + " confreq,subbroktype,subbrokstatus, ";
                // NVL reports a missing sub-brokerage amount, before or after tax, as 0.
                SQLCMD = SQLCMD + " NVL(subBrokamt,0) subBrokamt,NVL(subBrokamtaftertax,0) subBrokamtaftertax,subbrokexechargeamt, ";
                SQLCMD = SQLCMD + " paidin,basedon,subbroksaudate,servicetax, ";
                SQLCMD = SQLCMD + " subbrokcode,appliedtype,clgstate,clgstatename,clggstin, ";
                SQLCMD = SQLCMD + " invoicenumber,brstate,brstatename,brgstin, ";
                SQLCMD = SQLCMD + " sbstate,sbstatename,sbgstin, ";
                SQLCMD = SQLCMD + " brkbillcategory,actinvoicenumber,brkpayfrequency, ";
                SQLCMD = SQLCMD + " grpbrkbilling,instrument,successchrg, ";
                SQLCMD = SQLCMD + " tenderchrg,serviceprocfee,stockbrkchrg, ";
                SQLCMD = SQLCMD + " summationflag,referfee,openingfee, ";
                SQLCMD = SQLCMD + " rollovercharg,deliverychrg,contractchrg, ";
                SQLCMD = SQLCMD + " buysellchrg,CFEEOP, ";

                SQLCMD = SQLCMD + " CFEEFUT,traderid,dealerid, ";
                SQLCMD = SQLCMD + " CHOLIDAYS,RHOLIDAYS,BRKBILLID,CLRBROKBILLID , ";
                SQLCMD = SQLCMD + " MCXOPTEXERCISECHRG ,MCXFUTEXERCISECHRG, MCXOTEXERCISECHRG, MCXGAIN,NCDXINTEREST,MFBROK, ";
                // For type PERCENT the column shows the slab rate, and for any other type it shows
                // the slab amount. Example: rate 0.5 and amount 100 give 0.5 for PERCENT and 100
                // otherwise.
                SQLCMD = SQLCMD + " (case when SUBBROKTYPE='PERCENT' then  SUBBROKSLABRATE  else SUBBROKSLABAMT end)SUBBROKSLABRATE ";
                SQLCMD = SQLCMD + " from ( ";
                // The first part has no bracket parameters, so it selects nulls in those places.
                // union all matches columns by position, so every column here must stay in the
                // same order and count as in the open trade select.
                SQLCMD = SQLCMD + " select null cmbracket1,null ceeffectdate,null cebracketpoints, ";
                SQLCMD = SQLCMD + " null cmbracket2,null cqeffectdate,null cqbracketpoints, ";
                SQLCMD = SQLCMD + " null cmbracket3,null coeffectdate,null cobracketpoints, ";
                SQLCMD = SQLCMD + " null cmbracket4,null cqffectdate, ";
                SQLCMD = SQLCMD + " null cmbracket5,null cueffectdate,null cubracketpoints,h.status customerstatus, ";
                SQLCMD = SQLCMD + " g.zonecode,g.zonelongname zonelongname, ";
                SQLCMD = SQLCMD + " f.regioncode,f.regionlongname regionlongname, ";
                SQLCMD = SQLCMD + " d.branchcode,d.branchlongname branchlongname, ";
                SQLCMD = SQLCMD + " v.branchcode curbranchcode,v.branchlongname curbrancholongname, ";
                SQLCMD = SQLCMD + " t.branchcode attbranchcode,t.branchlongname attbrancholongname, ";
                SQLCMD = SQLCMD + " h.custcode,h.instcode, ";
                SQLCMD = SQLCMD + " h.custlongname custlongname, ";
                SQLCMD = SQLCMD + " h.startdate custstartdate,h.familycode, ";
                SQLCMD = SQLCMD + " h.subfamilycode,h.empcode,h.teamleadercode, ";
                SQLCMD = SQLCMD + " h.introdcode, ";
                SQLCMD = SQLCMD + " to_char(m.fromdate, 'YYYYMMDD') tolastretdate, ";
                SQLCMD = SQLCMD + " to_char(m.todate, 'YYYYMMDD') toretdate, ";
                // When trdmydmcx holds trades for this firm, user and exchange, the latest such
                // trade date is shown. Otherwise the row's own enddate is used.
                SQLCMD = SQLCMD + " nvl(to_char((select max(tradedate) from scrips.trdmydmcx where firmnumber=a.firmnumber and login1=a.userid and login2=b.exchangecode),'dd-Mon-yyyy'),a.enddate) tomaxtrandate, ";
                SQLCMD = SQLCMD + " to_char(i.expirydate,'YYYYMMDD') expirydate, ";
                SQLCMD = SQLCMD + " l.calltype1,j.debit,j.credit,j.actamt, ";
                SQLCMD = SQLCMD + " m.brkcollfor,k.tradedate,k.elapsdays, ";
                SQLCMD = SQLCMD + " k.qty tnqty, ";
                SQLCMD = SQLCMD + " k.amt tamt, ";
                // The day gap between trade date and billing period start is multiplied and
                // rounded. Both truncations go to the first of the month, so they are equal and
                // the multiplier comes out 20. Example: 3 days gives 60.
                SQLCMD = SQLCMD + " round(((to_date(k.tradedate,'dd-mon-yy')-  ";
                SQLCMD = SQLCMD + " to_date(m.billingperiodstart,'dd-mon-yy'))*  ";
                SQLCMD = SQLCMD + " (case when trunc(to_date(k.tradedate,  ";
                SQLCMD = SQLCMD + " 'dd-mon-yy'),'mm')=trunc(to_date(k.  ";
                SQLCMD = SQLCMD + " tradedate,'dd-mon-yy'),'month') then 20  ";
                SQLCMD = SQLCMD + " else 12 end)),0) confreq, ";


                SQLCMD = SQLCMD + " m.subbroktype,m.subbrokstatus, ";
                SQLCMD = SQLCMD + " a.actamt subBrokamt, ";
                // The after-tax amount adds CGST, SGST and IGST to actamt, with each missing tax
                // counted as 0. Example: 100 + 9 + 9 + null gives 118.
                SQLCMD = SQLCMD + " a.actamt+nvl(a.cgstamt,0)+nvl(a.sgstamt,0)+nvl(a.igstamt,0) subBrokamtaftertax, ";
                SQLCMD = SQLCMD + " decode (A.exchangecode, 'MCX', 0, 0) subbrokexechargeamt, ";
                SQLCMD = SQLCMD + " m.paidin,n.basedon,w.billingdateto subbroksaudate, ";
                SQLCMD = SQLCMD + " m.servicetax,m.subbrokcode, ";
                SQLCMD = SQLCMD + " n.appliedtype,a.clgstate clgstate, ";
                SQLCMD = SQLCMD + " clgsts.statename clgstatename, ";
                SQLCMD = SQLCMD + " a.usergst clggstin, ";
                SQLCMD = SQLCMD + " a.invoicenumber,a.brstate brstate, ";
                SQLCMD = SQLCMD + " brsts.statename brstatename,a.brgst brgstin, ";
                SQLCMD = SQLCMD + " a.usrstate sbstate ,usrsts.statename sbstatename, ";
                SQLCMD = SQLCMD + " a.usergst sbgstin, ";
                SQLCMD = SQLCMD + " n.billcategory brkbillcategory, ";
                // Bills whose name contains MEMBER get the prefix '-INVOICE', and others get
                // '-TMBRK'. Two two-digit year parts and a padded number follow.
                SQLCMD = SQLCMD + " decode(instr(n.billname,'MEMBER'),0,'-TMBRK','-INVOICE') || ";

                SQLCMD = SQLCMD + " '-' || ";
                // The year part adds an offset chosen by the first letter of the month, 0 for J,
                // F, M, A, S, O and N and -1 otherwise, then subtracts 19 and keeps characters 3
                // to 4. Example: March 2023 gives 2023 + 0 - 19 = 2004, so "04". December 2023
                // gives 2003, so "03".
                SQLCMD = SQLCMD + " substr(to_char(a.tradedate, ";
                SQLCMD = SQLCMD + " 'YYYY') + ";
                SQLCMD = SQLCMD + " decode(substr(to_char(a.tradedate, ";
                SQLCMD = SQLCMD + " 'MON'), ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 1), ";
                SQLCMD = SQLCMD + " 'J', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'F', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'M', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'A', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'S', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'O', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " 'N', ";
                SQLCMD = SQLCMD + " 0, ";
                SQLCMD = SQLCMD + " -1) - '19', ";
                SQLCMD = SQLCMD + " 3, ";
                SQLCMD = SQLCMD + " 2) || ";
                // The second year part uses offset 1 for those letters and -1 otherwise. Example:
                // March 2023 gives 2023 + 1 - 19 = 2005, so "05". December 2023 gives "03".
                SQLCMD = SQLCMD + " substr(to_char(a.tradedate, ";
                SQLCMD = SQLCMD + " 'YYYY') + ";
                SQLCMD = SQLCMD + " decode(substr(to_char(a.tradedate, ";
                SQLCMD = SQLCMD + " 'MON'), ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 1), ";
                SQLCMD = SQLCMD + " 'J', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'F', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'M', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'A', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'S', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'O', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " 'N', ";
                SQLCMD = SQLCMD + " 1, ";
                SQLCMD = SQLCMD + " -1) - '19', ";
                SQLCMD = SQLCMD + " 3, ";
                SQLCMD = SQLCMD + " 2) || ";
                // Characters from position 8 of actinvoicenumber are formatted as an eight-digit
                // zero-padded number, and ltrim drops the leading sign space that to_char adds.
                // Example: 1234 becomes 00001234.
                SQLCMD = SQLCMD + " ltrim(to_char(substr(a.actinvoicenumber,8,10) ,'00000000')) actinvoicenumber, ";

                SQLCMD = SQLCMD + " m.brokeragepaybasedonfreq as brkpayfrequency, ";
                SQLCMD = SQLCMD + " m.groupbrokeragebilling as grpbrkbilling, ";
                SQLCMD = SQLCMD + " a.instrument, ";
                SQLCMD = SQLCMD + " a.successchrg,a.tenderchrg, ";
                SQLCMD = SQLCMD + " a.serviceprocfee, ";
                SQLCMD = SQLCMD + " a.stockbrkchrg,a.summationflag,a.referfee, ";
                SQLCMD = SQLCMD + " a.openingfee,a.rollovercharg,a.deliverychrg, ";
                SQLCMD = SQLCMD + " a.contractchrg,a.buysellchrg,a.CFEEOP, ";
                SQLCMD = SQLCMD + " a.CFEEFUT, A.traderid traderid,A.dealerid dealerid, ";
                SQLCMD = SQLCMD + " L.CHOLIDAYS CHOLIDAYS, ";
                SQLCMD = SQLCMD + " L.RHOLIDAYS RHOLIDAYS, ";
                SQLCMD = SQLCMD + " a.BRKBILLID,a.CLRBROKBILLID , ";
                SQLCMD = SQLCMD + " a.MCXOPTEXERCISECHRG ,a.MCXFUTEXERCISECHRG,a.MCXOTEXERCISECHRG , ";
                SQLCMD = SQLCMD + " a.MCXGAIN,a.NCDXINTEREST,a.BROKERAGE+a.MFBROK MFBROK ";
                SQLCMD = SQLCMD + " ,a.SUBBROKSLABRATE,a.SUBBROKSLABAMT,a.margintype ";
                // The joins use the comma style, with (+) in the where clause marking the side
                // that may have no matching row, as in Oracle's outer join notation.
                SQLCMD = SQLCMD + " from scrips.CLGDETLS a, ";
                SQLCMD = SQLCMD + " launch.CLIENTBROKDETAIL j,crm.custbranch l, ";
                SQLCMD = SQLCMD + " crm.cust h, ";
                SQLCMD = SQLCMD + " scrips.iqsource t, ";
                SQLCMD = SQLCMD + " crm.custmargin s,BRKBILLINIT W, ";
                SQLCMD = SQLCMD + " scrips.intdef k,launch.CLIENTBROKMASTER m, ";
                SQLCMD = SQLCMD + " crm.StateMaster clgsts, ";
                SQLCMD = SQLCMD + " crm.StateMaster brsts,  ";
                SQLCMD = SQLCMD + " crm.StateMaster usrsts, ";
                SQLCMD = SQLCMD + " launch.slabrangedetail n, ";
                SQLCMD = SQLCMD + " crm.branch v, ";
                SQLCMD = SQLCMD + " crm.branch d, ";
                SQLCMD = SQLCMD + " crm.region f,  ";
                SQLCMD = SQLCMD + " crm.reg2bas o, ";
                SQLCMD = SQLCMD + " crm.zone g,crm.zon2basrg r, ";
                SQLCMD = SQLCMD + " scrips.product c,contract.parameter1 d1, ";
                SQLCMD = SQLCMD + " crm.calltype p,scrips.CLIENTSPARAMETER1 e, ";
                SQLCMD = SQLCMD + " scrips.intmargin b,crm.exchange q,LAUNCH.OPTEXERCISE i ";
                // Most lookups are outer joins, but e, n and W are joined without (+) below.
                // Clearing rows with no matching client parameter, slab range or billing init row
                // are therefore dropped.
                SQLCMD = SQLCMD + " where a.firmnumber = p.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode = p.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode = p.dbacode(+) ";
                SQLCMD = SQLCMD + " and a.intrefno = k.intrefno(+) ";
                SQLCMD = SQLCMD + " and a.branchcode = v.branchcode(+) ";
                SQLCMD = SQLCMD + " and a.regcode = v.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode= v.dbacode(+) ";
                SQLCMD = SQLCMD + " and a.clgbasecode = t.iqbasecode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber = t.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.intrefno=l.intrefno(+) ";
                SQLCMD = SQLCMD + " and l.introdbranchcode = d.branchcode(+) ";
                SQLCMD = SQLCMD + " and l.introdregcode = d.regcode(+) ";
                SQLCMD = SQLCMD + " and l.introddbacode=d.dbacode(+) ";
                SQLCMD = SQLCMD + " and t.regbasecode = o.regbasecode(+)  ";
                SQLCMD = SQLCMD + " and t.firmnumber=o.firmnumber(+) ";
                SQLCMD = SQLCMD + " and o.regioncode = f.regioncode(+)   ";
                SQLCMD = SQLCMD + " and o.dbacode= f.dbacode(+) ";
                SQLCMD = SQLCMD + " and o.firmnumber=f.firmnumber(+) ";
                SQLCMD = SQLCMD + " and f.zonecode =g.zonecode(+) ";
                SQLCMD = SQLCMD + " and f.firmnumber=g.firmnumber(+) ";
                SQLCMD = SQLCMD + " and f.dbacode=g.dbacode(+) ";
                SQLCMD = SQLCMD + " and o.regbasecode = r.regbasecode(+)   ";
                SQLCMD = SQLCMD + " and o.firmnumber=r.firmnumber(+)    ";
                SQLCMD = SQLCMD + " and o.dbacode=r.dbacode(+) ";
                SQLCMD = SQLCMD + " and r.zonecode = g.zonecode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=h.firmnumber (+) ";
                SQLCMD = SQLCMD + " and a.regcode=h.regcode (+) ";
                SQLCMD = SQLCMD + " and a.dbacode=h.dbacode (+) ";
                SQLCMD = SQLCMD + " and a.custcode=h.custcode (+) ";
                SQLCMD = SQLCMD + " and a.instcode=h.instcode(+) ";
                SQLCMD = SQLCMD + " and j.intrefno=a.intrefno(+) ";
                SQLCMD = SQLCMD + " and j.firmnumber=a.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=m.firmnumber(+) ";
                SQLCMD = SQLCMD + " and j.clientbkmascode=m.clntbrokcode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=d1.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.parcode=d1.parcode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=e.firmnumber ";
                SQLCMD = SQLCMD + " and a.firmyear=e.firmyear ";
                SQLCMD = SQLCMD + " and a.excode=e.excode ";
                SQLCMD = SQLCMD + " and a.voucher=e.voucher ";
                SQLCMD = SQLCMD + " and a.firmnumber=n.firmnumber ";
                SQLCMD = SQLCMD + " and j.clintbkmascode=n.clntbkrhead ";
                SQLCMD = SQLCMD + " and a.firmnumber=W.firmnumber ";
                SQLCMD = SQLCMD + " and a.instcode=W.instcode ";
                SQLCMD = SQLCMD + " and j.intrefno=W.intrefno ";
                SQLCMD = SQLCMD + " and a.clgstate=clgsts.statecode(+) ";
                SQLCMD = SQLCMD + " and v.stategst=brsts.statecode(+) ";
                SQLCMD = SQLCMD + " and a.usrstate=usrsts.statecode(+) ";
                SQLCMD = SQLCMD + " and r.cbasecode = q.cbasecode(+) ";
                SQLCMD = SQLCMD + " and r.firmnumber = q.firmnumber(+) ";
                // The time part of the expiry is stripped so that it can match the date stored in
                // the exercise table.
                SQLCMD = SQLCMD + " and trunc(a.expirydate)=i.expirydate (+) ";
                SQLCMD = SQLCMD + " and a.parcode = i.PARTICIPANTCODE(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber = i.firmnumber(+) ";
                // Without a master end date the trade date stands in, so the row passes when its
                // own trade date is on or after the start.
                SQLCMD = SQLCMD + " and nvl(m.todate,a.tradedate)>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.marktype in ('P','S')";
                // The exercise table's expiry is preferred, and the clearing row's own expiry is
                // used only when no exercise row matched.
                SQLCMD = SQLCMD + " and nvl(i.expirydate,a.expirydate)>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";

                // Outside "Net" mode only rows with a non-zero amount pass, treating a null amount
                // as 0. In "Net" mode any non-null amount passes here, and the direction test
                // further down narrows it.
                if (tcTransactiontype != "Net")
                {
                    SQLCMD = SQLCMD + " and nvl(a.amt,0)<>0 ";
                }
                else
                {
                    SQLCMD = SQLCMD + " and a.amt is not null ";
                }
                // A row passes when its expiry falls inside the client's branch period. It also
                // passes for exit type ENTD on key ARCNSE, for exit type EPD on key ARCMCX, or for
                // an ARCMCX expiry after the branch period ends. nvl with '' leaves null exit
                // types null, so they match neither exit test.
                SQLCMD = SQLCMD + " and ((a.expirydate between l.branchfrmdt and  l.branchtodt) or (nvl(exittype,'')='ENTD' and a.key='ARCNSE') or (nvl(exittype,'')='EPD' and a.key='ARCMCX') or (a.expirydate>l.branchtodt and a.key= 'ARCMCX'))";

                // The exchange and book type restrictions follow the same single quoted literal
                // rule as the other filters.
                if (tnEntireexchange == 0)
                {
                    SQLCMD = SQLCMD + "and B.EXCHANGECODE in ('" + tcExchangecode.Replace("'", "''") + "') ";
                }
                if (tnEntirebooktype == 0)
                {
                    SQLCMD = SQLCMD + "and C.BOOKTYPECODE in ('" + tcBooktypecode.Replace("'", "''") + "') ";
                }

                // The trade date must fall inside the slab range effect window, and the product
                // filter on alias b is appended directly after it.
                SQLCMD = SQLCMD + " and a.tradedate between n.effectdate and  n.effectdateold" + lcProductfilter;
                SQLCMD = SQLCMD + " and s.marginrefno=a.marginrefno" + lcFirmfilter;
                // Only 'Cash HeadWise' clearing rows are read. The login att-branch restriction
                // and the chosen att-branch code are appended here and again further down, which
                // gives the same result.
                SQLCMD = SQLCMD + " and a.details = 'Cash HeadWise'" + lcLoginattbranchfilter + lcAttbranchfilter;
                SQLCMD = SQLCMD + " and B.productgrp=W.productgrp";
                // Both trade and expiry dates must lie within start and end, inclusive.
                // "dd-MMM-yyyy" writes month abbreviations in the current .NET culture, and the
                // database converts the quoted text to a date by its session settings.
                SQLCMD = SQLCMD + " and a.tradedate>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.tradedate<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.expirydate>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.expirydate<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";

                // "Net" keeps only buys with a positive amount and sells with a negative amount.
                // Any other mode keeps every BUY and SELL row.
                if (tcTransactiontype.Trim() == "Net")
                {
                    SQLCMD = SQLCMD + " and (a.transacttype='BUY' and a.amt>0 or a.transacttype='SELL' and  a.amt<0 )  ";
                }
                else
                {
                    SQLCMD = SQLCMD + " and a.transacttype in ('BUY','SELL') ";
                }
                SQLCMD = SQLCMD + " and c.productgrp=W.productgrp";
                // All year-scoped tables are tied to the session financial year, so rows from
                // other years never join.
                SQLCMD = SQLCMD + " and a.firmyear =('" + loLdcommon.gcFinancialyear + "') ";
                SQLCMD = SQLCMD + " and g.firmyear=a.firmyear ";
                SQLCMD = SQLCMD + " and f.firmyear=a.firmyear ";
                SQLCMD = SQLCMD + " and o.firmyear=a.firmyear ";
                SQLCMD = SQLCMD + " and r.firmyear=a.firmyear ";
                SQLCMD = SQLCMD + " and m.financialyear=a.firmyear ";
                SQLCMD = SQLCMD + " and n.financialyear=a.firmyear ";
                SQLCMD = SQLCMD + " and w.financialyear=a.firmyear ";
                SQLCMD = SQLCMD + " and t.firmyear=a.firmyear ";

                SQLCMD = SQLCMD + lcZonefilter;
                SQLCMD = SQLCMD + lcRegionfilter;
                SQLCMD = SQLCMD + lcAttbranchfilter;

                // The region, zone and branch rows used are those valid on the end date, so a
                // hierarchy change inside the range shows the state at its end.
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between f.fromdate(+) and f.todate(+) ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between g.fromdate(+) and g.todate(+) ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between d.fromdate(+) and d.todate(+) ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between v.fromdate(+) and v.todate(+) ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between t.fromdate(+) and t.todate(+) ";

                // open intentries
                SQLCMD = SQLCMD + " union all ";

                // This second select reads open trade entries. Its column list must stay aligned
                // by position with the first select.
                SQLCMD = SQLCMD + " select ";

                // p1 to p5 are the same parameter table joined on sno 1 to 5, so each entry can
                // show up to five bracket sets. Any bracket without a row comes back null.
                SQLCMD = SQLCMD + "  p1.cmbracket1,p1.ceeffectdate,p1.cebracketpoints	";
                SQLCMD = SQLCMD + " , p2.cmbracket2, p2.cqeffectdate,p2.cqbracketpoints ";
                SQLCMD = SQLCMD + " , p3.cmbracket3,p3.coeffectdate,p3.cobracketpoints ";
                SQLCMD = SQLCMD + " , p4.cmbracket4,p4.cqffectdate ";
                SQLCMD = SQLCMD + " , p5.cmbracket5,p5.cueffectdate,p5.cubracketpoints,h.status customerstatus ";
                SQLCMD = SQLCMD + " , tomz.zonecode zonecode, tomz.zonelongname zonelongname ";
                SQLCMD = SQLCMD + " , tomz.regioncode regioncode, tomz.regionlongname regionlongname ";
                SQLCMD = SQLCMD + " , tomb.branchcode branchcode, tomb.branchlongname branchlongname ";
                SQLCMD = SQLCMD + " , a.curbranchcode curbranchcode, tomcb.branchlongname curbrancholongname ";
                // CONVERSION fills both custcode and instcode, and empty strings and zeros stand
                // in for fields that open trades don't carry.
                SQLCMD = SQLCMD + " , a.attbranchcode attbranchcode, tomab.branchlongname attbrancholongname, a.CONVERSION   custcode ";

                SQLCMD = SQLCMD + " , a.CONVERSION  instcode, '' custlongname, '' custstartdate, '' familycode ";

                SQLCMD = SQLCMD + " , '' subfamilycode, '' empcode, '' teamleadercode, '' introdcode, '' tolastretdate, '' toretdate, '' tomaxtrandate, to_char(e.expirydate,'YYYYMMDD') expirydate ";

                // Here T is the iqsource alias, so actamt comes from its turnoverpremies column,
                // and debit and credit are fixed at 0.
                SQLCMD = SQLCMD + " , n.calltype1, 0 debit, 0 credit, T.turnoverpremies actamt, '' brkcollfor  ";
                // elapsdays counts days from trade to the parameter expiry. Example: a trade on
                // the 1st with expiry on the 11th gives 10.
                SQLCMD = SQLCMD + " , a.tradedate tradedate, 	e.expirydate-a.tradedate elapsdays ";
                SQLCMD = SQLCMD + " , 0 tnqty, 0 tamt ";
                SQLCMD = SQLCMD + " , 0 confreq, '' subbroktype, '' subbrokstatus, 0 subBrokamt, ";
                SQLCMD = SQLCMD + " 0  subBrokamtaftertax , 0 subbrokexechargeamt, m.paidin paidin, m.basedon basedon, null subbroksaudate, m.servicetax servicetax ";
                SQLCMD = SQLCMD + " , m.subbrokcode subbrokcode, ltrim(n.appliedtype) appliedtype, tomabs.statecode clgstate, tomabs.statename clgstatename ";
                SQLCMD = SQLCMD + " , '' clggstin, '' invoicenumber, '' brstate, '' brstatename, '' brgstin, '' sbstate, '' sbstatename ";
                SQLCMD = SQLCMD + " , '' sbgstin, '' brkbillcategory ";

                SQLCMD = SQLCMD + " , '' actinvoicenumber, '' brkpayfrequency ";
                SQLCMD = SQLCMD + " , '' grpbrkbilling, '' instrument, 0 successchrg,0 tenderchrg ";
                SQLCMD = SQLCMD + " , 0 serviceprocfee, 0 stockbrkchrg, '' summationflag, 0 referfee, 0 openingfee, 0 rollovercharg ";
                SQLCMD = SQLCMD + " , 0 deliverychrg, 0 contractchrg, 0 buysellchrg,0 CFEEOP ";

                SQLCMD = SQLCMD + " , 0 CFEEFUT, '' traderid, '' dealerid, 0 CHOLIDAYS, 0 RHOLIDAYS ";
                SQLCMD = SQLCMD + " , null BRKBILLID, '' CLRBROKBILLID,0 MCXOPTEXERCISECHRG ,0 MCXFUTEXERCISECHRG ,0 MCXOTEXERCISECHRG , 0 MCXGAIN,0 NCDXINTEREST , 0 MFBROK, 0 SUBBROKSLABRATE, 0 SUBBROKSLABAMT, '' margintype ";

                // The tom-prefixed aliases are separate copies of branch, activity, region, zone
                // and state tables. They resolve the open trade hierarchy by date without touching
                // the outer-joined copies shared with the first part.
                SQLCMD = SQLCMD + " from launch.opentrades a, ";
                SQLCMD = SQLCMD + " crm.cust h, ";
                SQLCMD = SQLCMD + " scrips.iqsource t, ";

                SQLCMD = SQLCMD + " scrips.intdef k,launch.CLIENTBROKMASTER m, ";
                SQLCMD = SQLCMD + " crm.branch v, ";
                SQLCMD = SQLCMD + " crm.branch d, ";
                SQLCMD = SQLCMD + " crm.region f, ";
                SQLCMD = SQLCMD + " crm.reg2bas o, ";
                SQLCMD = SQLCMD + " crm.zone g,crm.zon2basrg r, ";
                SQLCMD = SQLCMD + " scrips.product c,contract.parameter1 d1, ";
                SQLCMD = SQLCMD + " crm.calltype p,scrips.CLIENTSPARAMETER1 e, ";
                SQLCMD = SQLCMD + " scrips.intmargin b,launch.opentradebrokdet j,launch.nonlistedcalltype n, ";
                SQLCMD = SQLCMD + " crm.custbranch l,crm.exchange c1, ";

                SQLCMD = SQLCMD + " LAUNCH.OPTEXERCISE i,";

                SQLCMD = SQLCMD + " launch.nonlistedinstparms p1,	launch.nonlistedinstparms p2,	launch.nonlistedinstparms p3,   launch.nonlistedinstparms p4, ";
                SQLCMD = SQLCMD + " launch.nonlistedinstparms p5	, crm.branch tomb ,crm.activity tomact";
                SQLCMD = SQLCMD + " ,crm.reg2bas tomrg,crm.activity torgact, ";
                SQLCMD = SQLCMD + " crm.region tomz ";
                SQLCMD = SQLCMD + " ,crm.zone tomzone,crm.subzone tmzsz ";

                SQLCMD = SQLCMD + " , crm.activity tomrbs,contract.parameter1 tpmdb,launch.clientslabdet tmslab ";
                SQLCMD = SQLCMD + " , crm.branch tomcb,crm.branch tomab, ";

                SQLCMD = SQLCMD + " crm.StateMaster tomabs ";

                SQLCMD = SQLCMD + " where a.firmnumber = p.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode = p.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode = p.dbacode(+) ";
                SQLCMD = SQLCMD + " and a.intrefno = k.intrefno(+) ";
                SQLCMD = SQLCMD + " and a.branchcode = v.branchcode(+) ";
                SQLCMD = SQLCMD + " and a.regcode = v.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode= v.dbacode(+) ";
                SQLCMD = SQLCMD + " and a.clgbasecode = t.iqbasecode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber = t.firmnumber(+) ";

                SQLCMD = SQLCMD + " and a.intrefno=l.intrefno(+) ";
                SQLCMD = SQLCMD + " and l.introdbranchcode = d.branchcode(+) ";
                SQLCMD = SQLCMD + " and l.introdregcode = d.regcode(+) ";
                SQLCMD = SQLCMD + " and l.introddbacode=d.dbacode(+) ";
                SQLCMD = SQLCMD + " and t.regbasecode = o.regbasecode(+)  ";
                SQLCMD = SQLCMD + " and t.firmnumber=o.firmnumber(+) ";
                SQLCMD = SQLCMD + " and o.regioncode = f.regioncode(+)   ";
                SQLCMD = SQLCMD + " and o.dbacode= f.dbacode(+) ";
                SQLCMD = SQLCMD + " and o.firmnumber=f.firmnumber(+) ";
                SQLCMD = SQLCMD + " and f.zonecode =g.zonecode(+) ";
                SQLCMD = SQLCMD + " and f.firmnumber=g.firmnumber(+) ";
                SQLCMD = SQLCMD + " and f.dbacode=g.dbacode(+) ";
                SQLCMD = SQLCMD + " and o.regbasecode = r.regbasecode(+) ";
                SQLCMD = SQLCMD + " and o.firmnumber=r.firmnumber(+) ";
                SQLCMD = SQLCMD + " and o.dbacode=r.dbacode(+) ";
                SQLCMD = SQLCMD + " and r.zonecode = g.zonecode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=h.firmnumber (+) ";
                SQLCMD = SQLCMD + " and a.regcode=h.regcode (+)  ";
                SQLCMD = SQLCMD + " and a.dbacode=h.dbacode (+) ";
                SQLCMD = SQLCMD + " and a.custcode=h.custcode (+) ";
                SQLCMD = SQLCMD + " and a.instcode=h.instcode(+) ";
                SQLCMD = SQLCMD + " and j.intrefno=a.intrefno(+) ";
                SQLCMD = SQLCMD + " and j.firmnumber=a.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=m.firmnumber(+) ";
                SQLCMD = SQLCMD + " and j.clientbkmascode=m.clntbrokcode(+) ";
                SQLCMD = SQLCMD + " and a.firmnumber=d1.firmnumber(+)  ";
                SQLCMD = SQLCMD + " and a.parcode=d1.parcode(+) ";

                // The client parameters, product and product group are inner joins, so open trades
                // without them are dropped.
                SQLCMD = SQLCMD + " and a.firmnumber=e.firmnumber ";
                SQLCMD = SQLCMD + " and a.excode=e.excode ";
                SQLCMD = SQLCMD + " and a.product=b.product and b.productgrp=c.productgrp ";

                SQLCMD = SQLCMD + " and a.firmnumber=c1.firmnumber(+) ";
                SQLCMD = SQLCMD + " and r.cbasecode=c1.cbasecode(+) ";

                // When a parameter row names an original entry, that entry number is used to find
                // the call type and bracket rows. Derived entries then share the original's
                // settings.
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=n.entryno(+) ";

                SQLCMD = SQLCMD + " and a.firmnumber=i.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.parcode=i.participantcode(+) ";
                SQLCMD = SQLCMD + " and trunc(a.expirydate)=i.expirydate(+) ";
                SQLCMD = SQLCMD + " and nvl(m.todate,a.tradedate)>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";

                // p1 is matched on sno 1, and p2 to p5 repeat the same keys with sno written as
                // text '2' to '5'.
                SQLCMD = SQLCMD + " and a.firmnumber=p1.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode=p1.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode=p1.dbacode(+) ";
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=p1.entryno(+) ";
                SQLCMD = SQLCMD + " and 1=p1.sno(+) ";
                SQLCMD = SQLCMD + " and nvl(i.expirydate,a.expirydate)>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";

                // This uses the same amount rule as the first part: non-zero outside "Net" mode,
                // and merely non-null in "Net" mode.
                if (tcTransactiontype.Trim() != "Net")
                {
                    SQLCMD = SQLCMD + " and nvl(a.amt,0)<>0 ";
                }
                else
                {
                    SQLCMD = SQLCMD + " and a.amt is not null ";
                }

                SQLCMD = SQLCMD + " and a.firmnumber=p2.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode=p2.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode=p2.dbacode(+) ";
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=p2.entryno(+) ";
                SQLCMD = SQLCMD + " and '2'=p2.sno(+) ";

                if (tnEntireexchange == 0)
                {
                    SQLCMD = SQLCMD + "and B.EXCHANGECODE in ('" + tcExchangecode.Replace("'", "''") + "') ";
                }
                if (tnEntirebooktype == 0)
                {
                    SQLCMD = SQLCMD + "and C.BOOKTYPECODE in ('" + tcBooktypecode.Replace("'", "''") + "') ";
                }

                SQLCMD = SQLCMD + " and a.firmnumber=p3.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode=p3.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode=p3.dbacode(+) ";
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=p3.entryno(+) ";
                SQLCMD = SQLCMD + " and '3'=p3.sno(+) ";
                // This condition is left open and is completed by the "0" appended when the
                // product filter is added. Nothing may be appended between the two steps, or the
                // comparison breaks.
                SQLCMD = SQLCMD + " and nvl(a.premium,0)>=";

                // The firm and product filters are rebuilt for this part, with products now
                // matched on a.product.
                lcFirmfilter = string.IsNullOrEmpty(tcFirmFilter) ? " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' " : " and a.firmnumber in (" + tcFirmFilter + ") ";
                lcProductfilter = string.Empty;
                if (tnEntireproduct == 0)
                {
                    lcProductfilter = lcProductfilter + " and a.product in ('" + tcProductfilter.Replace("'", "''") + "')    ";
                }

                SQLCMD = SQLCMD + "0" + lcProductfilter;
                SQLCMD = SQLCMD + " and a.expirydateorginal is not null " + lcFirmfilter;
                // Only one-time brokerage entries are kept, restricted by the login branch and
                // party fragments built earlier. Split entries are excluded, treating a missing
                // flag as not split.
                SQLCMD = SQLCMD + " and n.brokerageperiod='ONE TIME' " + lcLoginbranchfilter + lcPartyfilter;
                SQLCMD = SQLCMD + " and nvl(splitentry,'N') != 'Y' ";
                SQLCMD = SQLCMD + " and a.tradedate>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.tradedate<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.expirydate>='" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                SQLCMD = SQLCMD + " and a.expirydate<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";

                // "Net" uses the same direction test as the first part. Other modes drop late
                // entries instead, and this part adds no BUY/SELL restriction.
                if (tcTransactiontype == "Net")
                {
                    SQLCMD = SQLCMD + " and (a.transacttype='BUY' and a.amt>0 or a.transacttype='SELL' and  a.amt<0 ) ";
                }
                else
                {
                    SQLCMD = SQLCMD + " and (nvl(lateentry,'N') != 'Y') ";
                }

                // Transferred entries are excluded. The zone, region, mapping and source tables
                // keep their (+) so a missing year row doesn't drop the entry.
                SQLCMD = SQLCMD + " and nvl(transferflag,'N') != 'Y' ";
                SQLCMD = SQLCMD + " and a.firmyear =('" + loLdcommon.gcFinancialyear + "') ";
                SQLCMD = SQLCMD + " and n.financialyear = a.firmyear ";
                SQLCMD = SQLCMD + " and j.financialyear = a.firmyear ";
                SQLCMD = SQLCMD + " and tomb.firmyear = a.firmyear ";
                SQLCMD = SQLCMD + " and tomact.firmyear = a.firmyear ";
                SQLCMD = SQLCMD + " and tomrg.firmyear = a.firmyear ";
                SQLCMD = SQLCMD + " and torgact.firmyear = a.firmyear ";
                SQLCMD = SQLCMD + " and g.firmyear(+) = a.firmyear ";
                SQLCMD = SQLCMD + " and f.firmyear(+) = a.firmyear ";
                SQLCMD = SQLCMD + " and o.firmyear(+) = a.firmyear ";
                SQLCMD = SQLCMD + " and r.firmyear(+) = a.firmyear ";
                SQLCMD = SQLCMD + " and t.firmyear(+) = a.firmyear ";

                // The zone and region filters repeat here, and the branch filter applies to
                // branchcode rather than attbranchcode.
                SQLCMD = SQLCMD + lcZonefilter;
                SQLCMD = SQLCMD + lcRegionfilter;
                SQLCMD = SQLCMD + lcBranchfilter;

                SQLCMD = SQLCMD + " and a.firmnumber=p4.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode=p4.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode=p4.dbacode(+) ";
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=p4.entryno(+) ";
                SQLCMD = SQLCMD + " and '4'=p4.sno(+) ";

                SQLCMD = SQLCMD + " and a.firmnumber=p5.firmnumber(+) ";
                SQLCMD = SQLCMD + " and a.regcode=p5.regcode(+) ";
                SQLCMD = SQLCMD + " and a.dbacode=p5.dbacode(+) ";
                SQLCMD = SQLCMD + " and nvl(e.original,a.entryno)=p5.entryno(+) ";
                SQLCMD = SQLCMD + " and '5'=p5.sno(+) ";

                // From here the hierarchy joins have no (+). An open trade whose zone, sub-zone,
                // region, branches or activities have no row valid on the end date or trade date
                // is dropped.
                SQLCMD = SQLCMD + " and tomz.zonecode=r.zonecode ";
                SQLCMD = SQLCMD + " and tomz.firmnumber=r.firmnumber ";
                SQLCMD = SQLCMD + " and tomz.dbacode=r.dbacode ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between tomz.fromdate and tomz.todate ";
                SQLCMD = SQLCMD + " and tmzsz.zonecode=tomz.zonecode ";
                SQLCMD = SQLCMD + " and tmzsz.firmnumber=tomz.firmnumber ";
                SQLCMD = SQLCMD + " and tmzsz.dbacode=tomz.dbacode ";
                SQLCMD = SQLCMD + " and tmzsz.subzonecode=tomzone.subzonecode ";
                SQLCMD = SQLCMD + " and tmzsz.firmnumber=tomzone.firmnumber ";
                SQLCMD = SQLCMD + " and tmzsz.dbacode=tomzone.dbacode ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between tomzone.fromdate and tomzone.todate ";
                SQLCMD = SQLCMD + " and tomrg.regioncode = tomz.regioncode ";
                SQLCMD = SQLCMD + " and tomrg.firmnumber = tomz.firmnumber ";
                SQLCMD = SQLCMD + " and tomrg.dbacode = tomz.dbacode ";
                SQLCMD = SQLCMD + " and a.tradedate between tomrg.fromdate and tomrg.todate ";
                SQLCMD = SQLCMD + " and a.regcode = tomb.regcode ";
                SQLCMD = SQLCMD + " and a.branchcode = tomb.branchcode ";
                SQLCMD = SQLCMD + " and a.dbacode = tomb.dbacode ";
                SQLCMD = SQLCMD + " and a.curbranchcode = tomcb.branchcode ";
                SQLCMD = SQLCMD + " and a.regcode = tomcb.regcode ";
                SQLCMD = SQLCMD + " and a.dbacode = tomcb.dbacode ";
                SQLCMD = SQLCMD + " and a.attbranchcode = tomab.branchcode ";
                SQLCMD = SQLCMD + " and a.regcode = tomab.regcode ";
                SQLCMD = SQLCMD + " and a.dbacode = tomab.dbacode ";
                SQLCMD = SQLCMD + " and a.tradedate between tomab.fromdate and tomab.todate ";
                SQLCMD = SQLCMD + " and e.clgstatecode = tomabs.statecode(+) ";

                // The region's return activity must be of type RETACT and valid on the trade date.
                SQLCMD = SQLCMD + " and a.tradedate between tomact.fromdate and tomact.todate ";
                SQLCMD = SQLCMD + " and tomact.actity = 'RETACT' ";
                SQLCMD = SQLCMD + " and tomact.actcode = tomrg.retactcode ";
                SQLCMD = SQLCMD + " and tomact.firmnumber = tomrg.firmnumber ";
                SQLCMD = SQLCMD + " and tomact.dbacode = tomrg.dbacode ";

                // The clearing state must map to an RBSACT activity valid on the trade date.
                SQLCMD = SQLCMD + " and a.tradedate between tomrbs.fromdate and tomrbs.todate ";
                SQLCMD = SQLCMD + " and tomrbs.actity = 'RBSACT' ";
                SQLCMD = SQLCMD + " and tomabs.actcode = tomrbs.rbsactcode ";
                SQLCMD = SQLCMD + " and tomabs.firmnumber = tomrbs.firmnumber ";
                SQLCMD = SQLCMD + " and tomabs.dbacode = tomrbs.dbacode ";

                // The branch tax activity is looked up by the branch's cbranchcode and restricted
                // to type BRSTAX.
                SQLCMD = SQLCMD + " and tomb.cbranchcode = torgact.actcode(+) ";
                SQLCMD = SQLCMD + " and tomb.firmnumber = torgact.firmnumber(+) ";
                SQLCMD = SQLCMD + " and tomb.dbacode = torgact.dbacode(+) ";
                SQLCMD = SQLCMD + " and a.tradedate between torgact.fromdate(+) and torgact.todate(+) ";
                SQLCMD = SQLCMD + " and torgact.actity = 'BRSTAX' ";

                SQLCMD = SQLCMD + " and tomact.cbranchcode = tpmdb.parcode(+) ";
                SQLCMD = SQLCMD + " and tomact.firmnumber = tpmdb.firmnumber(+) ";

                // A slab row is matched by att-branch, by call option and by premium. Example:
                // callgrp "1-3" takes characters 1 and 3, so option 2 matches, and a premium of 5
                // must lie between frmcrores and tocrores.
                SQLCMD = SQLCMD + " and tomab.branchcode = tmslab.branchcode ";
                SQLCMD = SQLCMD + " and tomab.regcode = tmslab.regcode ";
                SQLCMD = SQLCMD + " and tomab.dbacode = tmslab.dbacode ";
                SQLCMD = SQLCMD + " and (e.brkcalloption between substr(tmslab.callgrp,1,1) and substr(tmslab.callgrp,3,1)) ";
                SQLCMD = SQLCMD + " and (nvl(a.premium,0) between tmslab.frmcrores and tmslab.tocrores) ";
                SQLCMD = SQLCMD + " and tomb.firmnumber = tmslab.firmnumber ";
                SQLCMD = SQLCMD + " and tomab.firmnumber = tmslab.firmnumber ";
                SQLCMD = SQLCMD + " and tomab.dbacode = tmslab.dbacode ";
                // The slab, the branch and the current branch must all be valid on the end date,
                // and the slab must belong to the same financial year.
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between tmslab.fromdate and tmslab.todate ";
                SQLCMD = SQLCMD + " and tmslab.firmyear = a.firmyear ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between tomb.fromdate and tomb.todate ";
                SQLCMD = SQLCMD + " and n.brokeragetype in (1,2,3,4,101,102,103,104) ";
                SQLCMD = SQLCMD + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' between tomcb.fromdate and tomcb.todate ";

                // This closes the union and names it productfilterbase, the derived table the
                // outer select reads.
                SQLCMD = SQLCMD + ") productfilterbase";

                DataTable loDatatable;

                // The adapter is kept on loLdcommon so that the finally block can dispose it
                // however the method exits.
                loLdcommon.moDataadapter = new OracleDataAdapter(SQLCMD, loLdcommon.gcConn);

                loDatatable = new DataTable();

                // Fill leaves an already open connection open, which is why the connection is
                // closed explicitly after the rows are loaded.
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State==System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                SQLCMD = null;
                return loDatatable;
            }
            catch (Exception e)
            {
                // If the stack trace text matches the pattern, the digits after the first dot are
                // read as a number for the message. Otherwise the number stays 0.
                int lnLinenumber = 0;
                if (Regex.IsMatch(e.StackTrace, "[.][0-9:]{1,20}[)][8]"))
                {
                    if (Regex.Match(e.StackTrace, "[.][0-9:]{1,20}[)][8]").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf(".", 0) + 6));
                    }
                }

                // The message joins a support prefix, the exception text, the method name and the
                // number found above.
                loLdcommon.gcErrormessage = "ldclasslibrary-Software Support."
                    + e.Message + Environment.NewLine + "*** Following parameters are used in fn -->"
                    + System.Reflection.MethodBase.GetCurrentMethod().Name + " Stack trace No. -->" + lnLinenumber.ToString();

                // The statement text built so far is passed to the log, so the failing query can
                // be read there.
                loLdcommon.WriteToErrorLog("143968", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "0", SQLCMD);

                // The connection is closed before null is returned, so the caller sees the error
                // only through the null and gcErrormessage.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs on every exit, including the early returns. It disposes and clears the
                // adapter and the connection held by loLdcommon, so a new connection must be
                // assigned before the next query.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
