#!/usr/bin/env bash
# Starts the MariaDB server that stands in for SQL Server here, and creates the PG, WebAdmin and
# ODIN databases anew from src/Database/schema.sql. Run again, it keeps the server and reloads the
# current schema into empty databases.
set -e
cd "$(dirname "$0")/.."
DATA_DIR="${PGBL_DB_DIR:-/var/tmp/pgbl-mariadb}"
SOCKET="$DATA_DIR/mariadb.sock"
PORT=3307

if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if [ ! -d "$DATA_DIR/mysql" ]; then
    mkdir -p "$DATA_DIR"
    mariadb-install-db --user=root --datadir="$DATA_DIR" --auth-root-authentication-method=socket > "$DATA_DIR/install.log"
fi
if ! mariadb-admin --socket="$SOCKET" ping > /dev/null 2>&1; then
    nohup /usr/sbin/mariadbd --user=root --datadir="$DATA_DIR" --socket="$SOCKET" --port="$PORT" \
        --bind-address=127.0.0.1 --pid-file="$DATA_DIR/mariadb.pid" > "$DATA_DIR/mariadb.log" 2>&1 < /dev/null &
    for i in $(seq 60); do
        mariadb-admin --socket="$SOCKET" ping > /dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb --socket="$SOCKET" -u root -e "CREATE USER IF NOT EXISTS 'pgbl'@'127.0.0.1' IDENTIFIED BY 'pgbl'; GRANT ALL ON *.* TO 'pgbl'@'127.0.0.1';"
for DB in PG WebAdmin ODIN; do
    mariadb --socket="$SOCKET" -u root -e "DROP DATABASE IF EXISTS \`$DB\`; CREATE DATABASE \`$DB\`;"
    mariadb --socket="$SOCKET" -u root "$DB" < src/Database/schema.sql
done
echo "MariaDB is up on 127.0.0.1:$PORT with the PG, WebAdmin and ODIN databases"
