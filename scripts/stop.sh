#!/bin/bash
# Stops what scripts/start.sh started.
HERE=$(cd "$(dirname "$0")/.." && pwd)
RUN=${RUN:-$HERE/.run}
for f in nginx.master.pid fastcgi.pid; do [ -f "$RUN/$f" ] && kill "$(cat "$RUN/$f")" 2>/dev/null; rm -f "$RUN/$f"; done
source "$HERE/stubs/hsd.sh"
source "$HERE/stubs/MyHubService/hub.sh"
source "$HERE/stubs/suppliers/suppliers.sh"
suppliers_stop "$RUN"
hub_stop "$RUN"
db_stop "$RUN"
exit 0
