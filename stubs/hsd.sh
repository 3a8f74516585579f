# Stand-in for the HSD database server (SQL Server): a private MariaDB on 127.0.0.1:8743, its data,
# socket, log and pid file under RUN, holding Core/sql/HSD.sql and the sample rows of
# stubs/hsd_sample.sql. Installs nothing and touches no other server.
# Source this file, then: db_start RUN / db_stop RUN (RUN: a writable folder for this run).
# Connection string: Server=127.0.0.1;Port=8743;Database=HSD;User ID=hsd;Password=hsd

HSD_ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"

# Starts the private MariaDB of RUN unless it already runs, then (re)creates database HSD and user
# hsd/hsd there and loads the data.
db_start() {
    local run="$1" client
    mkdir -p "$run" && run="$(cd "$run" && pwd)"
    client=(mariadb --no-defaults --socket="$run/mariadb.sock" -u "$(id -un)")
    if ! mariadb-admin --no-defaults --socket="$run/mariadb.sock" -u "$(id -un)" ping >/dev/null 2>&1; then
        if [ ! -d "$run/mariadb-data/mysql" ]; then
            mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$run/mariadb-data" \
                --skip-test-db >"$run/mariadb-install.log" 2>&1 \
                || { echo "db_start: mariadb-install-db failed, see $run/mariadb-install.log" >&2; return 1; }
        fi
        mariadbd --no-defaults --user="$(id -un)" --datadir="$run/mariadb-data" \
            --bind-address=127.0.0.1 --port=8743 --socket="$run/mariadb.sock" \
            --pid-file="$run/mariadb.pid" --log-error="$run/mariadb.log" </dev/null >/dev/null 2>&1 &
        local pid=$! i
        for i in $(seq 60); do
            mariadb-admin --no-defaults --socket="$run/mariadb.sock" -u "$(id -un)" ping >/dev/null 2>&1 && break
            kill -0 "$pid" 2>/dev/null && [ "$i" -lt 60 ] \
                || { echo "db_start: MariaDB did not start, see $run/mariadb.log" >&2; return 1; }
            sleep 1
        done
    fi
    "${client[@]}" -e "DROP DATABASE IF EXISTS HSD; CREATE DATABASE HSD CHARACTER SET utf8mb4;
        CREATE USER IF NOT EXISTS 'hsd'@'localhost' IDENTIFIED BY 'hsd';
        CREATE USER IF NOT EXISTS 'hsd'@'%' IDENTIFIED BY 'hsd';
        GRANT ALL ON HSD.* TO 'hsd'@'localhost'; GRANT ALL ON HSD.* TO 'hsd'@'%';" \
        && "${client[@]}" HSD <"$HSD_ROOT/Core/sql/HSD.sql" \
        && "${client[@]}" HSD <"$HSD_ROOT/stubs/hsd_sample.sql" \
        || { echo "db_start: loading HSD failed" >&2; return 1; }
}

# Stops the MariaDB that db_start started for RUN; nothing else.
db_stop() {
    local run="$1" pid i
    [ -f "$run/mariadb.pid" ] || return 0
    pid="$(cat "$run/mariadb.pid")"
    kill "$pid" 2>/dev/null
    for i in $(seq 30); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 1
    done
    rm -f "$run/mariadb.pid"
}
