#!/usr/bin/env bash
# Starts the example at http://127.0.0.1:8080/: the SQL Server stand-in on 127.0.0.1:14331 with the rows of news.sql,
# fastcgi-mono-server4 on this folder at 127.0.0.1:9000, and nginx in front of it. Stop it: kill $(cat example/run/*.pid)
set -eu
cd "$(dirname "$0")"
dotnet build ../src -nologo -v q
dotnet build ../stubs/sqlserver -nologo -v q
rm -rf run bin
mkdir -p run bin
cp ../src/bin/Debug/net48/nortalix.webpage.dll bin/
sqlite3 run/news.db < news.sql
dotnet ../stubs/sqlserver/bin/Debug/net10.0/sqlserver.dll 14331 run/news.db > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
fastcgi-mono-server4 /applications=/:$PWD /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
cat > run/nginx.conf <<EOF
pid $PWD/run/nginx.pid;
events {}
http {
	access_log off;
	client_body_temp_path $PWD/run;
	fastcgi_temp_path $PWD/run;
	server {
		listen 127.0.0.1:8080;
		root $PWD;
		index Default.aspx;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
EOF
nginx -p "$PWD/run" -e "$PWD/run/nginx.log" -c "$PWD/run/nginx.conf"
echo "The example runs at http://127.0.0.1:8080/"
