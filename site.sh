#!/usr/bin/env bash
# Starts one web site (AlleVio or AlsaVik) on this machine: PostgreSQL with the schema loaded,
# the site built, Mono's FastCGI server and nginx in front of it. Prints the URL.
# Usage: bash site.sh AlleVio|AlsaVik [port]      bash site.sh stop AlleVio|AlsaVik
set -e
cd "$(dirname "$0")"
top=$(pwd)
stop_only=""; [ "$1" = stop ] && { stop_only=1; shift; }
site=$1
case "$site" in
  AlleVio) dir=AlleVio; port=${2:-8081}; start=/ ;;
  AlsaVik) dir=AlsaVik; port=${2:-8082}; start=/Login/Login ;;
  *) echo "usage: bash site.sh [stop] AlleVio|AlsaVik [port]"; exit 2 ;;
esac
run=$top/.run/$site
mkdir -p "$run/tmp" "$run/nginx"
for pidfile in "$run/fastcgi.pid" "$run/nginx.pid"; do
  [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
  rm -f "$pidfile"
done
[ -n "$stop_only" ] && { echo "$site stopped"; exit 0; }
bash db/setup.sh >/dev/null
[ -f "$dir/bin/$site.dll" ] || dotnet build "$dir/$site.csproj" -nologo -v q >/dev/null
root=$top/$dir
fport=$((port + 1000))
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body; fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy; uwsgi_temp_path $run/nginx/uwsgi; scgi_temp_path $run/nginx/scgi;
  include /etc/nginx/mime.types;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    root $root;
    location ~ ^/(bin|obj|src|Views|App_Data)/ { return 404; }
    location / {
      fastcgi_pass 127.0.0.1:$fport;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
# an exception thrown by a finalizer (OleDb's, after the Excel import fails under Mono) must not end the server
sed 's|</configuration>|<runtime><legacyUnhandledExceptionPolicy enabled="1"/></runtime></configuration>|' /etc/mono/config > "$run/mono.config"
TMPDIR=$run/tmp MONO_IOMAP=all MONO_CONFIG=$run/mono.config nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fport \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for i in $(seq 1 120); do
  curl -sf -o /dev/null -m 60 "http://127.0.0.1:$port$start" && break
  sleep 1
done
echo "$site: http://127.0.0.1:$port$start"
