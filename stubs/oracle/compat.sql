-- Stand-in for the Oracle server: Oracle built-ins that orafce lacks, added as the reports need them.

-- to_char(<text>): getAutojvEntry compares a varchar column with to_char(:financialyear).
create or replace function public.to_char(text) returns text language sql immutable as 'select $1';
