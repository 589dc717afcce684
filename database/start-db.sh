#!/usr/bin/env bash
# Starts a private MariaDB instance for the ticket system (lower_case_table_names=1, because the
# code mixes the case of table names) on 127.0.0.1:${DB_PORT:-3307} and loads schema.sql (ticket database) and manager.sql (manager database).
# Usage: database/start-db.sh            (data in ${DB_DIR:-/tmp/ticketsystem-db})
set -e
DIR="${DB_DIR:-/tmp/ticketsystem-db}"
PORT="${DB_PORT:-3307}"
HERE="$(cd "$(dirname "$0")" && pwd)"
SOCK="$DIR/mysqld.sock"
if [ ! -d "$DIR/data/mysql" ]; then
    mkdir -p "$DIR/data"
    mariadb-install-db --no-defaults --datadir="$DIR/data" --user="$(whoami)" --lower-case-table-names=1 \
        --auth-root-authentication-method=socket --skip-test-db > "$DIR/install.log" 2>&1
fi
if ! mariadb-admin --socket="$SOCK" -uroot ping > /dev/null 2>&1; then
    mariadbd --no-defaults --datadir="$DIR/data" --socket="$SOCK" --pid-file="$DIR/mysqld.pid" \
        --port="$PORT" --bind-address=127.0.0.1 --lower-case-table-names=1 --user="$(whoami)" \
        --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci > "$DIR/mysqld.log" 2>&1 &
    for i in $(seq 60); do
        mariadb-admin --socket="$SOCK" -uroot ping > /dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb --socket="$SOCK" -uroot < "$HERE/schema.sql"
mariadb --socket="$SOCK" -uroot < "$HERE/manager.sql"
echo "MariaDB ready on 127.0.0.1:$PORT (socket $SOCK)"
