-- Stand-in for SQL Server's own functions and types that the T-SQL of src/ and the schema of sql/
-- use, loaded into the public schema of the PostgreSQL database.

-- ISNULL returns the type of its first argument, as T-SQL's does.
CREATE FUNCTION isnull(value anyelement, replacement anycompatible) RETURNS anyelement
LANGUAGE plpgsql IMMUTABLE AS $$ BEGIN RETURN coalesce(value, replacement); END $$;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp $$;

CREATE DOMAIN datetime AS timestamp;
CREATE DOMAIN image AS bytea;
