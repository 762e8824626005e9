-- Tables the reports read, plain DDL. Oracle DATE columns are orafce's oracle.date, so that
-- date - date gives days. Views the SQL reads are plain tables here.

-- getAutojvEntry
create table contractmsequotes (
  orgbrcode varchar(20), accode varchar(20), sauda_date oracle.date,
  to_amount numeric, so_amount numeric,
  t_oct numeric, t_tran numeric, t_oamt numeric, t_tamt numeric, t_ramt numeric, t_mtm numeric,
  s_oct_c numeric, s_oct_p numeric, s_tran numeric, s_oamt numeric, s_tamt numeric, s_ramt numeric, s_mtm numeric,
  e_ramt numeric, e_mtm numeric,
  t_ammt numeric, t_ctax numeric, t_ocharge numeric, t_setchg numeric,
  s_ammt numeric, s_ctax numeric, s_ocharge numeric, s_setchg numeric);
create table account (accode varchar(20), orgbrcode varchar(20), cd_code varchar(20), scode varchar(20));
create table customer_view (customercode varchar(20), orgbrcode varchar(20), customername varchar(100), registrationno varchar(30));
create table employees (emplcode varchar(20), cd_code varchar(20), end_dt oracle.date, empname varchar(100), cm_yr_cd varchar(10));

-- getBrokeragedetail
create table brokmove (
  brokid numeric, login_id varchar(15), firmnumber varchar(10), branchcode varchar(10),
  transactiondate oracle.date, transactiontype varchar(10), entry_type varchar(2),
  party_code varchar(20), party_type varchar(20), brokmove_party_type varchar(20),
  brokeragetype varchar(20), brokeragevalue numeric, brokmovedesc varchar(200),
  custodiancode varchar(20), settlementno numeric, productcode varchar(10), brokmovecreatedby varchar(20));
create table brokdetail (
  brokid numeric, login_id varchar(15), firmnumber varchar(10), branchcode varchar(10),
  brokeragedate oracle.date, transactiontype varchar(10), entry_type varchar(2),
  party_code varchar(20), party_type varchar(20), brokmove_party_type varchar(20),
  brokeragetype varchar(20), brokeragevalue numeric, brokmovedesc varchar(200),
  custodiancode varchar(20), settlementno numeric, productcode varchar(10), brokmovecreatedby varchar(20));
create table brokuser (
  login_id varchar(15), clientname varchar(100), firmnumber varchar(10), branchcode varchar(10),
  custodiancode varchar(20), usertype varchar(10), status varchar(2), clienttype varchar(10),
  pancard varchar(20), state varchar(50), dateofbirth oracle.date, birthdate oracle.date,
  signupdate oracle.date, otb oracle.date, registrationdate oracle.date, dateofincorporation oracle.date,
  capital numeric, ndb numeric, nextotbreviewdate oracle.date,
  deceased numeric, dormant numeric, blocked numeric, minor numeric, nri numeric, corporate numeric,
  huf numeric, trust numeric, partnership numeric, institution numeric, closed numeric, securitylevel numeric);
create table brok_user_level (
  login_id varchar(15), firmnumber varchar(10), custodiancode varchar(20), companycode varchar(10),
  usertype varchar(10), active numeric, blocked numeric, start_date oracle.date, end_date oracle.date,
  family varchar(20), subfamily varchar(20), dealer varchar(20), curdealer varchar(20),
  teamleader varchar(20), introducer varchar(20), relationship varchar(20));
