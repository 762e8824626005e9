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
