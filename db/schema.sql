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
  custodiancode varchar(20), settlementno numeric, productcode varchar(10), brokmovecreatedby varchar(20),
  exchangecode varchar(10), booktypecode varchar(10));
create table brokdetail (
  brokid numeric, login_id varchar(15), firmnumber varchar(10), branchcode varchar(10),
  brokeragedate oracle.date, transactiontype varchar(10), entry_type varchar(2),
  party_code varchar(20), party_type varchar(20), brokmove_party_type varchar(20),
  brokeragetype varchar(20), brokeragevalue numeric, brokmovedesc varchar(200),
  custodiancode varchar(20), settlementno numeric, productcode varchar(10), brokmovecreatedby varchar(20),
  exchangecode varchar(10), booktypecode varchar(10));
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
-- getSubbrokerGrossRefundcompare
create table accountcursor (clientid varchar(20), drcr varchar(1), amount numeric, trantype varchar(10), transtype numeric,
  branchdate oracle.date, exchange varchar(10), booktype varchar(10), settlementperiod numeric, firmnumber varchar(10),
  product varchar(10), subbranchname varchar(20));
create table marginsubbroker (tradecode varchar(20), subbrokerupline varchar(20), subbrokergroupcode varchar(20), subbrokerlongname varchar(100));
create table subbroker (subbrokerid varchar(20), subbrokername varchar(20), subbrokerlongname varchar(100), subbrokerfirm varchar(10),
  subbrokerfamily varchar(20), subbrokersubfamily varchar(20), subbrokerupline varchar(20), subbrokercurdealerfilter varchar(20),
  subbrokerteamleader varchar(20), subbrokerintroducer varchar(20), subbrokerrelationshipmgr varchar(20));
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
create table osecofilesdelrcv (like osecofilesdel);
create table osecofilestrn (like osecofilesdel,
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
create table getusrbrnchview (firmnumber varchar(20), userid varchar(20), branchcode varchar(20));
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
create table closingup (like ordertemplate);
-- GETACCESSCONTROLCODE(firm, branch, family, subfamily, dealer, teamleader, introducer, rm, userid) = 1
-- keeps a row the user may see: one of its hierarchy codes is linked to the user in dlmfdealersinfo_vw.
create function getaccesscontrolcode(varchar, varchar, varchar, varchar, varchar, varchar, varchar, varchar, varchar)
  returns numeric language sql stable as
  'select case when exists (select 1 from dlmfdealersinfo_vw d where d.firmnumber = $1 and d.userid = $9
     and d.dealercode in ($2, $3, $4, $5, $6, $7, $8)) then 1 else 0 end';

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
  qwbid varchar(5), format varchar(5), actual numeric, exchangecode varchar(10), booktypecode varchar(10));
create table vw_crgenreprate_uqry (
  name varchar(20), cliretype varchar(5), pnam varchar(60), orosubbranch varchar(10), orobranch varchar(10),
  sznam varchar(60), sz varchar(10), pz varchar(10), prznam varchar(60));
create table blmrep_isinbase (name varchar(20), igproduct varchar(10), igcode varchar(20), status varchar(2));
create table vw_compure_master (final_grp varchar(20));

