-- SQL Server stand-in: the T-SQL built-ins that the project's SQL calls, defined in PostgreSQL.
-- The provider in stubs/SqlServerStandIn rewrites what can't be a function (TOP, CONVERT, alias=expr, ...).
CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible
  LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT LOCALTIMESTAMP::timestamp(3)';
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;
-- LEN ignores trailing spaces
CREATE OR REPLACE FUNCTION len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1, '' ''))';
CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT strpos(lower($2), lower($1))';
CREATE OR REPLACE FUNCTION year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE OR REPLACE FUNCTION dateadd(part text, n float8, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT d + n * CASE lower(part)
    WHEN 'yy' THEN interval '1 year' WHEN 'yyyy' THEN interval '1 year' WHEN 'year' THEN interval '1 year'
    WHEN 'mm' THEN interval '1 month' WHEN 'm' THEN interval '1 month' WHEN 'month' THEN interval '1 month'
    WHEN 'hh' THEN interval '1 hour' WHEN 'hour' THEN interval '1 hour'
    WHEN 'mi' THEN interval '1 minute' WHEN 'n' THEN interval '1 minute' WHEN 'minute' THEN interval '1 minute'
    WHEN 'ss' THEN interval '1 second' WHEN 's' THEN interval '1 second' WHEN 'second' THEN interval '1 second'
    WHEN 'wk' THEN interval '1 week' WHEN 'ww' THEN interval '1 week'
    ELSE interval '1 day' END $$;
-- DATEDIFF counts the boundaries of the part crossed between the two dates
CREATE OR REPLACE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower(part)
    WHEN 'yy' THEN extract(year FROM b)::int - extract(year FROM a)::int
    WHEN 'yyyy' THEN extract(year FROM b)::int - extract(year FROM a)::int
    WHEN 'mm' THEN (extract(year FROM b)::int - extract(year FROM a)::int) * 12 + extract(month FROM b)::int - extract(month FROM a)::int
    WHEN 'hh' THEN (extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::int
    WHEN 'mi' THEN (extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
    WHEN 'n' THEN (extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
    WHEN 'ss' THEN extract(epoch FROM date_trunc('second', b) - date_trunc('second', a))::int
    WHEN 's' THEN extract(epoch FROM date_trunc('second', b) - date_trunc('second', a))::int
    ELSE b::date - a::date END $$;
-- CONVERT(char type, date, style): the styles the project uses
CREATE OR REPLACE FUNCTION tsql_style(d timestamp, style int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE style
    WHEN 111 THEN to_char(d, 'YYYY/MM/DD')
    WHEN 112 THEN to_char(d, 'YYYYMMDD')
    WHEN 108 THEN to_char(d, 'HH24:MI:SS')
    WHEN 21 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 121 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 23 THEN to_char(d, 'YYYY-MM-DD')
    ELSE to_char(d, 'YYYY-MM-DD HH24:MI:SS') END $$;
CREATE OR REPLACE FUNCTION tsql_style(d text, style int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tsql_style(d numeric, style int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
-- SQL Server converts text to numbers and dates where a column takes them (INSERT ... SELECT 'text', UPDATE SET)
-- and in CAST; '' is the number 0, blanks around the digits don't count
CREATE OR REPLACE FUNCTION tsql_int(text) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN btrim($1) = '''' THEN 0 ELSE int4in(btrim($1)::cstring) END';
DROP CAST IF EXISTS (text AS integer);
CREATE CAST (text AS integer) WITH FUNCTION tsql_int(text) AS ASSIGNMENT;
DROP CAST IF EXISTS (citext AS integer);
CREATE CAST (citext AS integer) WITH FUNCTION tsql_int(text) AS ASSIGNMENT;
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'text'::regtype AND casttarget = 'timestamp'::regtype) THEN
    CREATE CAST (text AS timestamp) WITH INOUT AS ASSIGNMENT;
  END IF;
END $$;
-- text compared with a number is compared as a number, as SQL Server converts it ('' is 0);
-- text that is no number matches nothing
CREATE OR REPLACE FUNCTION tsql_num(text) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN btrim($1) = '' THEN 0 WHEN btrim($1) ~ '^[-+]?[0-9]+(\.[0-9]+)?$' THEN btrim($1)::numeric END $$;
DO $$ DECLARE o text[]; BEGIN
  FOREACH o SLICE 1 IN ARRAY ARRAY[['=', 'eq'], ['<>', 'ne'], ['<', 'lt'], ['>', 'gt'], ['<=', 'le'], ['>=', 'ge']] LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_%s(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT tsql_num($1) %s $2''', o[2], o[1]);
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_%s(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 %s tsql_num($2)''', o[2], o[1]);
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = o[1] AND oprleft = 'text'::regtype AND oprright = 'integer'::regtype) THEN
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_%s)', o[1], o[2]);
      EXECUTE format('CREATE OPERATOR %s (LEFTARG = integer, RIGHTARG = text, FUNCTION = tsql_%s)', o[1], o[2]);
    END IF;
  END LOOP;
END $$;
-- @@identity: NULL where the session has made no identity yet (lastval() raises there)
CREATE OR REPLACE FUNCTION tsql_identity() RETURNS bigint LANGUAGE plpgsql AS
  'BEGIN RETURN lastval(); EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL; END';
-- a table of the other database FaxInfo (FaxInfo.dbo.MailTask) lives in schema faxinfo
CREATE SCHEMA IF NOT EXISTS faxinfo AUTHORIZATION exhibition;
