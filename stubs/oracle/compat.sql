-- Stand-in for the Oracle server: Oracle built-ins that orafce lacks, added as the reports need them.

-- to_char(<text>): getAutojvEntry compares a varchar column with to_char(:financialyear).
create or replace function public.to_char(text) returns text language sql immutable as 'select $1';

-- to_char(date, 'Dd fmMon YYYY'): getBrokeragedetail formats its key dates so. Oracle reads the
-- mixed-case Dd as DD (day of month); PostgreSQL reads D then d (day of week twice): normalise it.
create or replace function public.to_char(tdDate timestamp, tcFormat text) returns text language sql stable as
$$ select pg_catalog.to_char(tdDate, regexp_replace(tcFormat, '(?<![A-Za-z])(Dd|dD)(?![A-Za-z])', 'DD', 'g')) $$;

-- add_months(date, <numeric>): getBrokeragedetail passes trunc(months_between(..) / 12) * 12, a
-- numeric; orafce takes an integer count only. Oracle truncates a fractional count. Returns a date
-- so that sysdate - add_months(..) gives days, as in Oracle.
create or replace function public.add_months(tdDate timestamp, tnMonths numeric) returns oracle.date language sql immutable as
$$ select oracle.add_months(tdDate::timestamptz, trunc(tnMonths)::int)::oracle.date $$;
-- to_date(<date>, fmt): getTurnoverbreakup's form for more than 75 sub-branches tests
-- TO_DATE(BRANCHTODATE, 'YYYY-MM-DD') IS NOT NULL on a DATE column; orafce has only to_date(text, ...).
-- Oracle turns the date to text and back, which gives the same date.
create or replace function public.to_date(timestamp, text) returns timestamp language sql immutable as 'select $1';
-- getSubbrokerage builds its syscode as ''||instrumnt||' '||...||strikprice||' '||optiontyp and as
-- trim(trim(product)||...||trim(strikprice)||' '||optiontyp); futures have no strike or option type.
-- ||: Oracle's concatenation skips NULL operands ('' is NULL there too); PostgreSQL's gives NULL.
-- These shadow pg_catalog's text || text and text || anynonarray (search_path puts public first).
create or replace function public.ora_concat(text, text) returns text language sql immutable
  as 'select case when $1 is null and $2 is null then null else pg_catalog.textcat(coalesce($1, ''''), coalesce($2, '''')) end';
create or replace function public.ora_concat(text, anynonarray) returns text language sql immutable
  as 'select public.ora_concat($1, $2::text)';
create operator public.|| (leftarg = text, rightarg = text, function = public.ora_concat);
create operator public.|| (leftarg = text, rightarg = anynonarray, function = public.ora_concat);
-- trim(<number>): Oracle converts the number to text. The grammar turns TRIM(x) into pg_catalog.btrim(x),
-- so this overload must be in pg_catalog (start.sh loads these files as the superuser).
create or replace function pg_catalog.btrim(numeric) returns text language sql immutable as 'select $1::text';
