#!/usr/bin/env bash
# The test command: prepares the test database, then builds every project of Enterprise.sln and
# runs the tests. The database tests read PostgreSQL through the ODBC DSN NorReportsTest (user and
# password norreports). Safe to run again on the same machine.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! dpkg -s postgresql unixodbc odbc-postgresql >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql unixodbc odbc-postgresql >/dev/null
fi
version=$(ls /etc/postgresql | sort -V | tail -n 1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
as_postgres() { runuser -u postgres -- psql -qtA -c "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'norreports'")" = 1 ] ||
  as_postgres "CREATE ROLE norreports LOGIN PASSWORD 'norreports'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'norreports_test'")" = 1 ] ||
  as_postgres "CREATE DATABASE norreports_test OWNER norreports"
PGPASSWORD=norreports PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U norreports -d norreports_test -f ValdevelNorReports/db/schema.sql
grep -q '^\[NorReportsTest\]' /etc/odbc.ini 2>/dev/null || cat >> /etc/odbc.ini <<'INI'
[NorReportsTest]
Driver = PostgreSQL Unicode
Servername = localhost
Port = 5432
Database = norreports_test
INI

dotnet build Enterprise.sln
dotnet test Enterprise.sln --no-build
