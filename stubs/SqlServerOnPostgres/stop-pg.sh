#!/usr/bin/env bash
# Stops the throw-away PostgreSQL cluster that start-pg.sh started.
runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D "${PGROOT:-/tmp/zenririx-pg}/data" -m fast -w stop
