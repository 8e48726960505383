#!/bin/bash
# Builds the solution and runs every test project under Mono, with a local event log and a display.
set -e
cd "$(dirname "$0")/.."
export MONO_EVENTLOG_TYPE="local:$(mktemp -d)"
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
    # Xvfb takes the first free display and writes its number once it listens.
    display_file=$(mktemp)
    Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$display_file" >/dev/null 2>&1 &
    XVFB_PID=$!
    trap 'kill $XVFB_PID 2>/dev/null || true' EXIT
    for _ in $(seq 100); do [ -s "$display_file" ] && break; sleep 0.1; done
    [ -s "$display_file" ] || { echo "Xvfb did not start" >&2; exit 1; }
    export DISPLAY=":$(cat "$display_file")"
fi
dotnet build CaldeDor.slnx
# A test that hangs ends the run with its name instead of holding it.
dotnet test CaldeDor.slnx --no-build --blame-hang-timeout 10m --blame-hang-dump-type none
