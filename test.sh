#!/usr/bin/env bash
# Builds everything and runs all the tests: starts the SQL Server stand-in (stubs/sqlserver) on a free port of
# 127.0.0.1 with a fresh database, points the tests' dbConn at it and ODBCConn at a fresh SQLite file, stops it after.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/sqlserver -nologo -v q
dotnet build tests -nologo -v q
tmp=$(mktemp -d)
port=14330
while (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do port=$((port + 1)); done
dotnet stubs/sqlserver/bin/Debug/net10.0/sqlserver.dll $port "$tmp/sql.db" &
stub=$!
trap 'kill $stub; rm -rf "$tmp"' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
sed -i -e "s|127.0.0.1,[0-9]*;|127.0.0.1,$port;|" -e "s|Database=[^;\"]*odbc.db|Database=$tmp/odbc.db|" tests/bin/Debug/net48/nortalix.webpage.Tests.dll.config
TMPDIR="$tmp" dotnet test tests --no-build
