#!/usr/bin/env bash
# Builds the site and the FENMERO stand-in, starts the stand-in, Mono's FastCGI server and an
# nginx in front of it on loopback, prints the address and runs until stopped (Ctrl-C / TERM).
# WEB_PORT (default 8080) and FCGI_PORT (default 9000) choose the ports; RUN_DIR where the
# nginx config, pid files and logs go; NO_BUILD=1 starts what is built.
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
web_port=${WEB_PORT:-8080}
fcgi_port=${FCGI_PORT:-9000}
run_dir=${RUN_DIR:-$(mktemp -d /tmp/quararix.XXXXXX)}
site="$top/src/QUARARIX"
mkdir -p "$run_dir"

if [ -z "${NO_BUILD:-}" ]; then
  dotnet build "$site/QUARARIX.csproj" -nologo -v q >"$run_dir/build.log" 2>&1 || { cat "$run_dir/build.log"; exit 1; }
  dotnet build "$top/stubs/FenmeroServer/FenmeroServer.csproj" -nologo -v q >>"$run_dir/build.log" 2>&1 || { cat "$run_dir/build.log"; exit 1; }
fi

pids=()
stop() {
  trap - EXIT INT TERM
  [ -f "$run_dir/nginx.pid" ] && kill "$(cat "$run_dir/nginx.pid")" 2>/dev/null || true
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  wait 2>/dev/null || true
}
trap stop EXIT INT TERM

export MONO_IOMAP=all
fenmero_port=$(sed -n 's/^port=\([0-9]*\).*/\1/p' "$site/settings.ini")
mono "$top/stubs/FenmeroServer/bin/FenmeroServer.exe" "$fenmero_port" "$top/stubs/dialogs" \
  >"$run_dir/fenmero.log" 2>&1 &
pids+=($!)

# The site runs from a lower-case path: GetFile lower-cases the web folder's path, and Mono
# (unlike Windows) matches file names by case.
web_root=/tmp/quararix-site-$web_port
ln -sfn "$site" "$web_root"
fastcgi-mono-server4 /applications=/:"$web_root/" /socket=tcp:127.0.0.1:"$fcgi_port" \
  >"$run_dir/fastcgi.log" 2>&1 &
pids+=($!)

mkdir -p "$run_dir/nginx"
cat >"$run_dir/nginx.conf" <<CONF
worker_processes 1;
pid $run_dir/nginx.pid;
error_log $run_dir/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run_dir/nginx/access.log;
  client_body_temp_path $run_dir/nginx/body;
  fastcgi_temp_path $run_dir/nginx/fastcgi;
  proxy_temp_path $run_dir/nginx/proxy;
  uwsgi_temp_path $run_dir/nginx/uwsgi;
  scgi_temp_path $run_dir/nginx/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$web_port;
    root $web_root;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
CONF
nginx -c "$run_dir/nginx.conf"

# Wait until the site answers (the first request compiles the pages).
for _ in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$web_port/Global.asax" || true)
  case "$code" in 000|502|504) sleep 1 ;; *) break ;; esac
done
echo "QUARARIX runs at http://127.0.0.1:$web_port/default.aspx (logs in $run_dir)"
wait
