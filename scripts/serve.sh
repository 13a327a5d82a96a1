#!/usr/bin/env bash
# Serves RSS Reporter until Ctrl-C/SIGTERM: the SQL Server stand-in on 127.0.0.1,14330,
# fastcgi-mono-server4 with 001_Code/src as / and nginx on http://127.0.0.1:8080/.
set -e
cd "$(dirname "$0")/.."
repo=$PWD
tmp=$(mktemp -d /tmp/rssreporter.XXXXXX)
fcgi=${FASTCGI_PORT:-9000}
export MONO_IOMAP=all
pids=()
stop() {
    trap - INT TERM EXIT
    kill "${pids[@]}" 2>/dev/null || true
    wait
    rm -rf "$tmp"
}
trap stop INT TERM EXIT
up() { for i in $(seq 150); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return; sleep 0.2; done; }
python3 stubs/sqlserver/sqlserver.py --port 14330 & pids+=($!)
fastcgi-mono-server4 --applications=/:"$repo/001_Code/src/" --socket=tcp:127.0.0.1:$fcgi & pids+=($!)
up 14330; up $fcgi
sed -e "s|@ROOT@|$repo/001_Code/src|g" -e "s|@TMP@|$tmp|g" -e "s|@FCGI@|$fcgi|g" scripts/nginx.conf > "$tmp/nginx.conf"
nginx -p "$tmp" -c "$tmp/nginx.conf" & pids+=($!)
echo "RSS Reporter: http://127.0.0.1:8080/ (Ctrl-C stops it)"
wait -n
