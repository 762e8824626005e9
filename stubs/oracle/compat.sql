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
