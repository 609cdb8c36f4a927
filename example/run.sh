#!/usr/bin/env bash
# Builds the example, serves example/Server with fastcgi-mono-server4 behind nginx on 127.0.0.1,
# runs Client and TickClient with the words given (or a few of its own), then a tick run with a
# wrong password that the passport service must refuse, and stops both servers.
set -u
cd "$(dirname "$0")"
port=8089 # the services' URL in the clients' App.config names this port
words=("$@")
[ $# -gt 0 ] || words=(hello secure world)
tmp=$(mktemp -d)

dotnet build -v q -nologo Server/Server.csproj && dotnet build -v q -nologo Client/Client.csproj &&
	dotnet build -v q -nologo TickClient/TickClient.csproj || exit 1
mkdir -p Server/App_Data
mono Server/bin/Server.exe Server/App_Data/accounts.dat demo secret || exit 1

cat > "$tmp/nginx.conf" <<CONF
user $(id -un);
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/nginx.log;
events { worker_connections 64; }
http {
	access_log off;
	client_body_temp_path $tmp/body;
	fastcgi_temp_path $tmp/fastcgi;
	proxy_temp_path $tmp/proxy;
	uwsgi_temp_path $tmp/uwsgi;
	scgi_temp_path $tmp/scgi;
	server {
		listen 127.0.0.1:$port;
		location / {
			root $PWD/Server;
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass unix:$tmp/fastcgi.sock;
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$PWD/Server" /socket=unix:"$tmp/fastcgi.sock" > "$tmp/fastcgi.log" 2>&1 &
fastcgi=$!
/usr/sbin/nginx -c "$tmp/nginx.conf" > /dev/null 2>&1 &
nginx=$!
for i in $(seq 60); do [ -S "$tmp/fastcgi.sock" ] && break; sleep 1; done

rc=0
echo "== Client"
mono Client/bin/Debug/net48/Client.exe "${words[@]}" || rc=1
echo "== TickClient"
mono TickClient/bin/Debug/net48/TickClient.exe TickClient/tick.config "${words[@]}" || rc=1
echo "== TickClient, wrong password"
sed 's/password="secret"/password="wrong"/' TickClient/tick.config > "$tmp/wrong.config"
if mono TickClient/bin/Debug/net48/TickClient.exe "$tmp/wrong.config" "${words[@]}" > "$tmp/wrong.log" 2>&1; then
	rc=1
fi
grep -m 1 "error username or password." "$tmp/wrong.log" || { cat "$tmp/wrong.log"; rc=1; }

kill "$nginx" "$fastcgi"
wait 2>/dev/null
[ $rc -eq 0 ] || cat "$tmp/fastcgi.log" "$tmp/nginx.log"
rm -rf "$tmp"
exit $rc
