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

-- getSubbrokerGrossRefundcompare
create table accountcursor (clientid varchar(20), drcr varchar(1), amount numeric, trantype varchar(10), transtype numeric,
  branchdate oracle.date, exchange varchar(10), booktype varchar(10), settlementperiod numeric, firmnumber varchar(10),
  product varchar(10), subbranchname varchar(20));
create table marginsubbroker (tradecode varchar(20), subbrokerupline varchar(20), subbrokergroupcode varchar(20), subbrokerlongname varchar(100));
create table subbroker (subbrokerid varchar(20), subbrokername varchar(20), subbrokerlongname varchar(100), subbrokerfirm varchar(10),
  subbrokerfamily varchar(20), subbrokersubfamily varchar(20), subbrokerupline varchar(20), subbrokercurdealerfilter varchar(20),
  subbrokerteamleader varchar(20), subbrokerintroducer varchar(20), subbrokerrelationshipmgr varchar(20));
