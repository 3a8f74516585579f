#!/bin/bash
# Builds everything, starts the service with what it needs (scripts/start.sh), runs every test,
# stops what it started, and ends with the line "N passed, N failed".
set -uo pipefail
HERE=$(cd "$(dirname "$0")/.." && pwd)
export RUN=${RUN:-$HERE/.run}
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
trap '"$HERE/scripts/stop.sh"' EXIT
"$HERE/scripts/start.sh" || { echo "0 passed, 1 failed"; exit 1; }
dotnet test "$HERE/tests/HotelBackend.Tests/HotelBackend.Tests.csproj" --no-build -nologo 2>&1 | tee "$RUN/test.log"
rc=${PIPESTATUS[0]}
# VSTest's closing line: "Passed!  - Failed:     0, Passed:    15, Skipped:     0, Total:    15, ..."
line=$(grep -E '^(Passed|Failed)! ' "$RUN/test.log" | tail -1)
p=$(sed -E 's/.*Passed: *([0-9]+).*/\1/' <<<"$line"); f=$(sed -E 's/.*Failed: *([0-9]+),.*/\1/' <<<"$line")
echo "${p:-0} passed, ${f:-1} failed"
exit $rc
