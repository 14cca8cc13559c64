#!/usr/bin/env bash
# Starts the stand-in for the gone servers (stubs/) with its sample data on a free port, runs the
# example with HTTP_PROXY pointed at it, then stops the stand-in. Arguments go to the example.
set -euo pipefail
cd "$(dirname "$0")"
for project in stubs/StandIn.csproj example/Example.csproj; do
  out=$(dotnet build "$project" -nologo -v q) || { echo "$out"; exit 1; }
done
log=$(mktemp)
dotnet stubs/bin/Debug/net10.0/StandIn.dll 0 stubs/sample-data.json > "$log" &
server=$!
trap 'kill $server; rm -f "$log"' EXIT
until grep -q "listening on" "$log"; do sleep 0.2; done
HTTP_PROXY=$(grep -o "http://127.0.0.1:[0-9]*" "$log") dotnet example/bin/Debug/net10.0/Example.dll "$@"
