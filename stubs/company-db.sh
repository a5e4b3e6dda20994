#!/bin/bash
# Stand-in for the SBO company host: starts this machine's PostgreSQL 15, sets the login sa
# (password sbo) and makes the company database anew from company.sql.
# Usage: company-db.sh [database name, default SBODemo_US_64]
set -euo pipefail
db=${1:-SBODemo_US_64}
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -q && apt-get install -y -q postgresql
fi
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1 -v db='$db'" <<'SQL'
SET client_min_messages TO warning;
SELECT 'CREATE ROLE sa LOGIN' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'sa') \gexec
ALTER ROLE sa PASSWORD 'sbo';
DROP DATABASE IF EXISTS :"db" WITH (FORCE);
CREATE DATABASE :"db" OWNER sa;
SQL
PGPASSWORD=sbo psql -q -v ON_ERROR_STOP=1 -h localhost -U sa -d "$db" -f "$(dirname "$0")/company.sql"