-- getClientBrokslabdtl
create schema if not exists crm;
create schema if not exists launch;
create schema if not exists scrips;
create schema if not exists contract;
create table scrips.clgdetls (firmnumber varchar(20), firmyear varchar(10), regcode varchar(20), dbacode varchar(20), dba varchar(20),
    userid varchar(20), branchcode varchar(20), attbranchcode varchar(20), custcode varchar(20), instcode varchar(20), intrefno numeric,
    clgbasecode varchar(20), parcode varchar(20), excode varchar(20), voucher varchar(20), marginrefno varchar(20), exchangecode varchar(20),
    details varchar(40), marktype varchar(5), transacttype varchar(10), key varchar(20), tradedate oracle.date, expirydate oracle.date,
    enddate oracle.date, amt numeric, actamt numeric, cgstamt numeric, sgstamt numeric, igstamt numeric, clgstate varchar(20),
    usrstate varchar(20), brstate varchar(20), usergst varchar(20), brgst varchar(20), invoicenumber varchar(30), actinvoicenumber varchar(30),
    instrument varchar(20), successchrg numeric, tenderchrg numeric, serviceprocfee numeric, stockbrkchrg numeric, summationflag varchar(5),
    referfee numeric, openingfee numeric, rollovercharg numeric, deliverychrg numeric, contractchrg numeric, buysellchrg numeric,
    cfeeop numeric, cfeefut numeric, traderid varchar(20), dealerid varchar(20), brkbillid numeric, clrbrokbillid numeric,
    mcxoptexercisechrg numeric, mcxfutexercisechrg numeric, mcxotexercisechrg numeric, mcxgain numeric, ncdxinterest numeric,
    brokerage numeric, mfbrok numeric, subbrokslabrate numeric, subbrokslabamt numeric, margintype varchar(20));
create table launch.opentrades (firmnumber varchar(20), firmyear varchar(10), regcode varchar(20), dbacode varchar(20), dba varchar(20),
    userid varchar(20), branchcode varchar(20), curbranchcode varchar(20), attbranchcode varchar(20), custcode varchar(20),
    instcode varchar(20), familycode varchar(20), subfamilycode varchar(20), teamleadercode varchar(20), introdcode varchar(20),
    empcode varchar(20), conversion varchar(20), intrefno numeric, entryno numeric, clgbasecode varchar(20), parcode varchar(20),
    excode varchar(20), product varchar(20), transacttype varchar(10), tradedate oracle.date, expirydate oracle.date,
    expirydateorginal oracle.date, amt numeric, premium numeric, splitentry varchar(5), lateentry varchar(5), transferflag varchar(5));
create table launch.opentradebrokdet (firmnumber varchar(20), financialyear varchar(10), intrefno numeric, clientbkmascode varchar(20));
create table launch.clientbrokdetail (firmnumber varchar(20), intrefno numeric, clientbkmascode varchar(20), clintbkmascode varchar(20),
    debit numeric, credit numeric, actamt numeric);
create table launch.clientbrokmaster (firmnumber varchar(20), financialyear varchar(10), clntbrokcode varchar(20), fromdate oracle.date,
    todate oracle.date, billingperiodstart oracle.date, brkcollfor varchar(20), subbroktype varchar(20), subbrokstatus varchar(20),
    paidin varchar(20), basedon varchar(20), servicetax numeric, subbrokcode varchar(20), brokeragepaybasedonfreq varchar(20),
    groupbrokeragebilling varchar(20));
create table launch.slabrangedetail (firmnumber varchar(20), financialyear varchar(10), clntbkrhead varchar(20), effectdate oracle.date,
    effectdateold oracle.date, basedon varchar(20), appliedtype varchar(20), billcategory varchar(20), billname varchar(40));
create table launch.nonlistedcalltype (entryno numeric, financialyear varchar(10), brokerageperiod varchar(20), brokeragetype numeric,
    calltype1 varchar(20), appliedtype varchar(20));
create table launch.nonlistedinstparms (firmnumber varchar(20), regcode varchar(20), dbacode varchar(20), entryno numeric, sno numeric,
    cmbracket1 numeric, ceeffectdate oracle.date, cebracketpoints numeric, cmbracket2 numeric, cqeffectdate oracle.date,
    cqbracketpoints numeric, cmbracket3 numeric, coeffectdate oracle.date, cobracketpoints numeric, cmbracket4 numeric,
    cqffectdate oracle.date, cmbracket5 numeric, cueffectdate oracle.date, cubracketpoints numeric);
create table launch.clientslabdet (firmnumber varchar(20), firmyear varchar(10), regcode varchar(20), dbacode varchar(20),
    branchcode varchar(20), callgrp varchar(10), frmcrores numeric, tocrores numeric, fromdate oracle.date, todate oracle.date);