create table brok_custodian_level (custodiancode varchar(20));
create table systemfirmbranch (firmnumber varchar(10), branchcode varchar(10), companycode varchar(10), branchname varchar(100));
create table exchange (exchangecode varchar(10));
create table product (productcode varchar(10));
create table susp_trade (login_id varchar(15), active numeric);
create table v_smart_profile (
  login_id varchar(15), clientname varchar(100), cod_clientname varchar(100), cod_organization varchar(100),
  residence_number varchar(20), bunglowname varchar(100), buildingno varchar(20), estate_code varchar(20),
  estate_name varchar(100), residence_area varchar(100), residence_street varchar(100), residence_city varchar(50),
  residence_state varchar(50), residence_pincode varchar(10), residence_country varchar(50), emailid varchar(100),
  mobile varchar(20), pancard varchar(20), adharno varchar(20), code_otb varchar(20), code_ndb varchar(20),
  code_capital varchar(20), code_nextotbreviewdate varchar(20), code_dateofincorporation varchar(20),
  code_dateofbirth varchar(20), org_division varchar(50), org_region varchar(50), org_zone varchar(50),
  investorstatus varchar(20));
create table brok_node_user (branchcode varchar(10), branchid varchar(10), firmnumber varchar(10), userid varchar(20), branchho numeric);
create table admininfo (userid varchar(20), branchid varchar(10));
create table premises (premisesno varchar(20), buildingno varchar(20), premisesname varchar(100), buildingname varchar(100), premisesstatus varchar(2));
create table premises_committee (committeename varchar(100));
-- otbfunc(otb): a database function of the real server; here it hands the OTB date back as it is.
create or replace function otbfunc(tdOtb oracle.date) returns oracle.date language sql immutable as 'select tdOtb';
-- getBooktypeTurn
create table closeout_uper (firm_name varchar(10), branch_cd varchar(10), excange varchar(10), segment varchar(20),
  book_type varchar(5), party_code varchar(20), sett_no varchar(20), ment_date oracle.date,
  brokerage numeric, service_tax numeric, productcode numeric);
