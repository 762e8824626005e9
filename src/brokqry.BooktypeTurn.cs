/*
 * Builds one Oracle query over closeout_uper and its related tables, runs it, and returns a
 * DataTable. Each row gives a party's brokerage net of service tax for one trade date, labelled as
 * one of four products. All session state comes from the passed Ldcommon object: the open
 * connection, branch id, sub-branch arrays, firm number, user id and filter flags. The method
 * first checks the connection, then builds branch fragments and firm, date and book-type fragments
 * for each table alias. It splices these into a WITH query, fills the table, and reports failures
 * by returning null with the text in gcErrormessage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace brokerage
{
	public partial class brokqry : BLL.BllDisposable
	{
/// <summary>
/// Uses tcExchBooktypeFilter, tnEntiredate with the two dates, tnIgnorefirmnumber with
/// tcFirmfilter, and tnOptTurn to shape the SQL. The finally block disposes loLdcommon.gcConn and
/// sets it to null on every exit, including the early returns, so the caller must supply a fresh
/// open connection for each call.
/// </summary>
public System.Data.DataTable getBooktypeTurn(string tcExchBooktypeFilter, int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, string tcFirmfilter, int tnEntireproduct, int tnProductcode,int tnOptTurn, string tcMainstring, string tcSubstring,Ldcommon.ldclasslibrary loLdcommon)
{
string lcSqlcmd=string.Empty;
// Doubles single quotes so a value can sit inside a '...' literal, for example AB'C becomes AB''C;
// null stays null and concatenates as an empty string.
Func<string,string> lfSqlvalue = lcValue => lcValue == null ? null : lcValue.Replace("'","''");

#region DataBase Connection

			try
			{
				// The caller must open the connection beforehand; a closed one ends the call at
				// once with CommonInfo.ErrConn.
				if(loLdcommon.gcConn.State!=System.Data.ConnectionState.Open)
				{
					loLdcommon.gcErrormessage=CommonInfo.ErrConn;
					return null;
				}
				// A 32-bit process on a 64-bit OS is rejected and the connection is closed before
				// returning null.
				if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage=CommonInfo.ErrConn64Bit;
					if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open)
						loLdcommon.gcConn.Close();

					return null;
				}

#endregion

				// One branch fragment per alias: closeout_clients feeds the t1 subquery, termin
				// feeds the CTE, and acc_vnumber feeds the final exists clause. Left empty, a
				// fragment adds no branch restriction.
				String lcHoresult="";
				String lcHoresult_mob = "";
				String lcHoresult1 = "";

				String soSubho=string.Empty;
				System.Data.DataTable loTable;

		#region Get HO/BO DETAILS

			// Branch limits apply only when gcBranchid starts with "0" and is not "0:001:00". In
			// that case gnSubho 1 restricts to the sub-branches, and any other value restricts to
			// the single gcBranchcode.
			if(loLdcommon.gcBranchid.Substring(0,1) == "0")
			{
			if(loLdcommon.gcBranchid != "0:001:00")
			{
			if(loLdcommon.gnSubho==1)
			{
			int i=1;
			// Lists of up to 75 sub-branches, or an individual login, are written inline as an IN
			// list. Longer lists use a sub_user_branch subquery instead.
			if((loLdcommon.gaSubbranchho.Length <=75 || loLdcommon.gnIndividuallogin == 1))
			{
			lcHoresult= "and closeout_clients.branchcode in (";
			lcHoresult_mob = "and termin.branch_cd in (";
			lcHoresult1 = "and acc_vnumber.branch_cd in (";

			i=0;
			// A blank entry ends the list. For {"A","B",""}, the result is 'A', then "," because
			// "B" follows, then 'B', then ")" and a break because "" follows, giving in ('A','B').
			// A last element with no follower also closes the list.
			for (i=0;i<=loLdcommon.gaSubbranchho.Length-1;i++)
			{
				lcHoresult=lcHoresult+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchho[i])+"'";
				lcHoresult_mob=lcHoresult_mob+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchho[i])+"'";
				lcHoresult1=lcHoresult1 + "'"+ lfSqlvalue(loLdcommon.gaSubbranchho[i])+"'";
				if(i+1 <= loLdcommon.gaSubbranchho.Length-1)
				{
					if(loLdcommon.gaSubbranchho[i+1].Trim()!=String.Empty)
					{
						lcHoresult=lcHoresult+",";
						lcHoresult_mob=lcHoresult_mob+",";
						lcHoresult1=lcHoresult1+",";
					}
					else
					{
						lcHoresult=lcHoresult+")";
						lcHoresult_mob=lcHoresult_mob+")";
						lcHoresult1=lcHoresult1+")";
						break;
					}
				}
				else
				{
					lcHoresult=lcHoresult+")";
					lcHoresult_mob=lcHoresult_mob+")";
					lcHoresult1=lcHoresult1+")";
				}
			}

			// soSubho is built from gaSubbranchcode when any dealer, family, team-leader,
			// introducer or relationship flag is set. It uses the same blank-entry stop rule, and
			// the cross-dealer branch writes each code twice.
			if(loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1  ||  loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
			{
				i=0;
				soSubho="(";
				for (i=0;i<=loLdcommon.gaSubbranchcode.Length-1;i++)
				{
					if(loLdcommon.gnFamilyfilter == 1)
					{	soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else if(loLdcommon.gnSubFamilyfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else if(loLdcommon.gnDealerfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else if(loLdcommon.gnCurDealerfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else if(loLdcommon.gnCrossdealerfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'" + ",'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i]) +"'";
					}
					else if(loLdcommon.gnTeamleaderfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else if(loLdcommon.gnIntroducerfilter == 1)
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}
					else
					{soSubho= soSubho+ "'"+ lfSqlvalue(loLdcommon.gaSubbranchcode[i])+"'";
					}

					if(i+1 <= loLdcommon.gaSubbranchcode.Length-1)
					{
						if(loLdcommon.gaSubbranchcode[i+1].Trim()!=String.Empty)
						{
							soSubho+=",";
						}
						else
						{soSubho+=")";
							break;
						}
					}
				}
			}
			}
			else
			{
				// The subquery selects the branches mapped to this firm and subuser in
				// sub_user_branch, so the list size no longer matters.
				lcHoresult= "and closeout_clients.branchcode in ";
				lcHoresult= lcHoresult+ "(select branch_cd from sub_user_branch where firm_name = '"+ lfSqlvalue(loLdcommon.gcFirmnumber) +"' and subuser = '"+ lfSqlvalue(loLdcommon.gcUserid) +"' ";
				lcHoresult+= ") ";
				lcHoresult_mob= "and termin.branch_cd in ";
				lcHoresult_mob= lcHoresult_mob+ "(select branch_cd from sub_user_branch where firm_name = '"+ lfSqlvalue(loLdcommon.gcFirmnumber) +"' and subuser = '"+ lfSqlvalue(loLdcommon.gcUserid) +"' ";
				lcHoresult_mob+= ") ";
				lcHoresult1= "and acc_vnumber.branch_cd in ";
				lcHoresult1= lcHoresult1+ "(select branch_cd from sub_user_branch where firm_name = '"+ lfSqlvalue(loLdcommon.gcFirmnumber) +"' and subuser = '"+ lfSqlvalue(loLdcommon.gcUserid) +"' ";
				lcHoresult1+= ") ";
			}
			}
			else
			{
				// termin uses branch_code here and branch_cd in the other branches; each fragment
				// matches exactly one gcBranchcode.
				lcHoresult= "and closeout_clients.branchcode= '"+ lfSqlvalue(loLdcommon.gcBranchcode) +"' ";
				lcHoresult_mob= "and termin.branch_code= '"+ lfSqlvalue(loLdcommon.gcBranchcode) +"' ";
				lcHoresult1= "and acc_vnumber.branch_cd = '"+ lfSqlvalue(loLdcommon.gcBranchcode) +"' ";
			}
			}
			}

			#endregion

			#region COMMON CONDITION
			// Firm and date fragments, one per alias. lcPrdClientClosing is appended last and
			// filters the t1 join by firm.
			String lcPrdClient=string.Empty;
			String lcPrdClientTransMob=string.Empty;
			String lcPrdClientAccvnumber=string.Empty;
			String lcPrdClientClosing=string.Empty;

			if(tnIgnorefirmnumber==1)
				{

				// tcFirmfilter must be non-null because Trim runs before the blank test. A blank
				// filter returns null with a message.
				if(string.IsNullOrWhiteSpace(tcFirmfilter.Trim()))
				{
					loLdcommon.gcErrormessage="Defferent Firms are attached! Please Check respective configuration";
					return null;
				}
				else
				{
				// tcFirmfilter is inserted verbatim apart from turning every "{" into "(". The
				// caller therefore passes a ready SQL list body such as 'F1','F2'.
				lcPrdClientTransMob =lcPrdClientTransMob+" and trans_mob.firmname in ( "+tcFirmfilter.Replace("{" ,"(")+"  ) ";
				lcPrdClientAccvnumber =lcPrdClientAccvnumber+" and acc_vnumber.firmname in ( "+tcFirmfilter.Replace("{" ,"(")+"  ) ";
				lcPrdClient =lcPrdClient+" and closeout_clients.firmname in ( "+tcFirmfilter.Replace("{" ,"(")+"  ) ";
				lcPrdClientClosing = lcPrdClientClosing + " and t1.firm_name in ( "+tcFirmfilter.Replace("{" ,"(")+"  ) ";
				}
				}
			else
				{
				lcPrdClientTransMob =lcPrdClientTransMob+" and trans_mob.firmname = '" + lfSqlvalue(loLdcommon.gcFirmnumber) +"' ";
				lcPrdClientAccvnumber =lcPrdClientAccvnumber+" and acc_vnumber.firmname = '" + lfSqlvalue(loLdcommon.gcFirmnumber) +"' ";
				lcPrdClient =lcPrdClient+" and closeout_clients.firmname = '" + lfSqlvalue(loLdcommon.gcFirmnumber) +"' ";
				lcPrdClientClosing = lcPrdClientClosing + " and t1.firm_name = '" + lfSqlvalue(loLdcommon.gcFirmnumber) +"' ";
				}
				// 0 means a date range applies, inclusive at both ends. Dates are written as
				// dd/MMM/yyyy text and read back by Oracle TO_DATE with the DD/MON/YY mask.
				if(tnEntiredate==0)
				{
					lcPrdClient = lcPrdClient+" and (closeout_clients.dadd >= TO_DATE  ('"+tdStartdate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') " ;
					lcPrdClient = lcPrdClient+" and closeout_clients.dadd <= TO_DATE  ('"+tdEnddate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') )" ;

					lcPrdClientAccvnumber = lcPrdClientAccvnumber+" and (acc_vnumber.aad >= TO_DATE  ('"+tdStartdate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') " ;
					lcPrdClientAccvnumber = lcPrdClientAccvnumber+" and acc_vnumber.aad <= TO_DATE  ('"+tdEnddate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') )" ;

					lcPrdClientTransMob = lcPrdClientTransMob+" and (trans_mob.dadd >= TO_DATE  ('"+tdStartdate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') " ;
					lcPrdClientTransMob = lcPrdClientTransMob+" and trans_mob.dadd <= TO_DATE  ('"+tdEnddate.ToString("dd/MMM/yyyy")+"','DD/MON/YY') )" ;
				}

				// The filter is written against the closeout_clients alias and rewritten for the
				// trans_mob and acc_vnumber aliases. lcPrdClientClosing does not receive it.
				if(!string.IsNullOrWhiteSpace(tcExchBooktypeFilter))
				{
					lcPrdClient += tcExchBooktypeFilter;
					lcPrdClientTransMob += tcExchBooktypeFilter.Replace("closeout_clients."  , "trans_mob.");
					lcPrdClientAccvnumber += tcExchBooktypeFilter.Replace("closeout_clients."  , "acc_vnumber.");
				}

			#endregion

			#region CONDITION On OPTION RADIO BUTTON

	// These fixed values are spliced into the SQL: source table closeout_uper, excluded book types
	// CA and CM, brokerage and tax column names, and the BSE exchange with the CAPITAL segment.
	// The three Extracol strings are single spaces.
	String lcExtracol1=" ";
	String lcExtracol2=" ";
	String lcExtracol3=" ";
	String lcMenttype1="0";
	String lcMenttype2="1";
	String lcTranTable="closeout_uper";
	String lcBooktype1="CA";
	String lcBooktype2="CM";
	String lcBrokcol="BROKERAGE";
	String lcTaxcol="SERVICE_TAX";
	String lcDatecol="ment_date";
	String lcPartycol="party_code";
	String lcExchange="BSE";
	String lcSegment="CAPITAL";
	String lcTurnCondition="";

// Both values of tnOptTurn yield the same condition: a non-zero value on BSE/CAPITAL. It is
// appended to each of the four UNION ALL arms.
if(tnOptTurn == 0)
	{
		lcTurnCondition = " and first60days.value <> 0 and first60days.exchange ='"+lcExchange+"' and first60days.segment = '"+lcSegment+"' " ;
	}
	else
	{
		lcTurnCondition = " and first60days.value <> 0 and first60days.exchange ='"+lcExchange+"' and first60days.segment = '"+lcSegment+"' " ;
	}

			#endregion

lcSqlcmd=string.Empty;
// The first60days CTE sums BROKERAGE minus SERVICE_TAX per firm, branch, date, exchange, segment,
// book type, party and product code. It uses only closeout_uper rows with a date and party,
// matched to trans_mob on firm, date, exchange, settlement, segment and party with menttable_type
// 0 or 1. It then drops CA and CM book types and applies the firm, date and book-type fragment.
lcSqlcmd+= @" 
WITH
		first60days
as(
SELECT
                      distinct closeout_clients.party_code, 
                      closeout_clients.value,
		      closeout_clients.firmname,
		      closeout_clients.branchcode,
                      closeout_clients.dadd,
                      closeout_clients.exchange,
                      closeout_clients.segment,
                      closeout_clients.booktype,
                      closeout_clients.productcode ";
lcSqlcmd=lcSqlcmd+lcExtracol1+@" 
                      FROM
                          (SELECT closeout_uper.firm_name AS firmname,
                          closeout_uper.branch_cd AS branchcode,
                          closeout_uper.excange AS exchange,
                          closeout_uper.segment AS segment,
                          closeout_uper.book_type AS booktype,
                          closeout_uper.party_code AS party_code,
                          sum(closeout_uper."+lcBrokcol+") - sum(closeout_uper."+lcTaxcol+@") as value,
                          closeout_uper."+lcDatecol+@" AS dadd,
                          closeout_uper.productcode AS productcode
                          FROM (SELECT f.* FROM "+lcTranTable+" f WHERE f."+lcDatecol+" is not null and f."+lcPartycol+@" is not null) closeout_uper
                          INNER JOIN trans_mob termin ON termin.firm_name = closeout_uper.firm_name and termin.ment_date = closeout_uper.ment_date and termin.excange = closeout_uper.excange and termin.sett_no = closeout_uper.sett_no and termin.segment = closeout_uper.segment and termin.party_code = closeout_uper.party_code
                          WHERE termin.menttable_type in ('"+lcMenttype1+"','"+lcMenttype2+"'  ) "+lcHoresult_mob+@"
                          GROUP BY closeout_uper.firm_name,
                          closeout_uper.branch_cd,
                          closeout_uper.ment_date,
                          closeout_uper.excange,
                          closeout_uper.segment,
                          closeout_uper.book_type,
                          closeout_uper.party_code,
                          closeout_uper.productcode
                          ) closeout_clients
                          WHERE closeout_clients.booktype <> '"+lcBooktype1+"' and closeout_clients.booktype <> '"+lcBooktype2+"' "+lcPrdClient+@"
                          "+lcExtracol3+@"
) 

select a.*,b.header_1,B.HEADER_2,B.HEADER_3 from 

(
";
// Each arm labels the rows of one product code: 1 stock options, 2 stock futures, 3 index options,
// 4 index futures. For example, a row with productcode 3 appears once as 'INDEX OPTIONS'. nvl
// turns a null code into 0, which matches no arm, so such rows are dropped.
lcSqlcmd=lcSqlcmd+@"
SELECT first60days.party_code as Partycode,
       'STOCK OPTIONS' PRODUCT,
       first60days.value as Brokerage,
       first60days.exchange as Exchange,
       first60days.segment as Segment,
       first60days.booktype as Booktype,
       first60days.dadd as Trdate,
       first60days.firmname as Firmname,
       first60days.branchcode as branchcode
FROM first60days
WHERE exists (select 1 from "+lcTranTable+@" closeout_uper where closeout_uper.party_code = first60days.party_code and closeout_uper.ment_date = first60days.dadd and nvl(first60days.productcode,0) = 1)
"+lcTurnCondition+@"
UNION ALL
SELECT first60days.party_code as Partycode,
       'STOCK FUTURES' PRODUCT,
       first60days.value as Brokerage,
       first60days.exchange as Exchange,
       first60days.segment as Segment,
       first60days.booktype as Booktype,
       first60days.dadd as Trdate,
       first60days.firmname as Firmname,
       first60days.branchcode as branchcode
FROM first60days
WHERE exists (select 1 from "+lcTranTable+@" closeout_uper where closeout_uper.party_code = first60days.party_code and closeout_uper.ment_date = first60days.dadd and nvl(first60days.productcode,0) = 2)
"+lcTurnCondition+@"
UNION ALL
SELECT first60days.party_code as Partycode,
       'INDEX OPTIONS' PRODUCT,
       first60days.value as Brokerage,
       first60days.exchange as Exchange,
       first60days.segment as Segment,
       first60days.booktype as Booktype,
       first60days.dadd as Trdate,
       first60days.firmname as Firmname,
       first60days.branchcode as branchcode
FROM first60days
WHERE exists (select 1 from "+lcTranTable+@" closeout_uper where closeout_uper.party_code = first60days.party_code and closeout_uper.ment_date = first60days.dadd and nvl(first60days.productcode,0) = 3)
"+lcTurnCondition+@"
UNION ALL
SELECT first60days.party_code as Partycode,
       'INDEX FUTURES' PRODUCT,
       first60days.value as Brokerage,
       first60days.exchange as Exchange,
       first60days.segment as Segment,
       first60days.booktype as Booktype,
       first60days.dadd as Trdate,
       first60days.firmname as Firmname,
       first60days.branchcode as branchcode
FROM first60days
WHERE exists (select 1 from "+lcTranTable+@" closeout_uper where closeout_uper.party_code = first60days.party_code and closeout_uper.ment_date = first60days.dadd and nvl(first60days.productcode,0) = 4)
"+lcTurnCondition+@"
)a
";
// t1 keeps parties found in trans_mob with matching book type, exchange and segment, where book
// types CA, CM, CI and CF compare as 'C'. The left join adds report headers per firm and branch,
// left null when none exist. The exists clause requires a matching acc_vnumber row for the party.
lcSqlcmd=lcSqlcmd+@"
inner join (select distinct closeout_clients.party_code, closeout_clients.firmname as firm_name
            from closeout_clients
            inner join trans_mob on 1=1 and closeout_clients.booktype = (case when trans_mob.book_type in ('CA','CM','CI','CF') then 'C' else trans_mob.book_type end)  and closeout_clients.exchange = trans_mob.exchange and closeout_clients.segment = trans_mob.segment and closeout_clients.party_code = trans_mob.party_code 
            where trans_mob.menttable_type in ('"+lcMenttype1+"','"+lcMenttype2+"'  ) "+lcHoresult+@"
            and closeout_clients.booktype <> '"+lcBooktype1+"' and closeout_clients.booktype <> '"+lcBooktype2+"' "+lcPrdClientTransMob+@"
            "+lcExtracol2+@"
           ) t1 on t1.party_code = a.Partycode and t1.firm_name = a.firmname
left join h_citrus_heading1 b
on a.firmname=b.firm_name and a.branchcode=b.branch_cd
where exists (select 1 from closeout_clients
              inner join acc_vnumber on 1=1 and closeout_clients.booktype = (case when acc_vnumber.booktype in ('CA','CM','CI','CF') then 'C' else acc_vnumber.booktype end)  and closeout_clients.exchange = acc_vnumber.exchange and closeout_clients.segment = acc_vnumber.segment and closeout_clients.party_code = acc_vnumber.party_code 
              where closeout_clients.party_code = a.Partycode "+lcPrdClientAccvnumber+lcHoresult1+@")
"+lcPrdClientClosing+@"

order by PRODUCT,TRDATE,BRANCHCODE,EXCHANGE,BOOKTYPE,PARTYCODE
";
// The adapter is stored on loLdcommon so the finally block can dispose it whichever path exits.
loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);

loTable = new System.Data.DataTable();
loLdcommon.moDataadapter.Fill(loTable);

// The text is cleared only after a successful fill, so the catch block logs the full SQL of a
// failing query.
lcSqlcmd=null;

if(loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
	loLdcommon.gcConn.Close();
return loTable;
}

catch(Exception er)
{
	int lnLinenumber = 0;
	if(System.Text.RegularExpressions.Regex.IsMatch(er.StackTrace,@":line [0-9]+"))
	{
		if(System.Text.RegularExpressions.Regex.Match(er.StackTrace,@":line [0-9]+").Index>0)
			lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(er.StackTrace,@":line ([0-9]+)").Groups[1].Value);
	}

	loLdcommon.gcErrormessage = "Error : " + er.Message + Environment.NewLine + "Function Name : " +  System.Reflection.MethodBase.GetCurrentMethod().Name + " Line No: " + lnLinenumber.ToString();

	// The log receives the module constant, stack trace, built message, firm number, the tag "api"
	// and the SQL text, which may still be empty if the failure came before the query was built.
	loLdcommon.WriteToErrorLog(CommonInfo.Module_BrokClosingStock,er.StackTrace,loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber,"api",lcSqlcmd);
	if(loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
		loLdcommon.gcConn.Close();

	return null;
}
finally
{
	#region Dispose
			// Runs after every return path, so the adapter and connection are disposed and cleared
			// even on success or an early check failure.
			if(loLdcommon.moDataadapter!=null)
			{
				loLdcommon.moDataadapter.Dispose();
				loLdcommon.moDataadapter = null;
			}
			if(loLdcommon.gcConn!=null)
			{
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
			#endregion
}
}
}
}
