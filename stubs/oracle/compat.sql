-- Stand-in for the Oracle server: Oracle built-ins that orafce lacks, added as the reports need them.

-- to_char(<text>): getAutojvEntry compares a varchar column with to_char(:financialyear).
create or replace function public.to_char(text) returns text language sql immutable as 'select $1';

-- to_date(<date>, fmt): getTurnoverbreakup's form for more than 75 sub-branches tests
-- TO_DATE(BRANCHTODATE, 'YYYY-MM-DD') IS NOT NULL on a DATE column; orafce has only to_date(text, ...).
-- Oracle turns the date to text and back, which gives the same date.
create or replace function public.to_date(timestamp, text) returns timestamp language sql immutable as 'select $1';
