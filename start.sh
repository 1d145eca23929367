#!/usr/bin/env bash
# Builds the site and serves it on 127.0.0.1:$PORT (default 8080): fastcgi-mono-server4 behind nginx.
#   ./start.sh        start (creates a missing database from src/NextGen/App_Data/schema.sql)
#   ./start.sh stop   stop
set -eu
top=$(cd "$(dirname "$0")" && pwd)
run="$top/.run"
web="$top/src/NextGen"
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9000}
mkdir -p "$run"

stop() {
  for p in nginx fastcgi; do
    [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null || true
    rm -f "$run/$p.pid"
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop

dotnet build "$top/src/NextGen.csproj" -nologo -v q >"$run/build.log" || { cat "$run/build.log"; exit 1; }

db="$web/App_Data/Welririx.db"
[ -f "$db" ] || sqlite3 "$db" < "$web/App_Data/schema.sql"

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi /printlog=false >"$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $run/access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi_temp;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$port;
    root $web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -p "$run"

for i in $(seq 1 120); do
  if curl -sf -o /dev/null "http://127.0.0.1:$port/Header.aspx"; then
    echo "Site running on http://127.0.0.1:$port/"
    exit 0
  fi
  sleep 1
done
echo "The site did not answer; see $run/fastcgi.log" >&2
exit 1
