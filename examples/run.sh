#!/usr/bin/env bash
# Loads the schema and example.sql into PostgreSQL (started by stubs/postgres/start.sh), makes the
# two package files and runs the example for the till 1 of the company DEMO.
set -e
cd "$(dirname "$0")/.."
mkdir -p /tmp/belvatro-example/packs
head -c 100000 /dev/urandom > /tmp/belvatro-example/packs/pack1.dat
head -c 70000 /dev/urandom > /tmp/belvatro-example/packs/pack2.dat
sha256sum /tmp/belvatro-example/packs/*
{
    echo "DROP SCHEMA IF EXISTS belvatro_common, demo CASCADE; CREATE SCHEMA belvatro_common; SET search_path = belvatro_common, public;"
    cat sql/common.sql
    echo "CREATE SCHEMA demo; SET search_path = demo, public;"
    cat sql/company.sql stubs/postgres/erp.sql examples/example.sql
} | runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d belvatro
BELVATRO_CLIENTS="$PWD/examples/Clients.xml" dotnet run --project examples -- 1 DEMO /tmp/belvatro-example/download
runuser -u postgres -- psql -d belvatro -c "SELECT ID, Stato, UpdateDate FROM demo.td1_packupdate ORDER BY ID"
ls /tmp/belvatro-example/packs
