#!/usr/bin/env bash
# Stands in for the SQL Server instance: starts a throw-away PostgreSQL 15 cluster on 127.0.0.1:${PGPORT:-55432}
# (data under ${PGROOT:-/tmp/zenririx-pg}), as the postgres user, and creates the role and database of the
# connection strings (zenririx/zenririx, database zenririx). A newly created database gets schema.sql.
# Safe to run twice. Stop it with stop-pg.sh. Set PGFRESH=1 to drop and re-create the database.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
PGBIN=/usr/lib/postgresql/15/bin
D=${PGROOT:-/tmp/zenririx-pg}
PORT=${PGPORT:-55432}
DB=${PGDATABASE_NAME:-zenririx}
install -d -m 700 -o postgres -g postgres "$D/data"; install -d -m 755 -o postgres -g postgres "$D/run"
if [ ! -f "$D/data/PG_VERSION" ]; then
  runuser -u postgres -- $PGBIN/initdb -D "$D/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 \
    -E UTF8 --locale=C.UTF-8 >"$D/run/initdb.log"
fi
if ! runuser -u postgres -- $PGBIN/pg_ctl -D "$D/data" status >/dev/null 2>&1; then
  runuser -u postgres -- $PGBIN/pg_ctl -D "$D/data" -l "$D/run/server.log" -w -o \
    "-c listen_addresses=127.0.0.1 -p $PORT -k $D/run -c fsync=off -c max_prepared_transactions=20 -c max_connections=200" start >/dev/null
fi
psql_su() { runuser -u postgres -- psql -h "$D/run" -p "$PORT" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
[ "${PGFRESH:-0}" = 1 ] && psql_su -c "DROP DATABASE IF EXISTS $DB WITH (FORCE)"
psql_su <<SQL
SELECT 'CREATE ROLE zenririx LOGIN PASSWORD ''zenririx''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'zenririx')\gexec
ALTER ROLE zenririx SET search_path = dbo, public;
SQL
if [ -z "$(psql_su -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB'")" ]; then
  psql_su -c "CREATE DATABASE $DB OWNER zenririx"
  psql_su -d "$DB" -f "$HERE/schema.sql" >/dev/null
fi
echo "PostgreSQL on 127.0.0.1:$PORT, database $DB (data in $D)"