-- read as termin (firm_name, excange, ment_date, branch_cd / branch_code) and as trans_mob (firmname,
-- exchange, dadd, book_type; booktype when the caller's exchange/book type filter names it)
create table trans_mob (firm_name varchar(10), ment_date oracle.date, excange varchar(10), sett_no varchar(20),
  segment varchar(20), party_code varchar(20), menttable_type varchar(2), branch_cd varchar(10), branch_code varchar(10),
  book_type varchar(5), exchange varchar(10), firmname varchar(10), dadd oracle.date, booktype varchar(5));
create table closeout_clients (party_code varchar(20), firmname varchar(10), booktype varchar(5), exchange varchar(10),
  segment varchar(20), branchcode varchar(10));
create table acc_vnumber (party_code varchar(20), firmname varchar(10), booktype varchar(5), exchange varchar(10),
  segment varchar(20), aad oracle.date, branch_cd varchar(10));
create table h_citrus_heading1 (firm_name varchar(10), branch_cd varchar(10), header_1 varchar(200), header_2 varchar(200), header_3 varchar(200));
create table sub_user_branch (firm_name varchar(10), subuser varchar(20), branch_cd varchar(10));

-- getCommdelturnover
create table osecofilesdel (
  firmnumber varchar(20), datemove oracle.date, custno varchar(20), custname varchar(100),
  stockcode varchar(20), buysell varchar(4), matdate oracle.date, qty numeric, acccomm numeric,
  commamt numeric, grosscommval numeric, vat numeric, stampduty numeric,
  dnotermdue numeric, trstermcommi numeric, env varchar(100),
  offdesk varchar(20), cdpid varchar(20), filler varchar(20), rmdealreference varchar(30), rmloanreference varchar(30),
  rminftfee numeric, custrefkey varchar(30), branchcode varchar(20));
create table osecofilesdelrcv (
  firmnumber varchar(20), datemove oracle.date, custno varchar(20), custname varchar(100),
  stockcode varchar(20), buysell varchar(4), matdate oracle.date, qty numeric, acccomm numeric,
  commamt numeric, grosscommval numeric, vat numeric, stampduty numeric,
  dnotermdue numeric, trstermcommi numeric, env varchar(100),
  offdesk varchar(20), cdpid varchar(20), filler varchar(20), rmdealreference varchar(30), rmloanreference varchar(30),
  rminftfee numeric, custrefkey varchar(30), branchcode varchar(20));
create table osecofilestrn (
  firmnumber varchar(20), datemove oracle.date, custno varchar(20), custname varchar(100),
  stockcode varchar(20), buysell varchar(4), matdate oracle.date, qty numeric, acccomm numeric,
  commamt numeric, grosscommval numeric, vat numeric, stampduty numeric,
  dnotermdue numeric, trstermcommi numeric, env varchar(100),
  offdesk varchar(20), cdpid varchar(20), filler varchar(20), rmdealreference varchar(30), rmloanreference varchar(30),
  rminftfee numeric, custrefkey varchar(30), branchcode varchar(20),
  subfam varchar(20), marketingteam varchar(20), currentdealer varchar(20), agenttl varchar(20), introducer varchar(20));
create table dlmfdealersinfo_vw (dealercode varchar(20), firmnumber varchar(20), userid varchar(20), new_cross_dealer varchar(20));
create table otemployee (firmnumber varchar(20), userid varchar(20), userprefbr varchar(20));

-- getTurnoverbreakup
create table commodity (commcode varchar(20), commtypcode varchar(20), tradqtymultfact numeric,
  inscodename varchar(30), segment varchar(20));
create table trbranch (branchcode varchar(20), branchname varchar(100), mainbranchnumber numeric,
  accslab varchar(20), accslabname varchar(100), enableslabwisebrokerage varchar(1));
create table trsubfamily (subfamilycode varchar(20), subfamilyname varchar(100), familygroupname varchar(100));
create table familytable (familycode varchar(20), familyname varchar(100));
create table orderdettable (firmnumber varchar(20), ordergeneralidg numeric, transactioncode varchar(4));
create table getusrbrnchview (firmnumber varchar(20), userid varchar(20));
create table ordertemplate (
  firmnumber varchar(20), ordergeneralidg numeric, transactioncode varchar(4), trroundoff varchar(1),
  fildate oracle.date, commcode varchar(20), branchcode varchar(20), family varchar(20), subfamily varchar(20),
  branchtodate oracle.date, familytodate oracle.date, branchbrokeragetype varchar(20),
  fillqty numeric, orderqtymultfact numeric,
  originaldealercode varchar(20), coriginaldealercode varchar(20), buyoriginaldealer varchar(20),
  teamleadercode varchar(20), introducercode varchar(20), relationshipmgr varchar(20),
  directofficebrok numeric, mktdevbrok numeric, introducerbrok numeric, dealerbrok numeric,
  ownbrshare numeric, rmbrshare numeric, cmdtybrshare1 numeric, cmdtybrshare2 numeric, cmdtybrshare3 numeric,
  traderbrshare numeric, traderbrshare2 numeric, settlebrshare numeric,
  directofficebrokamt numeric, mktdevbrokamt numeric, introducerbrokamt numeric, dealerbrokamt numeric,
  ownbrshareamt numeric, rmbrshareamt numeric, cmdtybrshareamt1 numeric, cmdtybrshareamt2 numeric,
  cmdtybrshareamt3 numeric, traderbrshareamt numeric, settlebrshareamt numeric);
create table closingup (
  firmnumber varchar(20), ordergeneralidg numeric, transactioncode varchar(4), trroundoff varchar(1),
  fildate oracle.date, commcode varchar(20), branchcode varchar(20), family varchar(20), subfamily varchar(20),
  branchtodate oracle.date, familytodate oracle.date, branchbrokeragetype varchar(20), fillqty numeric,
  originaldealercode varchar(20), coriginaldealercode varchar(20), buyoriginaldealer varchar(20),
  teamleadercode varchar(20), introducercode varchar(20), relationshipmgr varchar(20),
  directofficebrok numeric, mktdevbrok numeric, introducerbrok numeric, dealerbrok numeric,
  ownbrshare numeric, rmbrshare numeric, cmdtybrshare1 numeric, cmdtybrshare2 numeric, cmdtybrshare3 numeric,
  traderbrshare numeric, traderbrshare2 numeric, settlebrshare numeric,
  directofficebrokamt numeric, mktdevbrokamt numeric, introducerbrokamt numeric, dealerbrokamt numeric,
  ownbrshareamt numeric, rmbrshareamt numeric, cmdtybrshareamt1 numeric, cmdtybrshareamt2 numeric,
  cmdtybrshareamt3 numeric, traderbrshareamt numeric, settlebrshareamt numeric);
-- GETACCESSCONTROLCODE(firm, branch, family, subfamily, dealer, teamleader, introducer, rm, userid) = 1
-- keeps a row the user may see; the plainest working form lets every row through.
create function getaccesscontrolcode(varchar, varchar, varchar, varchar, varchar, varchar, varchar, varchar, varchar)
  returns numeric language sql immutable as 'select 1';

-- getSubbrokerage
create table tro_genrep (
  firmnumber varchar(10), users varchar(20), settlmnt varchar(20),
  family varchar(20), subfamily varchar(20), user2 varchar(20), teamleader varchar(20), root varchar(20),
  currdealer varchar(20), crossdealer varchar(20), dealer varchar(20),
  instrumnt varchar(10), mass varchar(20), seriesno varchar(20), ctrctcode varchar(20), strikprice numeric, optiontyp varchar(5),
  bs varchar(2), tdate oracle.date, stampduty numeric, stampfee numeric, currency varchar(5), remit_flag varchar(2),
  ratetru numeric, amount numeric, quantity numeric, source21 varchar(20),
  remisnno varchar(20), remisner varchar(20), remitsno varchar(20), remitser varchar(20),
  troorderno varchar(30), trosplitno numeric, trotranno numeric, st_date oracle.date,
  sarasple1 varchar(20), sarname1 varchar(60), samobile1 varchar(20), sarefno1 varchar(20), saemail1 varchar(60),
  sarasple2 varchar(20), sarname2 varchar(60), samobile2 varchar(20), sarefno2 varchar(20), saemail2 varchar(60),
  decjobnum numeric, qwbid varchar(5), format varchar(5), actual numeric);
create table vw_crgenrep_uqry (
  firmnumber varchar(10), cur_code varchar(20), cur_name varchar(60), dealernam varchar(60),
  oroname varchar(60), orcode varchar(20), orosubbranch varchar(10), orobranch varchar(10),
  zonan varchar(60), zone varchar(10), region varchar(10), regionan varchar(60));
create table opl_genrep (
  firmnumber varchar(10), users varchar(20), orobranch varchar(10), ccode varchar(20), clireftyp varchar(5), cliretype varchar(5),
  family varchar(20), subfamily varchar(20), teamleader varchar(20), currdealer varchar(20), crossdealer varchar(20), dealer varchar(20),
  product varchar(10), mass varchar(20), seriesno varchar(20), ctrctcode varchar(20), strikprice numeric, optiontyp varchar(5),
  bs varchar(2), trandate oracle.date, stampduty numeric, stampfee numeric, currency varchar(5), remit_flag varchar(2),
  tnxfctr numeric, amount numeric, qty numeric, source21 varchar(20), troorderno varchar(30), st_date oracle.date, decjobnum numeric,
  swapscheme varchar(5), buyer_code varchar(20), trozone varchar(10), troregion varchar(10), itemcode varchar(20), settlmnt varchar(20),
  qwbid varchar(5), format varchar(5), actual numeric);
create table vw_crgenreprate_uqry (
  name varchar(20), cliretype varchar(5), pnam varchar(60), orosubbranch varchar(10), orobranch varchar(10),
  sznam varchar(60), sz varchar(10), pz varchar(10), prznam varchar(60));
create table blmrep_isinbase (name varchar(20), igproduct varchar(10), igcode varchar(20), status varchar(2));
create table vw_compure_master (final_grp varchar(20));
