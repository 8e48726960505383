#!/bin/bash
# Builds the solution and runs every test project under Mono, with a local event log and a display.
set -e
cd "$(dirname "$0")/.."
export MONO_EVENTLOG_TYPE="local:$(mktemp -d)"
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
    n=98
    while [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
    Xvfb :$n -screen 0 1280x1024x24 >/dev/null 2>&1 &
    XVFB_PID=$!
    trap 'kill $XVFB_PID 2>/dev/null || true' EXIT
    export DISPLAY=:$n
    for _ in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
fi
dotnet build CaldeDor.slnx
dotnet test CaldeDor.slnx --no-build
