#!/usr/bin/env bash
# Starts the application server stand-in and the host with its start address:
#   ./start.sh [document] [--out-of-browser]     (document: a file of stubs/Server/Documents, default "app")
# Then type host commands (set, click, key, answer, close, install, uninstall, tree, quit).
set -e
cd "$(dirname "$0")"
dotnet build BELSATEC.slnx -v q -nologo >&2
port=${PORT:-8080}
doc=app
flags=
for a in "$@"; do
  case "$a" in
    --*) flags="$flags $a" ;;
    *) doc=$a ;;
  esac
done
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port "$port" > /tmp/belsatec-server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q listening /tmp/belsatec-server.log 2>/dev/null; do sleep 0.2; done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll $flags "http://127.0.0.1:$port/$doc"
