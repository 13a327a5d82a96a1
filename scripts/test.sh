#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in and the site in the background, runs the tests
# and stops what it started.
set -e
cd "$(dirname "$0")/.."
bash scripts/build.sh
bash scripts/serve.sh > "${TMPDIR:-/tmp}/rssreporter-serve.log" 2>&1 &
server=$!
trap 'kill $server; wait $server || true' EXIT
for i in $(seq 60); do (echo > /dev/tcp/127.0.0.1/8080) 2>/dev/null && break; sleep 1; done
dotnet test --no-build tests/Tests.csproj
