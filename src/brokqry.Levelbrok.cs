/*
 * Builds one large Oracle SQL statement for a brokerage summary report and returns its rows as a
 * DataTable, or null with the reason in gcErrormessage. Sqltext turns integer keys into query text
 * fetched from the resource set. Levelbrok calls it many times, placing filter clauses between the
 * pieces. The filters come from the caller's arguments and from session settings on the
 * ldclasslibrary object. That object carries the shared state: the open connection gcConn, the
 * adapter moDataadapter and the error message. Its connection must be open before the call, and on
 * return it has been disposed and gcConn set to null.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;



namespace brokerage
{
	/// <summary>
	/// This class is for Broker related reports
	/// </summary>
    public partial class brokqry : BLL.BllDisposable
	{
		#region "Private variables"
			
		#endregion
		#region "Private functions/sub"
		/// <summary>
		/// Joins the query text parts stored in the resources, in the given order
		/// </summary>
		private string Sqltext(params int[] tnParts)
		{
			// Each key n is read as resource "brokqry_" + n, so Sqltext(8762) reads
			// "brokqry_8762". Pieces are joined in argument order and keys may repeat, which lets
			// one piece appear several times. With no arguments the result is the empty string.
			string lcText = String.Empty;
			foreach (int lnPart in tnParts)
			{
				lcText += goRes.GetString("brokqry_" + lnPart.ToString());
			}
			return lcText;
		}
		#endregion
		#region "Public functions/sub"
		/// <summary>
		/// To get brokerage summary for a particular exchangecode
		/// </summary>
		public DataTable Levelbrok(int tnEntireexchange, string tcExchangecode,
			int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate,
			int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring,
			string tcTransactiontype, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, 
			int tnEntirebranch, string tcBranchfilter, string tcFirmFilter, ldclasslibrary loLdcommon)
		{
			// Declared outside the try so the catch block can pass the partly built query to the
			// error log.
			string cSqlstr = String.Empty;	
			try
			{
				DataTable loDatatable=null;
				// The connection must already be open. Otherwise only a message is set and null
				// returned, though the finally block still disposes the connection.
				if (loLdcommon.gcConn.State !=  System.Data.ConnectionState.Open)
				{
						
					loLdcommon.gcErrormessage=goRes.GetString("brokqry_1");
					return null;
				}
				// A 32-bit process on a 64-bit OS is refused: message set, connection closed, null
				// returned.
				if (Environment.Is64BitOperatingSystem)
				{
					if (!Environment.Is64BitProcess)
					{
						loLdcommon.gcErrormessage=goRes.GetString("brokqry_3");
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}

				// Every filter starts empty, so a filter whose condition is not met adds nothing
				// to the query.
				string lcSubbranch = String.Empty;
				string lcExchangefilter = String.Empty;
				string lcBooktypefilter = String.Empty;
				string lcSettlementfilter = String.Empty;
				string lcFirmfilter= String.Empty;
				string lcTransactiontype = String.Empty;
				lcSubbranch = "";
				string lcPartyfilter =string.Empty;
				// Branch and party restrictions are built only when the first character of
				// gcBranchid equals resource brokqry_4 and gcBranchid is not "0". An empty
				// gcBranchid makes Substring throw, which ends in the catch block and a null
				// result.
				if ((loLdcommon.gcBranchid.Substring(0,1)== goRes.GetString("brokqry_4")))
				{
					if ((loLdcommon.gcBranchid != "0" ))
					{
						if ((loLdcommon.gnSubho == 1))
						{
							int lnCount;
							lnCount = 1;
							if (((loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)))
							{
								lcSubbranch = goRes.GetString("brokqry_5");
								lnCount = 0;
								// Opens with brokqry_5 and wraps each code in brokqry_6 and
								// brokqry_7. Codes are separated by brokqry_8 and the list is
								// closed by brokqry_9. It stops at the first blank entry that
								// follows a code. For {"A","B",""} it emits A, a separator, B,
								// then the close, and breaks; the blank entry is never emitted. An
								// empty array leaves only the opening piece with no close.
								for (;;)
								{
									if (lnCount > (loLdcommon.gaSubbranchho.Length - 1))
										break;

									lcSubbranch = lcSubbranch + goRes.GetString("brokqry_6")+loLdcommon.gaSubbranchho[lnCount] + goRes.GetString("brokqry_7");
									if ((lnCount + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
									{
										if (loLdcommon.gaSubbranchho[lnCount + 1].Trim() != string.Empty)
										{
											lcSubbranch = lcSubbranch + goRes.GetString("brokqry_8");
										}
										else
										{
											lcSubbranch = lcSubbranch + goRes.GetString("brokqry_9");
											break;
										}
									}
									else
									{
										lcSubbranch = lcSubbranch + goRes.GetString("brokqry_9");
									}
									lnCount = lnCount + 1;
								}

								// A party filter is added only when at least one of these eight
								// flags is 1. It lists gaSubbranchcode rather than gaSubbranchho.
								if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || (loLdcommon.gnIntroducerfilter == 1)
									|| loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1))
								{
									lnCount = 0;
									lcPartyfilter += goRes.GetString("brokqry_5");
									lnCount = 0;
									// Same loop shape as the sub-branch list. For each code, the
									// piece comes from the first set flag in this order: family,
									// sub-family, dealer, current dealer, cross dealer, team
									// leader, introducer. Otherwise brokqry_17 is used, which is
									// reached only when the relationship flag is the one set.
									for (;;)
									{
										if (lnCount > (loLdcommon.gaSubbranchcode.Length - 1))
											break;
										if ((loLdcommon.gnFamilyfilter == 1))
										{
											lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_10")+loLdcommon.gaSubbranchcode[lnCount] + goRes.GetString("brokqry_7");
										}
										else
										{
											if ((loLdcommon.gnSubFamilyfilter == 1))
											{
												lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_11") +loLdcommon.gaSubbranchcode[lnCount] + 
													goRes.GetString("brokqry_7");
											}
											else
											{
												if ((loLdcommon.gnDealerfilter == 1))
												{
													lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_12") +loLdcommon.gaSubbranchcode[lnCount] + 
														goRes.GetString("brokqry_7");
												}
												else
												{
													if ((loLdcommon.gnCurDealerfilter == 1))
													{
														lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_13") +loLdcommon.gaSubbranchcode[lnCount] + 
															goRes.GetString("brokqry_7");
													}
													else
													{
														if ((loLdcommon.gnCrossdealerfilter == 1))
														{
															// Cross dealer emits the dealer piece with the code,
															// then brokqry_14 and the same code again.
															lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_12") +loLdcommon.gaSubbranchcode[lnCount] 
																+ goRes.GetString("brokqry_14") + loLdcommon.gaSubbranchcode[lnCount] + goRes.GetString("brokqry_7");
														}
														else
														{
															if ((loLdcommon.gnTeamleaderfilter == 1))
															{
																lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_15") +loLdcommon.gaSubbranchcode[lnCount] + 
																	goRes.GetString("brokqry_7");
															}
															else
															{
																if ((loLdcommon.gnIntroducerfilter == 1))
																{
																	lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_16") +loLdcommon.gaSubbranchcode[lnCount] 
																		+ goRes.GetString("brokqry_7");
																}
																else
																{
																	lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_17") +loLdcommon.gaSubbranchcode[lnCount] 
																		+ goRes.GetString("brokqry_7");
																}
															}
														}
													}
												}
											}
										}
										if ((lnCount + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
										{
											if (loLdcommon.gaSubbranchcode[lnCount + 1].Trim() != string.Empty)
											{
												lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_8");
											}
											else
											{
												lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_9");
												break;
											}
										}
										else
										{
											lcPartyfilter = lcPartyfilter + goRes.GetString("brokqry_9");
										}
										lnCount = lnCount + 1;
									}
								}
							}
							else
							{
								lcSubbranch = goRes.GetString("brokqry_18");
								lcSubbranch = lcSubbranch + goRes.GetString("brokqry_19") +loLdcommon.gcFirmnumber + goRes.GetString("brokqry_20") +loLdcommon.gcUserid + goRes.GetString("brokqry_7");
								lcSubbranch = lcSubbranch + goRes.GetString("brokqry_21");
							}
						}
						else
						{
							lcSubbranch = goRes.GetString("brokqry_22") +loLdcommon.gcBranchcode + goRes.GetString("brokqry_7") ;
						}
					}
				}
                // Single quotes are doubled and '*' becomes the LIKE wildcard '%'. For example,
                // NS* gives LIKE 'NS%'.
                if (!String.IsNullOrWhiteSpace(tcExchangecode))
                {
                    lcExchangefilter = "AND TRIM(EXCHANGE.EXCHANGECODE) LIKE '" + tcExchangecode.Replace("'", "''").Replace("*", "%") + "'";
                }
                if(!String.IsNullOrWhiteSpace(tcBooktypecode)){
                    // A book type code is applied only when both the entire-exchange and
                    // entire-book-type flags are 0; otherwise the filter stays empty even if a
                    // code is given.
                    lcBooktypefilter = tnEntireexchange == 0 && tnEntirebooktype == 0 ? "AND TRIM(TERMINAL.BOOKTYPECODE) LIKE '" + tcBooktypecode.Replace("'", "''").Replace("*", "%") + "'" : "";
                }

                lcSettlementfilter = "";
                // Settlement numbers are filtered only for a single exchange and when
                // tnAngleselection is neither 6 nor -6. Equal bounds 101 and 101 give SETTLEMENTNO
                // = 101; bounds 101 and 105 give BETWEEN 101 AND 105.
                if(tnEntireexchange == 0){
                    if(Math.Abs(tnAngleselection) != 6){
                        if(tnStartsettlement == tnEndSettlement){ 
		  lcSettlementfilter="AND SETTLEMENTNO = "+tnStartsettlement.ToString()+"";
						}
						else
						{
							lcSettlementfilter="AND SETTLEMENTNO BETWEEN "+tnStartsettlement.ToString()+" AND "+tnEndSettlement.ToString()+"";
						}
					}
				}
                 // With tnIgnorefirmnumber 0 the session firm number must match exactly. Otherwise
                 // tcFirmFilter becomes a LIKE pattern, so it must not be null in that case.
                 lcFirmfilter = (tnIgnorefirmnumber == 0) ? "AND FIRMNUMBER = '" + loLdcommon.gcFirmnumber + goRes.GetString("brokqry_7") :
                 "AND TRIM(FIRMNUMBER) LIKE '" + tcFirmFilter.Replace("'", "''").Replace("*", "%") + "'";

				lcTransactiontype="";
				// The match is case-sensitive. A value other than the three listed, or resource
				// brokqry_405673, adds no transaction type filter.
				switch (tcTransactiontype)
				{
					case "ALL":
						lcTransactiontype = "AND TRANSACTIONTYPE IN ('D', 'C', 'B', 'S')";
						break;
					case "BUYS":
						lcTransactiontype = "AND TRANSACTIONTYPE IN ('D', 'C') ";
						break;
					case "SELLS":
						lcTransactiontype = "AND TRANSACTIONTYPE IN ('B', 'S') ";
						break;
					default:
						if (tcTransactiontype == goRes.GetString("brokqry_405673"))
						{
							lcTransactiontype = goRes.GetString("brokqry_416316");
						}
						break;
				}

				string lcZonefilter = "";
				string lcRegionCondn = "";

				// Zone, region and branch text is inserted as supplied, apart from '*' becoming
				// '%'. Each is added only when its entire-flag is 0, and the branch text joins
				// lcSubbranch, so it travels wherever that clause is used.
				if (tnEntireZone == 0)
				{
					lcZonefilter = " AND ( " + tcZonefilter.Replace("*", "%") + "'";
				}
				if (tnEntireregion == 0)
				{
					if (tnEntireZone == 0)
					{
						lcRegionCondn = "AND ( " + tcRegionfilter.Replace("*", "%") + "'";
					}
					else
					{
						lcRegionCondn = "AND ( " + tcRegionfilter.Replace("*", "%") + "'";
					}
				}
				if (tnEntirebranch == 0)
				{
					lcSubbranch += " AND BRANCH.BRANCHCODE IN (" + tcBranchfilter.Replace("*", "%") + "'";
				}
                // Same firm rule as lcFirmfilter, applied to the DNAME firm number.
                string lcDnamefirmfilter = (tnIgnorefirmnumber == 0) ? "AND DNAME.FIRMNUMBER ='" + loLdcommon.gcFirmnumber + goRes.GetString("brokqry_7") :
                 "AND TRIM(DNAME.FIRMNUMBER) LIKE '" + tcFirmFilter.Replace("'", "''").Replace("*", "%") + "'";

				// Query text is built strictly in sequence: each piece continues the previous one,
				// so the order of keys and inserted filters must be kept.
				cSqlstr += Sqltext(432436, 432487, 432572, 432673, 432770, 432859, 432952, 433051, 433152, 433257,
					433364, 433487, 433619, 433736, 433866, 433979, 434104, 434221, 434334, 434459,
					434572, 434722, 434872, 435034, 435196, 435358, 435520, 435682, 435862, 436042,
					436198, 436354, 436522, 436690, 436846, 437002, 437158, 437312, 385276, 437363,
					437470, 265591, 265710, 265842, 265959, 266074, 266224, 275379, 275462, 275573,
					277826, 277921, 278038, 279375, 278596, 278707, 276208, 276319, 276446, 277120,
					277231, 277358, 279458, 279577, 279709, 282358, 282473, 282623, 282793, 282908,
					283056, 283224, 283347, 283499, 283679, 283794, 283946, 284118, 284250, 284406,
					284598, 284717, 284875, 285049, 285168, 285320, 437569, 437670, 437755);
				cSqlstr = cSqlstr + lcPartyfilter + lcSubbranch + lcZonefilter + lcRegionCondn + lcDnamefirmfilter;

				cSqlstr += Sqltext(437854, 437873, 437922, 437953, 438032, 438115, 438166, 438229, 438308, 438401,
					438508, 438611, 438680);
				cSqlstr = cSqlstr + Sqltext(438791) + lcSubbranch;
				// One filter string serves several sections. Here the text of piece 418274 is
				// replaced by piece 438989 before insertion, and later sections use other
				// replacement pieces.
				cSqlstr = cSqlstr + Sqltext(438894) + lcFirmfilter.Replace(Sqltext(418274), Sqltext(438989));
				cSqlstr += Sqltext(438994, 439019, 439098, 439181, 438166, 439232, 439313, 439408, 439491, 439598,
					438611, 438680);
				cSqlstr = cSqlstr + Sqltext(438791) + lcSubbranch;
				cSqlstr = cSqlstr + Sqltext(438894) + lcFirmfilter.Replace(Sqltext(418274), Sqltext(438989));
				cSqlstr += Sqltext(438994, 439701, 438032, 439780, 438166, 439831, 439906, 439993, 440070, 440171,
					440268, 440333);
				cSqlstr = cSqlstr + Sqltext(440438) + lcSubbranch;
				cSqlstr = cSqlstr + Sqltext(440535) + lcFirmfilter.Replace(Sqltext(418274), Sqltext(438989));
				cSqlstr += Sqltext(438994, 440626, 440705, 440788, 438166, 439831, 440839, 440922, 440993, 441088,
					440268, 441179);
				cSqlstr = cSqlstr + Sqltext(441278) + lcSubbranch;
				cSqlstr = cSqlstr + Sqltext(441369) + lcFirmfilter.Replace(Sqltext(418274), Sqltext(438989)) + Sqltext(441448);
				cSqlstr += Sqltext(441457, 441490, 441579, 441660, 441757, 441876, 441995, 442106, 442221, 442357,
					442484, 442616, 442748, 442896, 443052, 443151, 443234, 443317, 443400, 443483,
					443582, 443697, 443804, 443911, 444034, 444129, 444216, 444319, 444414, 444501,
					444604, 444699, 444802, 444921, 445032, 445135, 445254, 445365, 445460, 445571,
					445596, 445705, 445804, 445907, 445944, 10199, 445975, 446030, 446137, 446236,
					446353, 445571, 445596, 446448, 446596, 446703, 446816, 445944, 10199, 446869,
					446928, 447023, 447092, 447183, 447306, 447425, 447546, 447669, 447805, 447941,
					448081, 448223, 448381, 448547, 448654, 448765, 448876, 448985);
				// tnAngleselection 1 selects piece 449094, any other value 85583. The same two-way
				// choice recurs at 348, 391 and 418 with their own pieces.
				if (tnAngleselection == 1)
				{
					cSqlstr += Sqltext(449094);
				}
				else
				{
					cSqlstr += Sqltext(85583);
				}
				cSqlstr += Sqltext(449169, 449218, 107587, 107532, 449345, 449432, 449507, 449632, 449776, 449855,
					449999, 450076, 450175, 450254, 450301, 450461, 450586, 450701, 107587, 450754,
					450841, 449169, 449218, 449345, 449432, 449507, 449632, 449776, 449855, 449999,
					450076, 107532, 107587, 450910, 450254, 450301, 450993, 451118, 450701, 451231,
					451288, 451379, 451442, 451501, 451568, 451631, 451690, 451757, 451820, 451887,
					451962, 452033, 452100, 452175, 452246, 452319, 452410, 452487, 452617, 452763,
					450254, 452884, 451118, 450701, 451231, 453044, 453129, 453198, 453263, 453330,
					453409, 453490, 453571, 453670);
				// Both dates are formatted with the format string held in piece 8762 and closed
				// with piece 8783.
				cSqlstr = cSqlstr + Sqltext(453765) + tdStartdate.ToString(Sqltext(8762)) + Sqltext(8783);
				cSqlstr = cSqlstr + Sqltext(453856) + tdEnddate.ToString(Sqltext(8762)) + Sqltext(8783);
				// In this section piece 418274 in each filter becomes 121661, and piece 453955 in
				// the sub-branch clause becomes 89494.
				cSqlstr = cSqlstr + lcFirmfilter.Replace(Sqltext(418274), Sqltext(121661)) + lcSubbranch.Replace(Sqltext(453955), Sqltext(89494));
				cSqlstr += lcExchangefilter.Replace(Sqltext(418274), Sqltext(121661));
				cSqlstr += lcBooktypefilter.Replace(Sqltext(418274), Sqltext(121661));
				cSqlstr += lcSettlementfilter.Replace(Sqltext(418274), Sqltext(121661));
				cSqlstr += lcTransactiontype.Replace(Sqltext(418274), Sqltext(121661));
				cSqlstr += Sqltext(453982, 454130, 454260, 454369, 454482, 454603, 454726, 454841, 454985, 455115);
				// tcMainstring is inserted as given, followed by the zone and region conditions.
				cSqlstr = cSqlstr + Sqltext(455277) + tcMainstring + lcZonefilter + lcRegionCondn;
				cSqlstr += Sqltext(455423);
				// Angle value 1001 adds one extra piece. This recurs in each section at 384, 411
				// and 440.
				if (tnAngleselection == 1001)
				{
					cSqlstr += Sqltext(455510);
				}
				cSqlstr += Sqltext(455587, 455668, 455719, 455766, 455869, 455942, 456041, 456168, 456291, 456416,
					456543, 456683, 456823, 456967, 457113, 457275, 457445, 457556, 457671, 457786,
					457899);
				if (tnAngleselection == 1)
				{
					cSqlstr += Sqltext(458012);
				}
				else
				{
					cSqlstr += Sqltext(458091);
				}
				cSqlstr += Sqltext(458178, 458247, 458324, 458397, 458470, 458551, 458618, 458669, 458841, 459017,
					459068, 459123, 459226, 459293, 459418, 459499, 459614, 459739, 459842, 460010,
					460186, 460311, 460438, 460505, 458618, 458669, 460582, 460754, 460918, 459017,
					459068, 461033, 461197, 461282, 458618, 458669, 458841, 459017, 459068, 459123,
					459226, 459226, 459293, 459418, 459499, 459614, 459739, 459842, 460010, 460186,
					461349, 461476, 458618, 458669, 460582, 460754, 461553, 459017, 459068, 461666,
					461765, 461838, 461980, 461838, 462053, 462152, 462294, 462379, 458618, 458669,
					458841, 459123, 459226, 459293, 459418, 459499, 459614, 459739, 459842, 460010,
					460186, 460311, 460438, 462446, 459017, 462501, 458618, 462586, 462701, 462814,
					462927, 463044, 461553, 461033, 459068, 459017, 463212, 463305, 458618, 458669,
					458841, 459123, 459226, 459226, 459293, 459418, 459499, 459614, 459739, 459842,
					460010, 460186, 461349, 462446, 459017, 463380, 458618, 462586, 462701, 462814,
					462927, 463044, 460918, 461666, 461765, 461838, 461980, 461838, 462053, 462152,
					459068, 459017, 463465, 463558, 463633, 463738, 463799, 463894, 463997, 464078,
					464224, 464376, 464481, 464619, 464712, 463738, 464779, 464886, 464961, 465082,
					465177, 465341, 465177, 465436, 465557, 465723, 465840, 465913, 465982, 466053,
					466148, 466245, 466338, 466431, 466542);
				cSqlstr = cSqlstr + Sqltext(466649) + tdStartdate.ToString(Sqltext(8762)) + Sqltext(8783);
				cSqlstr = cSqlstr + Sqltext(466754) + tdEnddate.ToString(Sqltext(8762)) + Sqltext(8783);
				// The second section re-targets the same filters with piece 94900 and sub-branch
				// piece 466859.
				cSqlstr = cSqlstr + lcFirmfilter.Replace(Sqltext(418274), Sqltext(94900)) + lcSubbranch.Replace(Sqltext(453955), Sqltext(466859));
				cSqlstr += lcExchangefilter.Replace(Sqltext(418274), Sqltext(94900));
				cSqlstr += lcBooktypefilter.Replace(Sqltext(418274), Sqltext(94900));
				cSqlstr += lcSettlementfilter.Replace(Sqltext(418274), Sqltext(94900));
				cSqlstr += lcTransactiontype.Replace(Sqltext(418274), Sqltext(94900));
				cSqlstr += Sqltext(466888, 467022, 467133, 467260, 467371, 467488, 467613, 467734, 467847, 467932,
					468074, 468201);
				// Here piece 419941 inside tcMainstring is replaced by 468361 before insertion.
				cSqlstr = cSqlstr + Sqltext(455277) + tcMainstring.Replace(Sqltext(419941), Sqltext(468361)) + lcZonefilter + lcRegionCondn;
				cSqlstr += Sqltext(468394);
				if (tnAngleselection == 1001)
				{
					cSqlstr += Sqltext(468485);
				}
				cSqlstr += Sqltext(468564, 455668, 455719, 468649, 455869, 468779, 456041, 456168, 456291, 456416,
					456543, 456683, 456823, 456967, 457113, 457275, 457445, 457556, 457671, 457786,
					457899);
				if (tnAngleselection == 1)
				{
					cSqlstr += Sqltext(468909);
				}
				else
				{
					cSqlstr += Sqltext(468998);
				}
				cSqlstr += Sqltext(469121, 469190, 458324, 458397, 469267, 458551, 469348, 469411, 461282, 469482,
					469545, 462379, 469616, 469687, 463305, 469766, 469837, 463558, 469916, 469983,
					465840, 470058, 465982, 470200, 470327, 470432, 470533, 470634, 470753);
				cSqlstr = cSqlstr + Sqltext(470868) + tdStartdate.ToString(Sqltext(8762)) + Sqltext(8783);
				cSqlstr = cSqlstr + Sqltext(471002) + tdEnddate.ToString(Sqltext(8762)) + Sqltext(8783);
				// The third section replaces a different piece in each filter and adds no
				// transaction type filter.
				cSqlstr = cSqlstr + lcFirmfilter.Replace(Sqltext(471136), Sqltext(471183)) + lcSubbranch.Replace(Sqltext(453955), Sqltext(471246));
				cSqlstr += lcExchangefilter.Replace(Sqltext(471301), Sqltext(471344));
				cSqlstr += lcBooktypefilter.Replace(Sqltext(471403), Sqltext(471442));
				cSqlstr += lcSettlementfilter.Replace(Sqltext(471509), Sqltext(471548));
				cSqlstr += Sqltext(471603, 471757, 471895, 472041, 467613, 467734, 467932, 468074, 468201);
				cSqlstr = cSqlstr + Sqltext(455277) + tcMainstring.Replace(Sqltext(419941), Sqltext(419970)) + lcZonefilter + lcRegionCondn;
				cSqlstr += Sqltext(472191);
				if (tnAngleselection == 1001)
				{
					cSqlstr += Sqltext(472308);
				}
				cSqlstr += Sqltext(472415, 472551, 472630, 472707, 472796, 472825, 472852, 472957, 473022, 473123,
					473242, 473357, 473474, 473593, 473725, 473857, 473993, 474131, 474285, 474447,
					474550, 474657, 474764, 474869, 474974);
				if (tnAngleselection == 1)
				{
					cSqlstr += Sqltext(475067);
				}
				else
				{
					cSqlstr += Sqltext(475148);
				}
				cSqlstr += Sqltext(475247, 475292, 475407, 475522, 475649, 475746, 475795, 475848, 475247, 475292,
					475407, 475927, 475649, 475746, 475795, 476052, 475247, 476125, 476297, 476412,
					476523, 476634, 476745, 475649, 475746, 475795, 476858, 475247, 476125, 476931,
					476412, 476523, 476634, 476745, 475649, 475746, 475795, 477048, 477121, 476125,
					476297, 477164, 477273, 477380, 477487, 475649, 475746, 475795, 477600, 477121,
					476125, 476931, 477164, 477273, 477380, 477487, 475649, 475746, 475795, 477681,
					477762, 477879, 477964, 478041, 478114, 478187, 478278, 478365);
				// The fourth section inserts the filters unchanged, except the sub-branch piece
				// 453955 becomes 478503. Here the dates follow the filters.
				cSqlstr = cSqlstr + lcFirmfilter + lcSubbranch.Replace(Sqltext(453955), Sqltext(478503));
				cSqlstr = cSqlstr + lcExchangefilter + lcBooktypefilter + lcSettlementfilter + lcTransactiontype;
				cSqlstr = cSqlstr + Sqltext(478550) + tdStartdate.ToString(Sqltext(8762)) + Sqltext(8783);
				cSqlstr = cSqlstr + Sqltext(478665) + tdEnddate.ToString(Sqltext(8762)) + Sqltext(8783);
				cSqlstr += Sqltext(478780, 478901, 479026, 467613, 467734, 467932, 468074, 455115);
				cSqlstr = cSqlstr + Sqltext(455277) + tcMainstring.Replace(Sqltext(419941), Sqltext(479162)) + lcZonefilter + lcRegionCondn;
				cSqlstr += Sqltext(479205);
				if (tnAngleselection == 1001)
				{
					cSqlstr += Sqltext(479306);
				}
				cSqlstr += Sqltext(479395, 479496, 479597, 479634, 479729, 479816, 479939, 480062, 480177, 480296,
					480436, 480568, 480704, 480840, 480992, 481152, 481255, 481342, 481429, 481516,
					481603, 481636, 481731, 481822, 481861, 481904, 481603, 481977, 481731, 103304,
					481861, 482072, 481603, 482145, 481731, 481822, 481861, 482240, 482313, 482424,
					482523, 482622, 482721, 482836, 481603, 482951, 481731, 481822, 481861, 483109,
					483184, 483303, 483336, 483405, 483524, 483635, 483710, 483783, 483953, 484135,
					484295, 484465, 484623, 484769, 484945, 485109, 485279, 485449, 485643, 485849,
					486019, 486165, 486323, 486469, 486627, 486744, 486874, 486991, 487125, 487259,
					487401, 487543, 487685, 487827, 487969, 488123, 488277, 488415, 488553, 488699,
					488845, 488983, 489121, 489259, 489397, 489506, 489627, 489744, 489853, 489950,
					490059, 490156, 490265, 490378, 490503, 490616, 490741, 490846, 490971, 491096,
					491221, 491346, 491540, 491684, 491721, 491794, 491926, 492049, 492116, 47307,
					492320);

				// The adapter is kept on loLdcommon so the finally block can dispose it; Fill runs
				// the whole query into the new table.
				loLdcommon.moDataadapter = new OracleDataAdapter(cSqlstr, loLdcommon.gcConn);
				loDatatable = new DataTable();
				loLdcommon.moDataadapter.Fill(loDatatable);
				cSqlstr = null;
				// The connection is closed before the table is returned; the finally block then
				// disposes it.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return loDatatable;
			}
			catch (Exception ex)
			{
				// Reads a line number from stack trace text that follows "In Source Line". It
				// stays 0 when that text is absent or starts the trace at index 0.
				int liLinenumber = 0;
			   if (Regex.IsMatch(ex.StackTrace, "In Source Line"))
				{
					if (Regex.Match(ex.StackTrace, "In Source Line").Index > 0)
					{
						int.TryParse(Regex.Match(ex.StackTrace, "In Source Line\\D*(\\d+)").Groups[1].Value, out liLinenumber);
					}
				} 
				// The message combines resource text, the exception message, the current method
				// name and the line number found above.
				loLdcommon.gcErrormessage=goRes.GetString("brokqry_39")+ex.Message +Environment.NewLine+goRes.GetString("brokqry_40") + System.Reflection.MethodBase.GetCurrentMethod().Name+ goRes.GetString("brokqry_41")+ liLinenumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
				// The log gets the stack trace, the message, the firm, the user id joined to the
				// login IP address, and the query text built up to the failure.
				loLdcommon.WriteToErrorLog(goRes.GetString("brokqry_42"),ex.StackTrace,loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber,loLdcommon.gcUserid+loLdcommon.gcLoginipaddress,cSqlstr);
				return null;
				}
			finally
			{
				// Runs after every return, including the early ones, so the adapter and connection
				// are always disposed and set to null. Each call therefore needs a fresh, open
				// gcConn.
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


		#endregion
	}
}
