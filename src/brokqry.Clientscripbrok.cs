/*
 * Builds one Oracle command text by joining many fixed fragments from mpr.resmes with filter
 * strings made from the parameters and from session fields on loLdcommon, then fills and returns a
 * DataTable from it. Each filter is prepared up front in four variants, one for each place in the
 * command text where filters are inserted, and each place receives its own variant. The caller
 * must pass an open connection in loLdcommon.gcConn. On success the row count is reported in
 * gcErrormessage; on failure the method returns null and logs the error. The finally block always
 * disposes the adapter and connection and sets gcConn to null.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace brokerage
{
    public partial class brokqry : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled DataTable, or null in three cases: the connection is not open, a
        /// 32-bit process is running on a 64-bit operating system, or anything throws. The
        /// tnEntire... flags act as switches: 0 turns the matching list parameter into a filter,
        /// and any other value leaves that filter empty. tnIgnorefirmnumber picks between two firm
        /// filters instead, and tnAngleselection adds or swaps fragments in the command text.
        /// </summary>
        public DataTable getClientscripbrok(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndsettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, string tcTransactiontype, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, string tcFirmFilter, Ldcommon.ldclasslibrary loLdcommon, string tcProductfilter)
        {
            // lcStr is declared and emptied outside the try so the catch block can pass the text
            // assembled so far to the error log.
            string lcStr;
            lcStr = string.Empty;
            try
            {
                // Precondition: the connection must already be open, because this method never
                // opens it. On a closed connection it returns null with the resmes(1) text, and
                // the finally block still disposes the connection and clears gcConn.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                { loLdcommon.gcErrormessage = mpr.resmes(1); return null; }
                // Only one combination is rejected: a 64-bit operating system running a 32-bit
                // process. A 32-bit system, or any 64-bit process, passes. On rejection the
                // connection is closed before null is returned.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = mpr.resmes(153); if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null;
                    }
                }
                // Each group of four holds one variant per filter insertion point. The variants
                // differ only in the prefix and replacement fragments, so the same filter can be
                // written against each part's own fragments. Mind the numbering: the date and
                // settlement strings without a suffix and with 1, 2, 3 pair with the exchange,
                // book and firm strings without a suffix and with 2, 3, 4.
                string lcFromexch, lcFromexch2, lcFromexch3, lcFromexch4;
                string lcFrombook, lcFrombook2, lcFrombook3, lcFrombook4;
                string lcFromdate, lcFromdate1, lcFromdate2, lcFromdate3;
                string lcFromsett, lcFromsett1, lcFromsett2, lcFromsett3;
                string lcFromfirm, lcFromfirm2, lcFromfirm3, lcFromfirm4, lcZone, lcRegion;
                string lcFromsauda, lcFromsauda2;

                // When tnEntireexchange is 0, every occurrence of the resmes(1712) fragment in
                // tcExchangecode is replaced with a variant-specific fragment. The result is
                // wrapped between a prefix and resmes(1770). Any other value gives an empty
                // string, which drops out of the command text. tcExchangecode must not be null
                // when the flag is 0; otherwise Replace throws and the catch block returns null.
                lcFromexch = (tnEntireexchange == 0) ? mpr.resmes(85089) + tcExchangecode.Replace(mpr.resmes(1712), mpr.resmes(143698)) + mpr.resmes(1770) : "";
                lcFromexch2 = (tnEntireexchange == 0) ? mpr.resmes(90622) + tcExchangecode.Replace(mpr.resmes(1712), mpr.resmes(143741)) + mpr.resmes(1770) : "";
                lcFromexch3 = (tnEntireexchange == 0) ? mpr.resmes(143788) + tcExchangecode.Replace(mpr.resmes(1712), mpr.resmes(143847)) + mpr.resmes(1770) : "";
                lcFromexch4 = (tnEntireexchange == 0) ? mpr.resmes(1925) + tcExchangecode.Replace(mpr.resmes(1712), mpr.resmes(143904)) + mpr.resmes(1770) : "";

                // Book type follows the exchange rule. tnEntirebooktype 0 filters on
                // tcBooktypecode with the same separator replacement and closing fragment; any
                // other value leaves all four variants empty.
                lcFrombook = (tnEntirebooktype == 0) ? mpr.resmes(85177) + tcBooktypecode.Replace(mpr.resmes(1712), mpr.resmes(85218)) + mpr.resmes(1770) : "";
                lcFrombook2 = (tnEntirebooktype == 0) ? mpr.resmes(90718) + tcBooktypecode.Replace(mpr.resmes(1712), mpr.resmes(90763)) + mpr.resmes(1770) : "";
                lcFrombook3 = (tnEntirebooktype == 0) ? mpr.resmes(143977) + tcBooktypecode.Replace(mpr.resmes(1712), mpr.resmes(144032)) + mpr.resmes(1770) : "";
                lcFrombook4 = (tnEntirebooktype == 0) ? mpr.resmes(2317) + tcBooktypecode.Replace(mpr.resmes(1712), mpr.resmes(144085)) + mpr.resmes(1770) : "";

                lcFromdate = string.Empty;
                lcFromdate1 = string.Empty;
                lcFromdate2 = string.Empty;
                lcFromdate3 = string.Empty;
                // The comparison uses full DateTime values, so two values on the same day with
                // different times take the range branch. Equal values give one condition per
                // variant. Unequal ones give a start condition followed by an end condition. Every
                // date is formatted with resmes(8762) and closed with resmes(8783).
                if (tdStartdate == tdEnddate)
                {
                    lcFromdate = mpr.resmes(144166) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate1 = mpr.resmes(144217) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate2 = mpr.resmes(144272) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate3 = mpr.resmes(144337) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                }
                else
                {
                    lcFromdate = mpr.resmes(144420) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate = lcFromdate + mpr.resmes(144473) + tdEnddate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate1 = mpr.resmes(144534) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate1 = lcFromdate1 + mpr.resmes(144591) + tdEnddate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate2 = mpr.resmes(144656) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate2 = lcFromdate2 + mpr.resmes(144723) + tdEnddate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate3 = mpr.resmes(144798) + tdStartdate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                    lcFromdate3 = lcFromdate3 + mpr.resmes(144883) + tdEnddate.ToString(mpr.resmes(8762)) + mpr.resmes(8783);
                }

                lcFromsett = string.Empty;
                lcFromsett1 = string.Empty;
                lcFromsett2 = string.Empty;
                lcFromsett3 = string.Empty;
                // Settlement numbers are appended as plain integer text with no closing fragment.
                // Equal bounds such as 12 and 12 give the prefix followed by 12. Unequal bounds
                // such as 10 and 14 give prefix, 10, a middle fragment, 14. The fourth variant
                // uses resmes(2976) as its middle fragment.
                if (tnStartsettlement == tnEndsettlement)
                {
                    lcFromsett = mpr.resmes(85257) + tnStartsettlement.ToString();
                    lcFromsett1 = mpr.resmes(90806) + tnStartsettlement.ToString();
                    lcFromsett2 = mpr.resmes(144976) + tnStartsettlement.ToString();
                    lcFromsett3 = mpr.resmes(145031) + tnStartsettlement.ToString();
                }
                else
                {
                    lcFromsett = mpr.resmes(85294) + tnStartsettlement.ToString() + mpr.resmes(85333) + tnEndsettlement.ToString();
                    lcFromsett1 = mpr.resmes(90847) + tnStartsettlement.ToString() + mpr.resmes(90890) + tnEndsettlement.ToString();
                    lcFromsett2 = mpr.resmes(145102) + tnStartsettlement.ToString() + mpr.resmes(145155) + tnEndsettlement.ToString();
                    lcFromsett3 = mpr.resmes(145208) + tnStartsettlement.ToString() + mpr.resmes(2976) + tnEndsettlement.ToString();
                }

                // Here 0 has the opposite sense from the other flags. tnIgnorefirmnumber 0 filters
                // on the single session firm loLdcommon.gcFirmnumber, closed by resmes(344). Any
                // other value filters on the tcFirmFilter list, with the usual separator
                // replacement and resmes(1770). One of the two forms is always built.
                lcFromfirm = (tnIgnorefirmnumber == 0) ? mpr.resmes(85468) + loLdcommon.gcFirmnumber + mpr.resmes(344) : mpr.resmes(85372) + tcFirmFilter.Replace(mpr.resmes(1712), mpr.resmes(85421)) + mpr.resmes(1770);
                lcFromfirm2 = (tnIgnorefirmnumber == 0) ? mpr.resmes(91037) + loLdcommon.gcFirmnumber + mpr.resmes(344) : mpr.resmes(90933) + tcFirmFilter.Replace(mpr.resmes(1712), mpr.resmes(90986)) + mpr.resmes(1770);
                lcFromfirm3 = (tnIgnorefirmnumber == 0) ? mpr.resmes(145405) + loLdcommon.gcFirmnumber + mpr.resmes(344) : mpr.resmes(145281) + tcFirmFilter.Replace(mpr.resmes(1712), mpr.resmes(145344)) + mpr.resmes(1770);
                lcFromfirm4 = (tnIgnorefirmnumber == 0) ? mpr.resmes(3613) + loLdcommon.gcFirmnumber + mpr.resmes(344) : mpr.resmes(3457) + tcFirmFilter.Replace(mpr.resmes(1712), mpr.resmes(3536)) + mpr.resmes(1770);
                // These two fragments take no parameter. The first goes into the first part of the
                // command text and the second into the second part, each followed by resmes(2530)
                // and the branch filter.
                lcFromsauda = mpr.resmes(145466);
                lcFromsauda2 = mpr.resmes(91088);

                //Product filter
                string lccond = string.Empty;
                // The product filter is built only when tcProductfilter is neither null nor empty;
                // otherwise all four variants stay empty. It closes with resmes(8652) rather than
                // the resmes(1770) used by the other list filters. The variables start empty, so
                // appending to them is the same as assigning.
                string lccond2 = string.Empty;
                string lccond3 = string.Empty;
                string lccond4 = string.Empty;
                if (!string.IsNullOrEmpty(tcProductfilter))
                {
                    lccond = lccond + mpr.resmes(145585) + tcProductfilter.Replace(mpr.resmes(1712), mpr.resmes(90265)) + mpr.resmes(8652);
                    lccond2 = lccond2 + mpr.resmes(145636) + tcProductfilter.Replace(mpr.resmes(1712), mpr.resmes(95373)) + mpr.resmes(8652);
                    lccond3 = lccond3 + mpr.resmes(145691) + tcProductfilter.Replace(mpr.resmes(1712), mpr.resmes(145756)) + mpr.resmes(8652);
                    lccond4 = lccond4 + mpr.resmes(8498) + tcProductfilter.Replace(mpr.resmes(1712), mpr.resmes(8577)) + mpr.resmes(8652);
                }

                // The four wfcond variants restrict rows according to the branch setup held in
                // loLdcommon. lcSubhocond adds a further restriction used only in the last part of
                // the command text. All stay empty unless the branch id checks below pass.
                String wfcond = "";
                String wfcond2 = "";
                String wfcond3 = "";
                String wfcond4 = "";
                string lcSubhocond = "";

                // Substring(0, 1) needs gcBranchid to have at least one character; an empty or
                // null id throws, and the catch block returns null. Only ids whose first character
                // equals resmes(274), and which are not exactly resmes(277), get a branch
                // restriction.
                if (loLdcommon.gcBranchid.Substring(0, 1) == mpr.resmes(274))
                {
                    if (loLdcommon.gcBranchid != mpr.resmes(277))
                    {
                        // gnSubho equal to 1 uses the list in gaSubbranchho. Any other value
                        // restricts to the single loLdcommon.gcBranchcode in the else branch.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i;
                            // A list longer than 75 entries (76 or more) is not enumerated unless
                            // gnIndividuallogin is 1. Each variant then gets a fixed fragment plus
                            // the firm number and user id, joined by resmes(1035), resmes(1108),
                            // resmes(344) and resmes(1169). The list entries themselves are not
                            // written into the command text. Exactly 75 entries still take the
                            // enumeration branch.
                            if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                            {
                                wfcond = mpr.resmes(145901);
                                wfcond = wfcond + mpr.resmes(1035) + loLdcommon.gcFirmnumber + mpr.resmes(1108) + loLdcommon.gcUserid + mpr.resmes(344);
                                wfcond = wfcond + mpr.resmes(1169);
                                wfcond2 = mpr.resmes(91313);
                                wfcond2 = wfcond2 + mpr.resmes(1035) + loLdcommon.gcFirmnumber + mpr.resmes(1108) + loLdcommon.gcUserid + mpr.resmes(344);
                                wfcond2 = wfcond2 + mpr.resmes(1169);
                                wfcond3 = mpr.resmes(146073);
                                wfcond3 = wfcond3 + mpr.resmes(1035) + loLdcommon.gcFirmnumber + mpr.resmes(1108) + loLdcommon.gcUserid + mpr.resmes(344);
                                wfcond3 = wfcond3 + mpr.resmes(1169);
                                wfcond4 = mpr.resmes(146267);
                                wfcond4 = wfcond4 + mpr.resmes(1035) + loLdcommon.gcFirmnumber + mpr.resmes(1108) + loLdcommon.gcUserid + mpr.resmes(344);
                                wfcond4 = wfcond4 + mpr.resmes(1169);
                            }
                            else
                            {
                                // Enumeration opens every variant with resmes(288), then appends
                                // one prefixed entry per array element, each closed by
                                // resmes(344).
                                wfcond = mpr.resmes(288);
                                wfcond2 = mpr.resmes(288);
                                wfcond3 = mpr.resmes(288);
                                wfcond4 = mpr.resmes(288);
                                // After each entry, the next element decides what follows. A
                                // non-blank next element adds resmes(471) and the loop continues;
                                // a blank one adds resmes(480) and stops. The last element also
                                // adds resmes(480). For A, B, blank, C the loop writes A, joiner,
                                // B, closer and never reaches C. The current element is not
                                // checked, so a blank first element is still written. An empty
                                // array leaves only the opening fragment, with no closer.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    wfcond = wfcond + mpr.resmes(145817) + loLdcommon.gaSubbranchho[i] + mpr.resmes(344);
                                    wfcond2 = wfcond2 + mpr.resmes(91278) + loLdcommon.gaSubbranchho[i] + mpr.resmes(344);
                                    wfcond3 = wfcond3 + mpr.resmes(145848) + loLdcommon.gaSubbranchho[i] + mpr.resmes(344);
                                    wfcond4 = wfcond4 + mpr.resmes(410) + loLdcommon.gaSubbranchho[i] + mpr.resmes(344);
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            wfcond = wfcond + mpr.resmes(471);
                                            wfcond2 = wfcond2 + mpr.resmes(471);
                                            wfcond3 = wfcond3 + mpr.resmes(471);
                                            wfcond4 = wfcond4 + mpr.resmes(471);
                                        }
                                        else
                                        {
                                            wfcond = wfcond + mpr.resmes(480);
                                            wfcond2 = wfcond2 + mpr.resmes(480);
                                            wfcond3 = wfcond3 + mpr.resmes(480);
                                            wfcond4 = wfcond4 + mpr.resmes(480);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        wfcond = wfcond + mpr.resmes(480);
                                        wfcond2 = wfcond2 + mpr.resmes(480);
                                        wfcond3 = wfcond3 + mpr.resmes(480);
                                        wfcond4 = wfcond4 + mpr.resmes(480);
                                    }
                                }

                                // The sub-branch code filter is built only in this enumeration
                                // branch, and only when at least one of the eight filter flags is
                                // 1. Whenever the long-list branch or the single-branch branch
                                // runs instead, it stays empty.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    // The opening fragment is appended to the still-empty
                                    // lcSubhocond, so this list starts exactly like the wfcond
                                    // lists.
                                    lcSubhocond = lcSubhocond + mpr.resmes(288);

                                    // The fragment for each code comes from the first flag set,
                                    // checked in this order: family, sub-family, dealer, current
                                    // dealer, cross dealer, team leader, introducer. The outer
                                    // check guarantees one of the eight flags is 1, so the final
                                    // else runs only when the relationship flag is the only one
                                    // set. With several flags set, only the earliest in this order
                                    // takes effect.
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(483) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(516) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(555) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(596) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // The cross-dealer form writes the same code twice:
                                            // resmes(555), the dealer prefix, comes before the
                                            // first copy, and resmes(645) sits between the copies.
                                            lcSubhocond = lcSubhocond + mpr.resmes(555) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(645) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(702) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(745) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }
                                        else
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(796) + loLdcommon.gaSubbranchcode[i] + mpr.resmes(344);
                                        }

                                        // This uses the same rule as the gaSubbranchho loop. A
                                        // blank next code closes the list with resmes(480) and
                                        // ends the loop, so any later codes are ignored.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcSubhocond = lcSubhocond + mpr.resmes(471);
                                            }
                                            else
                                            {
                                                lcSubhocond = lcSubhocond + mpr.resmes(480);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcSubhocond = lcSubhocond + mpr.resmes(480);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With gnSubho other than 1, every variant restricts to the single
                            // code in loLdcommon.gcBranchcode, closed by resmes(344).
                            wfcond = mpr.resmes(146469) + loLdcommon.gcBranchcode + mpr.resmes(344);

                            wfcond2 = mpr.resmes(91489) + loLdcommon.gcBranchcode + mpr.resmes(344);

                            wfcond3 = mpr.resmes(146508) + loLdcommon.gcBranchcode + mpr.resmes(344);

                            wfcond4 = mpr.resmes(1576) + loLdcommon.gcBranchcode + mpr.resmes(344);
                        }
                    }
                }

                // lcBranchfilter starts empty and is filled only when tnEntirebranch is 0.
                string lcBranchfilter = string.Empty;
                string lcBrokcond = string.Empty;

                lcZone = string.Empty;
                lcRegion = string.Empty;

                // Zone and region follow the same rule, where 0 turns the filter on. They exist in
                // one form only and enter the command text just once, in its last part.
                if (tnEntireZone == 0)
                {
                    lcZone = mpr.resmes(3690) + tcZonefilter.Replace(mpr.resmes(1712), mpr.resmes(3751)) + mpr.resmes(1770);
                }
                if (tnEntireregion == 0)
                {
                    lcRegion = mpr.resmes(3810) + tcRegionfilter.Replace(mpr.resmes(1712), mpr.resmes(3873)) + mpr.resmes(1770);
                }

                // This first branch filter is used by the first part of the command text. The same
                // variable is rebuilt with another prefix and replacement after each use and
                // before the next. Moving a part, or one of the rebuilds, changes which form each
                // part receives. With tnEntirebranch other than 0 it stays empty for every part.
                if (tnEntirebranch == 0)
                {
                    lcBranchfilter = mpr.resmes(146569) + tcBranchfilter.Replace(mpr.resmes(1712), mpr.resmes(89578)) + mpr.resmes(1770);
                }

                string brokslabConCatStr;
                brokslabConCatStr = "";

                // Assembly starts here and runs strictly in order. tnAngleselection works as two
                // independent switches. Values 3 and 4 add extra fragments at fixed points, and
                // values 1 and 3 pick one fragment of a pair over the other. So 1 sets only the
                // second switch, 3 sets both, 4 sets only the first, and 2 or any other value sets
                // neither.
                lcStr = lcStr + mpr.resmes(146608);
                lcStr = lcStr + mpr.resmes(146649);
                lcStr = lcStr + mpr.resmes(146728);
                lcStr = lcStr + mpr.resmes(146809);
                lcStr = lcStr + mpr.resmes(146888);
                // Values 3 and 4 add one fragment here; the same switch recurs at later points,
                // each time with a different fragment.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(146963);
                }
                // From here up to the first filter insertion the text is fixed apart from the
                // angle switch, with several short fragment groups recurring that differ in one
                // member.
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(147061);
                lcStr = lcStr + mpr.resmes(147243);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147338);
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(147401);
                lcStr = lcStr + mpr.resmes(147243);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147583);
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(147646);
                lcStr = lcStr + mpr.resmes(147243);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147784);
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(147061);
                lcStr = lcStr + mpr.resmes(147243);
                lcStr = lcStr + mpr.resmes(147401);
                lcStr = lcStr + mpr.resmes(147843);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147944);
                lcStr = lcStr + mpr.resmes(148007);
                lcStr = lcStr + mpr.resmes(148042);
                lcStr = lcStr + mpr.resmes(148178);
                lcStr = lcStr + mpr.resmes(119095);
                lcStr = lcStr + mpr.resmes(148314);
                lcStr = lcStr + mpr.resmes(148448);
                lcStr = lcStr + mpr.resmes(148584);
                lcStr = lcStr + mpr.resmes(148720);
                lcStr = lcStr + mpr.resmes(148805);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(148939);
                lcStr = lcStr + mpr.resmes(149046);
                lcStr = lcStr + mpr.resmes(149107);
                lcStr = lcStr + mpr.resmes(149162);
                // This is the first filter insertion point. The filter strings are concatenated
                // with nothing between them, so any joining text lies in the fragments themselves,
                // and an empty filter simply disappears. The order is date, exchange, product,
                // book type, settlement, firm, branch restriction.
                lcStr = lcStr + mpr.resmes(149197) + lcFromdate + lcFromexch + lccond;
                lcStr = lcStr + lcFrombook + lcFromsett + lcFromfirm + wfcond;
                lcStr = lcStr + brokslabConCatStr + mpr.resmes(149220);
                lcStr = lcStr + mpr.resmes(149315) + lcBrokcond;
                lcStr = lcStr + mpr.resmes(149410);
                // resmes(2530) is appended even when the branch filter after it is empty.
                lcStr = lcStr + mpr.resmes(149479) + lcFromsauda + mpr.resmes(2530) + lcBranchfilter;
                lcStr = lcStr + mpr.resmes(116645);
                lcStr = lcStr + mpr.resmes(121721);
                lcStr = lcStr + mpr.resmes(121674);
                // The first angle switch adds its fragment here, in the first part's closing text.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(149528);
                }
                lcStr = lcStr + mpr.resmes(149567);
                lcStr = lcStr + mpr.resmes(118083);
                // The branch filter is rebuilt in its second form now that the first part has used
                // the first one.
                if (tnEntirebranch == 0)
                {
                    lcBranchfilter = mpr.resmes(149612) + tcBranchfilter.Replace(mpr.resmes(1712), mpr.resmes(95475)) + mpr.resmes(1770);
                }
                lcStr = lcStr + mpr.resmes(149655);
                lcStr = lcStr + mpr.resmes(149712);
                lcStr = lcStr + mpr.resmes(149797);
                lcStr = lcStr + mpr.resmes(149880);
                // The switch for values 3 and 4 applies again, in the text that leads into the
                // second part.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(149959);
                }
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(150028);
                lcStr = lcStr + mpr.resmes(150222);
                lcStr = lcStr + mpr.resmes(105657);
                lcStr = lcStr + mpr.resmes(150299);
                // Values 1 and 3 choose resmes(150491) over resmes(150410) here and in the next
                // choice, and resmes(150674) over resmes(150643) in the third. The same three
                // choices recur in five blocks, this one included. All five therefore agree for a
                // given tnAngleselection.
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(150532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(107532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150674) : mpr.resmes(150643));
                lcStr = lcStr + mpr.resmes(150745);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147338);
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(150792);
                lcStr = lcStr + mpr.resmes(150222);
                lcStr = lcStr + mpr.resmes(105657);
                lcStr = lcStr + mpr.resmes(150299);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(150532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(107532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150674) : mpr.resmes(150643));
                lcStr = lcStr + mpr.resmes(150745);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147583);
                lcStr = lcStr + mpr.resmes(147028);
                lcStr = lcStr + mpr.resmes(150986);
                lcStr = lcStr + mpr.resmes(150222);
                lcStr = lcStr + mpr.resmes(105657);
                lcStr = lcStr + mpr.resmes(150299);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(150532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(107532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150674) : mpr.resmes(150643));
                lcStr = lcStr + mpr.resmes(150745);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(147784);
                lcStr = lcStr + mpr.resmes(148007);
                lcStr = lcStr + mpr.resmes(150028);
                lcStr = lcStr + mpr.resmes(150222);
                lcStr = lcStr + mpr.resmes(105657);
                lcStr = lcStr + mpr.resmes(150299);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(150532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(107532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150674) : mpr.resmes(150643));
                lcStr = lcStr + mpr.resmes(150745);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(151132);
                lcStr = lcStr + mpr.resmes(150792);
                lcStr = lcStr + mpr.resmes(150222);
                lcStr = lcStr + mpr.resmes(105657);
                lcStr = lcStr + mpr.resmes(150299);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(150532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150491) : mpr.resmes(150410));
                lcStr = lcStr + mpr.resmes(107532);
                lcStr = lcStr + ((tnAngleselection == 1 || tnAngleselection == 3) ? mpr.resmes(150674) : mpr.resmes(150643));
                lcStr = lcStr + mpr.resmes(150745);
                lcStr = lcStr + mpr.resmes(102624);
                lcStr = lcStr + mpr.resmes(102663);
                lcStr = lcStr + mpr.resmes(151177);
                lcStr = lcStr + mpr.resmes(151242);
                lcStr = lcStr + mpr.resmes(151279);
                lcStr = lcStr + mpr.resmes(151473);
                lcStr = lcStr + mpr.resmes(151578);
                lcStr = lcStr + mpr.resmes(151780);
                lcStr = lcStr + mpr.resmes(151984);
                lcStr = lcStr + mpr.resmes(152184);
                lcStr = lcStr + mpr.resmes(151473);
                lcStr = lcStr + mpr.resmes(152378);
                lcStr = lcStr + mpr.resmes(152580);
                lcStr = lcStr + mpr.resmes(152784);
                lcStr = lcStr + mpr.resmes(103304);
                lcStr = lcStr + mpr.resmes(103345);
                lcStr = lcStr + mpr.resmes(152984);
                lcStr = lcStr + mpr.resmes(149046);
                lcStr = lcStr + mpr.resmes(149107);
                lcStr = lcStr + mpr.resmes(94667);
                // This is the second filter insertion point, using the second variants; the date
                // and settlement strings ending in 1 match the exchange, book and firm strings
                // ending in 2. It opens with resmes(153099), where the other three insertion
                // points use resmes(149197).
                lcStr = lcStr + mpr.resmes(153099) + lcFromdate1 + lcFromexch2 + lccond2;
                lcStr = lcStr + lcFrombook2 + lcFromsett1 + lcFromfirm2 + wfcond2;
                lcStr = lcStr + mpr.resmes(153114);
                lcStr = lcStr + mpr.resmes(153225);
                // The second fixed fragment and the second form of the branch filter enter here,
                // joined by resmes(2530).
                lcStr = lcStr + mpr.resmes(153330) + lcFromsauda2 + mpr.resmes(2530) + lcBranchfilter;
                lcStr = lcStr + mpr.resmes(153395);
                lcStr = lcStr + mpr.resmes(95518);
                lcStr = lcStr + mpr.resmes(153470);
                lcStr = lcStr + mpr.resmes(95537);
                // The switch for values 3 and 4 adds its fragment in the second part's closing
                // text.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(95586);
                }
                lcStr = lcStr + mpr.resmes(153523);
                lcStr = lcStr + mpr.resmes(118083);
                // The third form of the branch filter is built only after the second part has
                // consumed its own.
                if (tnEntirebranch == 0)
                {
                    lcBranchfilter = mpr.resmes(153570) + tcBranchfilter.Replace(mpr.resmes(1712), mpr.resmes(153631)) + mpr.resmes(1770);
                }
                lcStr = lcStr + mpr.resmes(122366);
                lcStr = lcStr + mpr.resmes(153692);
                lcStr = lcStr + mpr.resmes(153787);
                lcStr = lcStr + mpr.resmes(153880);
                // The same switch applies again in the text leading into the third part.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(153969);
                }
                lcStr = lcStr + mpr.resmes(154048);
                lcStr = lcStr + mpr.resmes(154097);
                lcStr = lcStr + mpr.resmes(154146);
                lcStr = lcStr + mpr.resmes(154191);
                lcStr = lcStr + mpr.resmes(154240);
                lcStr = lcStr + mpr.resmes(149046);
                lcStr = lcStr + mpr.resmes(154287);
                lcStr = lcStr + mpr.resmes(154382);
                // This is the third insertion point. It uses the date and settlement strings
                // ending in 2 and the exchange, product, book, firm and branch strings ending in
                // 3.
                lcStr = lcStr + mpr.resmes(149197) + lcFromdate2 + lcFromexch3 + lccond3;
                lcStr = lcStr + lcFrombook3 + lcFromsett2 + lcFromfirm3 + wfcond3;
                // In the third and fourth parts the branch filter follows resmes(154445), not a
                // fixed fragment plus separator as in the first two parts.
                lcStr = lcStr + mpr.resmes(154445) + lcBranchfilter;
                lcStr = lcStr + mpr.resmes(116645);
                lcStr = lcStr + mpr.resmes(154462);
                lcStr = lcStr + mpr.resmes(154527);
                // The switch for values 3 and 4 adds its fragment in the third part's closing
                // text.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(154588);
                }
                lcStr = lcStr + mpr.resmes(154641);
                lcStr = lcStr + mpr.resmes(118083);
                // The fourth form of the branch filter is built after the third part has used its
                // own.
                if (tnEntirebranch == 0)
                {
                    lcBranchfilter = mpr.resmes(154700) + tcBranchfilter.Replace(mpr.resmes(1712), mpr.resmes(4005)) + mpr.resmes(1770);
                }
                lcStr = lcStr + mpr.resmes(122366);
                lcStr = lcStr + mpr.resmes(154769);
                lcStr = lcStr + mpr.resmes(154880);
                lcStr = lcStr + mpr.resmes(154993);
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(155100);
                }
                // These five fragments repeat the run before the third part exactly, so a change
                // to one run usually means a matching change to the other.
                lcStr = lcStr + mpr.resmes(154048);
                lcStr = lcStr + mpr.resmes(154097);
                lcStr = lcStr + mpr.resmes(154146);
                lcStr = lcStr + mpr.resmes(154191);
                lcStr = lcStr + mpr.resmes(154240);
                lcStr = lcStr + mpr.resmes(155195);
                lcStr = lcStr + mpr.resmes(155314);
                lcStr = lcStr + mpr.resmes(155355);
                // This is the fourth and last filter insertion point, using the last variant of
                // every filter.
                lcStr = lcStr + mpr.resmes(149197) + lcFromdate3 + lcFromexch4 + lccond4;
                lcStr = lcStr + lcFrombook4 + lcFromsett3 + lcFromfirm4 + wfcond4;
                lcStr = lcStr + mpr.resmes(154445) + lcBranchfilter;
                lcStr = lcStr + mpr.resmes(116645);
                lcStr = lcStr + mpr.resmes(155446);
                lcStr = lcStr + mpr.resmes(155527);
                // The switch for values 3 and 4 adds its fragment in the fourth part's closing
                // text.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(83948);
                }
                lcStr = lcStr + mpr.resmes(155608);
                lcStr = lcStr + mpr.resmes(62553);
                lcStr = lcStr + mpr.resmes(155685);
                lcStr = lcStr + mpr.resmes(155784);
                lcStr = lcStr + mpr.resmes(155875);
                lcStr = lcStr + mpr.resmes(155960);
                lcStr = lcStr + mpr.resmes(156045);
                lcStr = lcStr + mpr.resmes(156136);
                lcStr = lcStr + mpr.resmes(156231);
                lcStr = lcStr + mpr.resmes(156320);
                lcStr = lcStr + mpr.resmes(156413);
                lcStr = lcStr + mpr.resmes(156516);
                lcStr = lcStr + mpr.resmes(156627);
                lcStr = lcStr + mpr.resmes(156746);
                lcStr = lcStr + mpr.resmes(156837);
                lcStr = lcStr + mpr.resmes(156962);
                lcStr = lcStr + mpr.resmes(157087);
                lcStr = lcStr + mpr.resmes(157219);
                lcStr = lcStr + mpr.resmes(157312);
                lcStr = lcStr + mpr.resmes(157409);
                lcStr = lcStr + mpr.resmes(157506);
                lcStr = lcStr + mpr.resmes(157601);
                lcStr = lcStr + mpr.resmes(157696);
                // From here to the zone insertion the text is fixed, apart from this switch for
                // values 3 and 4.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(157787);
                }
                lcStr = lcStr + mpr.resmes(157866);
                lcStr = lcStr + mpr.resmes(157955);
                lcStr = lcStr + mpr.resmes(158064);
                lcStr = lcStr + mpr.resmes(158165);
                lcStr = lcStr + mpr.resmes(158266);
                lcStr = lcStr + mpr.resmes(158359);
                lcStr = lcStr + mpr.resmes(158460);
                lcStr = lcStr + mpr.resmes(158557);
                // resmes(123568), resmes(124180) and resmes(158921) recur several times between
                // here and the zone insertion, around varying fragments.
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(158660);
                lcStr = lcStr + mpr.resmes(158757);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(158956);
                lcStr = lcStr + mpr.resmes(159001);
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(158660);
                lcStr = lcStr + mpr.resmes(159189);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(159437);
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(159488);
                lcStr = lcStr + mpr.resmes(159700);
                lcStr = lcStr + mpr.resmes(160034);
                lcStr = lcStr + mpr.resmes(160113);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(160162);
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(160215);
                lcStr = lcStr + mpr.resmes(160340);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(160532);
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(160581);
                lcStr = lcStr + mpr.resmes(160708);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(160904);
                lcStr = lcStr + mpr.resmes(123568);
                lcStr = lcStr + mpr.resmes(160961);
                lcStr = lcStr + mpr.resmes(161173);
                lcStr = lcStr + mpr.resmes(161355);
                lcStr = lcStr + mpr.resmes(124180);
                lcStr = lcStr + mpr.resmes(158921);
                lcStr = lcStr + mpr.resmes(160162);
                lcStr = lcStr + mpr.resmes(161581);
                lcStr = lcStr + mpr.resmes(161678);
                lcStr = lcStr + mpr.resmes(161765);
                lcStr = lcStr + mpr.resmes(139869);
                lcStr = lcStr + mpr.resmes(161826);
                lcStr = lcStr + mpr.resmes(161933);
                lcStr = lcStr + mpr.resmes(142466);
                lcStr = lcStr + mpr.resmes(142529);
                lcStr = lcStr + mpr.resmes(142624);
                lcStr = lcStr + mpr.resmes(142711);
                lcStr = lcStr + mpr.resmes(41493);
                lcStr = lcStr + mpr.resmes(41608);
                lcStr = lcStr + mpr.resmes(142810);
                lcStr = lcStr + mpr.resmes(41812);
                lcStr = lcStr + mpr.resmes(41946);
                lcStr = lcStr + mpr.resmes(162038);
                lcStr = lcStr + mpr.resmes(162105);
                lcStr = lcStr + mpr.resmes(162214);
                lcStr = lcStr + mpr.resmes(141735);
                lcStr = lcStr + mpr.resmes(162317);
                lcStr = lcStr + mpr.resmes(162453);
                lcStr = lcStr + mpr.resmes(162587);
                lcStr = lcStr + mpr.resmes(162648);
                lcStr = lcStr + mpr.resmes(162747);
                lcStr = lcStr + mpr.resmes(162842);
                lcStr = lcStr + mpr.resmes(162931);
                lcStr = lcStr + mpr.resmes(163058);
                lcStr = lcStr + mpr.resmes(163173);
                lcStr = lcStr + mpr.resmes(163270);
                lcStr = lcStr + mpr.resmes(163416);
                lcStr = lcStr + mpr.resmes(163535);
                lcStr = lcStr + mpr.resmes(163624);
                lcStr = lcStr + mpr.resmes(163754);
                lcStr = lcStr + mpr.resmes(163869);
                // Zone, region and the sub-branch code filter enter here and nowhere else. A
                // resmes(2530) separator follows zone and another follows region, and both are
                // appended even when those filters are empty. lcSubhocond is empty unless the
                // enumeration branch ran with one of the eight filter flags set.
                lcStr = lcStr + lcZone + mpr.resmes(2530) + lcRegion + mpr.resmes(2530) + lcSubhocond;
                lcStr = lcStr + mpr.resmes(116645);
                lcStr = lcStr + mpr.resmes(163894);
                // This is the last switch for values 3 and 4; the fragments after it do not depend
                // on any parameter.
                if (tnAngleselection == 3 || tnAngleselection == 4)
                {
                    lcStr = lcStr + mpr.resmes(163961);
                }
                lcStr = lcStr + mpr.resmes(164014);
                lcStr = lcStr + mpr.resmes(164075);
                lcStr = lcStr + mpr.resmes(164090);
                lcStr = lcStr + mpr.resmes(164173);
                lcStr = lcStr + mpr.resmes(164256);
                lcStr = lcStr + mpr.resmes(164335);
                lcStr = lcStr + mpr.resmes(164418);
                lcStr = lcStr + mpr.resmes(164493);

                // The adapter is kept on loLdcommon.moDataadapter so the finally block can dispose
                // it on every path. The command text is used exactly as assembled, with no bound
                // parameters.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcStr, loLdcommon.gcConn);
                DataTable loDatatable = new DataTable();
                // Fill uses the connection that is already open and leaves it open, which is why
                // the code closes it below. A query with no rows still returns an empty DataTable
                // rather than null.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds resmes(143586) followed by the row count; for 25
                // rows that is the fragment followed by 25. Callers read this field after both
                // outcomes.
                loLdcommon.gcErrormessage = mpr.resmes(143586) + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                lcStr = null;
                return loDatatable;
            }
            catch (Exception exc)
            {
                // i stays 0 unless the stack trace matches the resmes(143593) pattern at a
                // position after its start; a match at position 0 counts as no match. When a match
                // counts, the number is read from the text starting six characters after where
                // resmes(143604) begins, up to the end of the trace.
                int i = 0;

                if (Regex.IsMatch(exc.StackTrace, mpr.resmes(143593)))
                {
                    if (Regex.Match(exc.StackTrace, mpr.resmes(143593)).Index > 0)
                    {
                        i = Convert.ToInt32(exc.StackTrace.Substring(exc.StackTrace.IndexOf(mpr.resmes(143604), 0) + 6));
                    }
                }
                // The message combines resmes(143617), the exception text, a new line, the current
                // method's name obtained through reflection, and i.
                loLdcommon.gcErrormessage = mpr.resmes(143617) + exc.Message + Environment.NewLine + mpr.resmes(143664) + System.Reflection.MethodBase.GetCurrentMethod().Name + mpr.resmes(143683) + i.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                // The log receives the stack trace, the composed message, the firm number, the
                // user id joined directly to the login IP address, and lcStr. lcStr grows step by
                // step, so it holds only the text built before the failure, or the full text when
                // Fill failed.
                loLdcommon.WriteToErrorLog(mpr.resmes(164564), exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcStr);
                return null;
            }
            finally
            {
                // This runs after every return, the early ones included. It disposes the adapter
                // when one was created, then disposes the connection and sets gcConn to null. A
                // caller must put a new open connection in loLdcommon.gcConn before calling this
                // method again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
