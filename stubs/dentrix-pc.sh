#!/usr/bin/env bash
# Stand-in: lays a stand-in Dentrix PC on this machine, then runs the command
# it is given there. The practice database is PostgreSQL on 127.0.0.1:55432,
# reached through unixODBC; the install folder, the General registry values
# and the key file are plain files in the PC folder ($DENTRIX_PC).
# Usage: bash stubs/dentrix-pc.sh [command...]
set -euo pipefail

STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export DENTRIX_PC="${DENTRIX_PC:-${TMPDIR:-/tmp}/weldato-dentrix-pc}"
PORT=55432

as_postgres() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 \
    || ! odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql odbc-postgresql unixodbc >/dev/null
fi
PGBIN="$(dirname "$(ls -d /usr/lib/postgresql/*/bin/initdb | sort -V | tail -1)")"

# The PC is laid afresh: a server left on its data is stopped first.
if [ -f "$DENTRIX_PC/pgdata/postmaster.pid" ]; then
    as_postgres "$PGBIN/pg_ctl" -D "$DENTRIX_PC/pgdata" -m fast stop >/dev/null || true
fi
rm -rf "$DENTRIX_PC"
INSTALL="$DENTRIX_PC/Program Files (x86)/Dentrix"
mkdir -p "$INSTALL" "$DENTRIX_PC/pgdata"
chmod 755 "$DENTRIX_PC"
[ "$(id -u)" = 0 ] && chown postgres "$DENTRIX_PC/pgdata"

as_postgres "$PGBIN/initdb" -D "$DENTRIX_PC/pgdata" -U postgres --auth=trust >/dev/null
as_postgres "$PGBIN/pg_ctl" -D "$DENTRIX_PC/pgdata" -w -l "$DENTRIX_PC/pgdata/server.log" \
    -o "-c listen_addresses=127.0.0.1 -c port=$PORT -c unix_socket_directories=''" start >/dev/null
stop_server() { as_postgres "$PGBIN/pg_ctl" -D "$DENTRIX_PC/pgdata" -m fast stop >/dev/null || true; }
trap stop_server EXIT

psql -q -h 127.0.0.1 -p "$PORT" -U postgres -c "CREATE DATABASE dentrix" >/dev/null
psql -q -h 127.0.0.1 -p "$PORT" -U postgres -d dentrix -v ON_ERROR_STOP=1 -f "$STUBS/practice.sql" >/dev/null

echo "stand-in placeholder for Dentrix.API.dll" > "$INSTALL/Dentrix.API.dll"
echo "17.4" > "$INSTALL/Dentrix.API.version"
echo "ExePath=$INSTALL" > "$DENTRIX_PC/general.txt"
export WELDATO_DENTRIX_USER_ID=weldato
export WELDATO_DENTRIX_PASSWORD=stand-in
export WELDATO_DENTRIX_KEY_FILE="$DENTRIX_PC/weldato.dtxkey"
echo "$WELDATO_DENTRIX_USER_ID" > "$WELDATO_DENTRIX_KEY_FILE"
export DENTRIX_PC_ODBC="Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=$PORT;Database=dentrix;Uid=postgres;Pwd=;"

if [ "$#" -gt 0 ]; then
    "$@"
fi
