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
