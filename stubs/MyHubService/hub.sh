# Stand-in for the back-office service MyHubService: start/stop of stubs/MyHubService (build it first),
# to be sourced by the main start script.
#   hub_start RUN  starts it in the background (log RUN/myhubservice.log, pid RUN/myhubservice.pid,
#                  e-mails RUN/mail.txt) and waits until 127.0.0.1:8741 answers.
#   hub_stop RUN   stops the process named in RUN/myhubservice.pid.
HUB_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"

hub_start() {
    local run="$1" i
    mkdir -p "$run"
    mono "$HUB_DIR/bin/Debug/net48/MyHubService.exe" "$run" > "$run/myhubservice.log" 2>&1 &
    echo $! > "$run/myhubservice.pid"
    for i in $(seq 1 60); do
        if (exec 3<>/dev/tcp/127.0.0.1/8741) 2>/dev/null; then
            return 0
        fi
        if ! kill -0 "$(cat "$run/myhubservice.pid")" 2>/dev/null; then
            break
        fi
        sleep 0.5
    done
    echo "MyHubService stand-in did not start; see $run/myhubservice.log" >&2
    tail -n 20 "$run/myhubservice.log" >&2
    return 1
}

hub_stop() {
    local run="$1" pid i
    [ -f "$run/myhubservice.pid" ] || return 0
    pid="$(cat "$run/myhubservice.pid")"
    kill "$pid" 2>/dev/null
    for i in $(seq 1 20); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 0.25
    done
    kill -9 "$pid" 2>/dev/null
    rm -f "$run/myhubservice.pid"
}
