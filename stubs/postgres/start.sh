#!/usr/bin/env bash
# Stand-in for SQL Server: installs PostgreSQL if missing, starts it, sets the password of the user
# postgres to "belvatro", makes the database "belvatro" anew and loads tsql.sql into its public
# schema. BELVATRO_DB=Host=localhost;Username=postgres;Password=belvatro;Database=belvatro
set -e
cd "$(dirname "$0")"
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
[ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
runuser -u postgres -- psql -q -c "ALTER USER postgres PASSWORD 'belvatro'"
runuser -u postgres -- dropdb --if-exists --force belvatro
runuser -u postgres -- createdb belvatro
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d belvatro < tsql.sql
