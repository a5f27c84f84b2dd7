#!/usr/bin/env bash
# Starts this machine's PostgreSQL (the host of the SQL Server stand-in), creates the role and the
# database if they are missing (text sorts as SQL Server's Chinese collation: digits, Latin, then Chinese
# by pinyin), and loads the compatibility definitions, the schema and the procedures.
# Usage: bash db/setup.sh      (as root; idempotent)
set -e
export PGOPTIONS="-c client_min_messages=warning"
here=$(cd "$(dirname "$0")" && pwd)
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_lsclusters -h | grep "^$ver main" | grep -q online || pg_ctlcluster "$ver" main start -o "-c listen_addresses=127.0.0.1"
for i in $(seq 1 30); do su postgres -c "psql -qAtc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qAtc \"select 1 from pg_roles where rolname='exhibition'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role exhibition login password 'exhibition'\""
su postgres -c "psql -qAtc \"select 1 from pg_database where datname='exhibition'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create database exhibition owner exhibition template template0 encoding 'UTF8' locale 'C.UTF-8' locale_provider icu icu_locale 'zh-u-kr-latn'\""
su postgres -c "psql -q -v ON_ERROR_STOP=1 -d exhibition -c 'create extension if not exists citext'"
# the compatibility definitions create casts between built-in types, which takes the superuser
su postgres -c "psql -q -v ON_ERROR_STOP=1 -d exhibition" < "$here/compat.sql" >/dev/null
for f in schema.sql procedures.sql; do
  [ -f "$here/$f" ] && PGPASSWORD=exhibition psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U exhibition -d exhibition -f "$here/$f" >/dev/null
done
echo "database exhibition ready on 127.0.0.1:5432"
