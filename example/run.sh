#!/usr/bin/env bash
# Starts the example site on 127.0.0.1: builds the library into example/bin, starts the SQL Server stand-in
# (stubs/SqlServer), fastcgi-mono-server4 for example/ and nginx in front of it; Ctrl-C stops all three.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${PORT:-8080}"
sqlport="$(grep -o '127\.0\.0\.1,[0-9]*' "$root/example/web.config" | cut -d, -f2)"
run="$(mktemp -d)"
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
dotnet build "$root/src" -o "$root/example/bin" >/dev/null
dotnet build "$root/stubs/SqlServer" -o "$run/sqlserver" >/dev/null
dotnet "$run/sqlserver/SqlServer.dll" "$root/src/Membership.sql" "$sqlport" &
fastcgi-mono-server4 /applications=/:"$root/example/" /socket=tcp:127.0.0.1:9000 &
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    server {
        listen 127.0.0.1:$port;
        root $root/example;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" &
echo "The example site: http://127.0.0.1:$port/Default.aspx"
wait
