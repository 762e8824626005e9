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
