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
-- It gives a DATE, as Oracle's does: getClientBrokslabdtl subtracts two of them to count days.
create or replace function public.to_date(timestamp, text) returns oracle.date language sql immutable as 'select $1::oracle.date';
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
-- nvl(<varchar2>, <DATE>): getClientBrokslabdtl's tomaxtrandate is nvl(to_char(max(tradedate), fmt), enddate);
-- Oracle gives the first argument's type and turns the DATE into text by NLS_DATE_FORMAT (DD-MON-RR).
-- nvl(text, text) keeps nvl(<varchar>, 'N') on the text form once the (text, timestamp) one exists.
create or replace function public.nvl(text, timestamp) returns text language sql immutable
  as 'select coalesce($1, upper(pg_catalog.to_char($2, ''DD-Mon-YY'')))';
create or replace function public.nvl(text, text) returns text language sql immutable as 'select coalesce($1, $2)';
-- decode with 7 search/result pairs and a default (orafce stops at 3 pairs): getClientBrokslabdtl's
-- invoice number maps the trade month's initial. Oracle's decode matches NULL with NULL.
create or replace function public.decode(anyelement, anyelement, anycompatible, anyelement, anycompatible, anyelement, anycompatible,
    anyelement, anycompatible, anyelement, anycompatible, anyelement, anycompatible, anyelement, anycompatible, anycompatible)
  returns anycompatible language sql immutable as
  'select case when $1 is not distinct from $2 then $3 when $1 is not distinct from $4 then $5 when $1 is not distinct from $6 then $7
     when $1 is not distinct from $8 then $9 when $1 is not distinct from $10 then $11 when $1 is not distinct from $12 then $13
     when $1 is not distinct from $14 then $15 else $16 end';
-- <text> + <number>: Oracle converts the text to NUMBER. getClientBrokslabdtl's invoice number adds to to_char(tradedate, 'YYYY').
create or replace function public.ora_text_plus(text, numeric) returns numeric language sql immutable as 'select $1::numeric + $2';
create operator public.+ (leftarg = text, rightarg = numeric, function = public.ora_text_plus);
-- to_char(<text>, fmt): Oracle converts the text to NUMBER first. getClientBrokslabdtl formats substr(actinvoicenumber, 8, 10).
create or replace function public.to_char(text, text) returns text language sql immutable as 'select pg_catalog.to_char($1::numeric, $2)';
-- replace(s, search) with no replacement: Oracle removes every search string. getClientBrokslabdtl strips quotes from calltype1.
create or replace function public.replace(text, text) returns text language sql immutable as 'select pg_catalog.replace($1, $2, '''')';
