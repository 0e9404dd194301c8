#!/usr/bin/env bash
# Builds the service and starts it on http://127.0.0.1:8090/: PostgreSQL with the schema, the mail
# API stand-in (stubs/MailApi, outbox in ./outbox), fastcgi-mono-server4 running the site in src/,
# and nginx in front of it. ./stop.sh stops them again.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=$root/.run
export MONO_IOMAP=all
mkdir -p "$run" outbox src/App_Data src/ConfirmationPDF src/IssuedConfirmationPDF src/HotelConfirmationPDF src/SalesInvoicePDF

dotnet build src -nologo -v q -clp:ErrorsOnly
dotnet build stubs/MailApi -nologo -v q -clp:ErrorsOnly -o stubs/MailApi/bin

# PostgreSQL: the first cluster of Debian's package, with the service's role, database and schema.
read -r pg_version pg_cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$pg_version" "$pg_cluster" start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
as_postgres() { runuser -u postgres -- "$@"; }
as_postgres psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'emailservice'" | grep -q 1 \
    || as_postgres psql -qc "CREATE ROLE emailservice LOGIN PASSWORD 'emailservice'"
as_postgres psql -qtAc "SELECT 1 FROM pg_database WHERE datname = 'cbflightsbookingconfirmations'" | grep -q 1 \
    || as_postgres createdb -O emailservice cbflightsbookingconfirmations
PGPASSWORD=emailservice PGOPTIONS=--client-min-messages=warning psql -q -h 127.0.0.1 -U emailservice -d cbflightsbookingconfirmations -f db/schema.sql

nohup dotnet stubs/MailApi/bin/MailApi.dll http://127.0.0.1:8091/ "$root/outbox" > "$run/mailapi.log" 2>&1 &
echo $! > "$run/mailapi.pid"

nohup fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9090 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
user root;
pid $run/nginx.pid;
events {}
http {
    access_log off;
    client_max_body_size 50m;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:8090;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9090;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_read_timeout 600s;
        }
    }
}
CONF
nginx -e "$run/nginx-error.log" -c "$run/nginx.conf"

# The first request compiles the site, which takes a while.
for _ in $(seq 1 120); do
    curl -s -o /dev/null "http://127.0.0.1:8090/api/v1/EmailDetails/GetEmailDetailsByCB?cb=start" && break
    sleep 2
done
echo "Service started on http://127.0.0.1:8090/"
