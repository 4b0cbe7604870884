#!/usr/bin/env bash
# Prepares the device support database on this machine, as root: installs PostgreSQL where it is
# missing, starts it, creates the role and the database, and loads schema.sql. Running it again
# does no harm: it reloads the tables.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

pg_lsclusters -h | while read -r version cluster port status rest; do
    if [ "$status" != online ]; then
        pg_ctlcluster "$version" "$cluster" start
    fi
done

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtAc "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'encore'")" = 1 ] ||
    as_postgres "CREATE ROLE encore LOGIN PASSWORD 'encore'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'encore'")" = 1 ] ||
    as_postgres "CREATE DATABASE encore OWNER encore"

PGPASSWORD=encore PGOPTIONS="-c client_min_messages=warning" psql -h localhost -U encore -d encore -v ON_ERROR_STOP=1 -q -f schema.sql
