#!/usr/bin/env bash
# Starts the program: MariaDB with Database/ loaded into an empty database, the SQL Server
# stand-in (stubs/SqlServer) in front of it, and nginx with one fastcgi-mono-server4 serving
# the four parts, each at its own path.
#   ./start.sh        build, load the database, start everything, print the addresses
#   ./start.sh web    rebuild the parts and restart the web server only
#   ./start.sh stop   stop what it started
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
PORT=${PORT:-8080}                  # the address of the four parts: http://127.0.0.1:$PORT
TDS_PORT=${TDS_PORT:-14330}         # the port that every Web.config's MSSQL connection string names
FASTCGI_PORT=${FASTCGI_PORT:-9000}
DB=backend
RUN=$ROOT/.run
mkdir -p "$RUN"

APPS="/lorraTix:$ROOT/001_Models/src/WebAPI,/QuavaDex:$ROOT/002_QuavaDex,/DashboardPortal:$ROOT/003_DashboardPortal/src/DashboardPortal/widget,/WidgetReport:$ROOT/004_WidgetReport/src/WidgetReport"

stop_pid() {
  if [ -f "$RUN/$1.pid" ]; then
    kill "$(cat "$RUN/$1.pid")" 2>/dev/null || true
    rm -f "$RUN/$1.pid"
  fi
}

stop_web() {
  [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
  stop_pid fastcgi
  pkill -f "fastcgi-mono-server4.exe.*--socket=tcp:127.0.0.1:$FASTCGI_PORT" 2>/dev/null || true
}

start_web() {
  # Mono's ASP.NET keeps compiled pages here; a rebuild needs them fresh.
  rm -rf /tmp/$(whoami)-temp-aspnet-0 2>/dev/null || true
  MONO_IOMAP=all setsid fastcgi-mono-server4 --applications="$APPS" --socket="tcp:127.0.0.1:$FASTCGI_PORT" \
    >"$RUN/fastcgi.log" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"
  cat >"$RUN/nginx.conf" <<EOF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 50m;
  client_body_temp_path $RUN/nginx-body;
  fastcgi_temp_path $RUN/nginx-fastcgi;
  fastcgi_read_timeout 300;
  server {
    listen 127.0.0.1:$PORT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
EOF
  nginx -c "$RUN/nginx.conf"
  # Wait until the web server answers (its first request compiles the page).
  for _ in $(seq 1 120); do
    curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/QuavaDex/QuavaDex.asmx" | grep -q 200 && break
    sleep 1
  done
}

build() {
  dotnet build Backend.slnx -c Release -nologo -v q >"$RUN/build.log" 2>&1 || { cat "$RUN/build.log"; exit 1; }
}

start_db() {
  mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
  for _ in $(seq 1 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
  mariadb -e "DROP DATABASE IF EXISTS $DB; CREATE DATABASE $DB"
  for f in Database/tables/*.sql Database/procedures/*.sql; do
    [ -f "$f" ] && mariadb "$DB" <"$f"
  done
  stop_pid sqlserver
  setsid dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "$TDS_PORT" \
    "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User=root;Database=$DB" >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  for _ in $(seq 1 30); do (exec 3<>/dev/tcp/127.0.0.1/$TDS_PORT) 2>/dev/null && break; sleep 1; done
}

case "${1:-}" in
  stop)
    stop_web
    stop_pid sqlserver
    ;;
  web)
    build
    stop_web
    start_web
    ;;
  *)
    build
    stop_web
    start_db
    start_web
    echo "lorraTix Web API:  http://127.0.0.1:$PORT/lorraTix/"
    echo "QuavaDex SOAP:     http://127.0.0.1:$PORT/QuavaDex/QuavaDex.asmx"
    echo "DashboardPortal:   http://127.0.0.1:$PORT/DashboardPortal/Default.aspx"
    echo "WidgetReport:      http://127.0.0.1:$PORT/WidgetReport/Report.aspx"
    ;;
esac
