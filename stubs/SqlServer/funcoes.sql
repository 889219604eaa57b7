-- Stand-in for SQL Server: the T-SQL functions that the stand-in's provider leaves in the SQL or
-- renames (DATEADD(DAY, …) to dateadd_day(…), CONVERT(int, …) to convert_int(…) and so on).
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp $$;
CREATE FUNCTION dateadd_day(integer, timestamp) RETURNS timestamp LANGUAGE sql AS $$ SELECT $2 + $1 * interval '1 day' $$;
-- Day boundaries crossed, as SQL Server counts them.
CREATE FUNCTION datediff_day(timestamp, timestamp) RETURNS integer LANGUAGE sql AS $$ SELECT $2::date - $1::date $$;
CREATE FUNCTION convert_int(numeric) RETURNS integer LANGUAGE sql AS $$ SELECT trunc($1)::integer $$;
-- decimal with no precision is decimal(18,0).
CREATE FUNCTION convert_decimal(numeric) RETURNS numeric(18,0) LANGUAGE sql AS $$ SELECT $1::numeric(18,0) $$;
CREATE FUNCTION convert_datetime(timestamp, integer) RETURNS timestamp LANGUAGE sql AS $$ SELECT $1 $$;
-- Style 101, the only one the queries use: mm/dd/yyyy.
CREATE FUNCTION convert_varchar(timestamp, integer) RETURNS text LANGUAGE sql AS $$ SELECT to_char($1, 'MM/DD/YYYY') $$;
CREATE FUNCTION rtrim(integer) RETURNS text LANGUAGE sql AS $$ SELECT $1::text $$;
