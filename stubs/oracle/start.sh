#!/usr/bin/env bash
# Stand-in for the Oracle server: PostgreSQL 15 with orafce. Idempotent: installs the packages
# when missing, starts the cluster, (re)creates the role and the database of BROKQRY_DB, then
# loads the compat SQL beside this script and db/schema.sql.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)
cs=${BROKQRY_DB:-Host=localhost;Username=brokqry;Password=brokqry;Database=brokqry}
setting() { tr ';' '\n' <<<"$cs" | sed -n "s/^ *$1 *= *//Ip" | head -n 1; }
host=$(setting Host); user=$(setting Username); pass=$(setting Password); db=$(setting Database)
port=$(setting Port); port=${port:-5432}

if ! dpkg -s postgresql-15 postgresql-15-orafce >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start

pgsu() { PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q -p "$port" "$@"; }
pgsu -c "select 1" >/dev/null
pgsu -tc "select 1 from pg_roles where rolname = '$user'" | grep -q 1 \
    || pgsu -c "create role \"$user\" login password '$pass'"
pgsu -c "drop database if exists \"$db\" with (force)"
pgsu -c "create database \"$db\" owner \"$user\""
pgsu -d "$db" -c "create extension orafce"
pgsu -d "$db" -c "alter database \"$db\" set search_path = public, oracle, pg_catalog"
pgsu -d "$db" -c "alter database \"$db\" set join_collapse_limit = 64" -c "alter database \"$db\" set from_collapse_limit = 64"
# JIT compiling the large report queries (planned before the small tables are analysed) takes seconds.
pgsu -d "$db" -c "alter database \"$db\" set jit = off"
for f in "$here"/*.sql; do pgsu -d "$db" <"$f"; done   # as the superuser: compat SQL may add to pg_catalog
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$pass psql -v ON_ERROR_STOP=1 -q -h "$host" -p "$port" -U "$user" -d "$db" -f "$top/db/schema.sql"
echo "oracle stand-in ready: database $db on $host:$port"
