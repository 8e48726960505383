#!/usr/bin/env bash
# Starts the CaldeDor add-in in the Outlook stand-in, against the CaldeDor server stand-in: builds
# what is missing or out of date, starts Xvfb when there is no display, starts the server and
# trusts its certificate authority, writes the add-in's registry values (Mono's registry) and runs
# Outlook, which reads the user's commands from stdin (help lists them). The server stops when
# Outlook ends.
#
# Environment variables that change the defaults:
#   CALDEDOR_SETTINGS        the server's settings file (stubs/CaldeDorServer/settings.json)
#   CALDEDOR_PORT            the server's https port (8443); Server = localhost:PORT
#   CALDEDOR_HTTP_PORT       the port of the update check (80)
#   CALDEDOR_APIKEY          APIKey (the apiKey in the server's settings)
#   CALDEDOR_LANGUAGE        Language (en)
#   CALDEDOR_CHECK_FOR_NEW_VERSION  CheckForNewVersion (true)
#   CALDEDOR_REGISTRY        other values under HKCU\Software\CaldeDor, "Name=Value;Name=Value"
#                            (e.g. "ForceUseCaldeDorForAttachments=true;RestoreOriginalMail=true")
#   CALDEDOR_USER            the Outlook user's mail address (user@example.com)
#   CALDEDOR_NO_BUILD=1      never build
set -euo pipefail

cd "$(dirname "$0")/.."
ROOT=$PWD
TMP=${TMPDIR:-/tmp}
SETTINGS=$(realpath "${CALDEDOR_SETTINGS:-$ROOT/stubs/CaldeDorServer/settings.json}")
DATA=$TMP/caldedor-server
PORT=${CALDEDOR_PORT:-8443}
HTTP_PORT=${CALDEDOR_HTTP_PORT:-80}
HOST_EXE=$ROOT/stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe
SERVER_DLL=$ROOT/stubs/CaldeDorServer/bin/Debug/net10.0/CaldeDorServer.dll

pids=()
cleanup() {
    for pid in "${pids[@]}"; do
        kill "$pid" 2>/dev/null || true
    done
}
trap cleanup EXIT

# True when the file $1 is missing or older than a source file under the folders that follow.
stale() {
    local output=$1
    shift
    [ ! -f "$output" ] || [ -n "$(find "$@" \( -path '*/obj' -o -path '*/bin' \) -prune -o -newer "$output" -type f \
        \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' -o -name '*.xml' -o -name '*.c' -o -name '*.config' \) -print -quit)" ]
}

if [ -z "${CALDEDOR_NO_BUILD:-}" ]; then
    if stale "$HOST_EXE" 002_OutlookAddIn1 stubs; then
        dotnet build CaldeDor.slnx
    fi
    if stale "$SERVER_DLL" stubs/CaldeDorServer; then
        dotnet build stubs/CaldeDorServer/CaldeDorServer.csproj
    fi
fi

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    if [ ! -e /tmp/.X11-unix/X99 ]; then
        Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
        pids+=($!)
        for _ in $(seq 50); do
            [ -e /tmp/.X11-unix/X99 ] && break
            sleep 0.1
        done
    fi
fi

mkdir -p "$DATA"
dotnet "$SERVER_DLL" --port "$PORT" --http-port "$HTTP_PORT" --settings "$SETTINGS" --data "$DATA" >"$DATA/server.log" 2>&1 &
server=$!
pids+=("$server")
until grep -qs "CaldeDorServer ready" "$DATA/server.log"; do
    if ! kill -0 "$server" 2>/dev/null; then
        cat "$DATA/server.log" >&2
        echo "The CaldeDor server stand-in did not start." >&2
        exit 1
    fi
    sleep 0.2
done

if ! grep -qE '^[[:space:]]*127\.0\.0\.1[[:space:]].*updates\.vendor\.example' /etc/hosts; then
    if [ -w /etc/hosts ]; then
        echo "127.0.0.1 updates.vendor.example" >>/etc/hosts
    else
        echo "Note: /etc/hosts lacks '127.0.0.1 updates.vendor.example'; the update check will not reach the server." >&2
    fi
fi

cert-sync --user "$DATA/ca.crt" >/dev/null

# The add-in's configuration, as an administrator would set it.
apikey=${CALDEDOR_APIKEY:-$(sed -n 's/^[[:space:]]*"apiKey"[[:space:]]*:[[:space:]]*"\([^"]*\)".*/\1/p' "$SETTINGS" | head -n 1)}
values=("Server=localhost:$PORT" "APIKey=$apikey" "Language=${CALDEDOR_LANGUAGE:-en}" "CheckForNewVersion=${CALDEDOR_CHECK_FOR_NEW_VERSION:-true}")
IFS=';' read -ra extra <<<"${CALDEDOR_REGISTRY:-}"
code=""
for pair in "${values[@]}" "${extra[@]}"; do
    [ -n "$pair" ] || continue
    name=${pair%%=*}
    value=${pair#*=}
    code+="Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Software\\CaldeDor\", @\"${name//\"/\"\"}\", @\"${value//\"/\"\"}\");"
done
csharp -e "$code"

export MONO_EVENTLOG_TYPE=local:$TMP/caldedor-eventlog
export MONO_IOMAP=all
mkdir -p "$TMP/caldedor-eventlog"

mono "$HOST_EXE" --user "${CALDEDOR_USER:-user@example.com}"