create table launch.optexercise (firmnumber varchar(20), participantcode varchar(20), expirydate oracle.date);
create table scrips.clientsparameter1 (firmnumber varchar(20), firmyear varchar(10), excode varchar(20), voucher varchar(20),
    original numeric, expirydate oracle.date, brkcalloption varchar(5), clgstatecode varchar(20));
create table scrips.intdef (intrefno numeric, tradedate oracle.date, elapsdays numeric, qty numeric, amt numeric);
create table scrips.intmargin (product varchar(20), productgrp varchar(20), exchangecode varchar(20));
create table scrips.product (productgrp varchar(20), booktypecode varchar(20));
create table scrips.iqsource (firmnumber varchar(20), firmyear varchar(10), iqbasecode varchar(20), regbasecode varchar(20),
    branchcode varchar(20), branchlongname varchar(100), fromdate oracle.date, todate oracle.date, turnoverpremies numeric);
create table scrips.trdmydmcx (firmnumber varchar(20), login1 varchar(20), login2 varchar(20), tradedate oracle.date);
create table brkbillinit (firmnumber varchar(20), financialyear varchar(10), instcode varchar(20), intrefno numeric,
    productgrp varchar(20), billingdateto oracle.date);
create table crm.cust (firmnumber varchar(20), regcode varchar(20), dbacode varchar(20), custcode varchar(20), instcode varchar(20),
    custlongname varchar(100), startdate oracle.date, familycode varchar(20), subfamilycode varchar(20), empcode varchar(20),
    teamleadercode varchar(20), introdcode varchar(20), status varchar(20));
create table crm.custbranch (intrefno numeric, introdbranchcode varchar(20), introdregcode varchar(20), introddbacode varchar(20),
    branchfrmdt oracle.date, branchtodt oracle.date, exittype varchar(10), calltype1 varchar(20), cholidays numeric, rholidays numeric);
create table crm.custmargin (marginrefno varchar(20));
create table crm.calltype (firmnumber varchar(20), regcode varchar(20), dbacode varchar(20));
create table crm.branch (firmnumber varchar(20), firmyear varchar(10), regcode varchar(20), dbacode varchar(20), branchcode varchar(20),
    branchlongname varchar(100), cbranchcode varchar(20), stategst varchar(20), fromdate oracle.date, todate oracle.date);
create table crm.region (firmnumber varchar(20), firmyear varchar(10), dbacode varchar(20), regioncode varchar(20),
    regionlongname varchar(100), zonecode varchar(20), zonelongname varchar(100), fromdate oracle.date, todate oracle.date);
create table crm.zone (firmnumber varchar(20), firmyear varchar(10), dbacode varchar(20), zonecode varchar(20), zonelongname varchar(100),
    regioncode varchar(20), subzonecode varchar(20), fromdate oracle.date, todate oracle.date);
create table crm.subzone (firmnumber varchar(20), dbacode varchar(20), zonecode varchar(20), subzonecode varchar(20));
create table crm.reg2bas (firmnumber varchar(20), firmyear varchar(10), dbacode varchar(20), regbasecode varchar(20),
    regioncode varchar(20), retactcode varchar(20), fromdate oracle.date, todate oracle.date);
create table crm.zon2basrg (firmnumber varchar(20), firmyear varchar(10), dbacode varchar(20), regbasecode varchar(20),
    zonecode varchar(20), cbasecode varchar(20));
create table crm.activity (firmnumber varchar(20), firmyear varchar(10), dbacode varchar(20), actcode varchar(20), actity varchar(20),
    cbranchcode varchar(20), rbsactcode varchar(20), fromdate oracle.date, todate oracle.date);
create table crm.statemaster (firmnumber varchar(20), dbacode varchar(20), statecode varchar(20), statename varchar(100),
    actcode varchar(20));
create table crm.exchange (firmnumber varchar(20), cbasecode varchar(20));
create table contract.parameter1 (firmnumber varchar(20), parcode varchar(20));
