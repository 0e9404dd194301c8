#!/usr/bin/env bash
# Stops what start.sh started.
cd "$(dirname "$0")"
run=$(pwd)/.run
[ -f "$run/nginx.pid" ] && nginx -e "$run/nginx-error.log" -c "$run/nginx.conf" -s stop
for name in fastcgi mailapi; do
    [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null
    rm -f "$run/$name.pid"
done
read -r pg_version pg_cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$pg_version" "$pg_cluster" stop 2>/dev/null
exit 0
