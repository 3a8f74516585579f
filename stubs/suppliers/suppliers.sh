# Stand-in for the hotel suppliers (stubs/suppliers/server.py on 127.0.0.1:8742), sourced by the
# start and stop scripts:  suppliers_start RUN / suppliers_stop RUN
SUPPLIERS_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"

suppliers_start() {
    local run="$1" i
    python3 "$SUPPLIERS_DIR/server.py" > "$run/suppliers.log" 2>&1 &
    echo $! > "$run/suppliers.pid"
    for i in $(seq 1 40); do
        (exec 3<>/dev/tcp/127.0.0.1/8742) 2>/dev/null && return 0
        sleep 0.25
    done
    echo "supplier stand-ins did not start; see $run/suppliers.log" >&2
    return 1
}

suppliers_stop() {
    local run="$1"
    [ -f "$run/suppliers.pid" ] && kill "$(cat "$run/suppliers.pid")" 2>/dev/null
    rm -f "$run/suppliers.pid"
}
