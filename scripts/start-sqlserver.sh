#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) in the background on 127.0.0.1, port SQL_PORT
# (1433 by default), with the database in run/server/Elecroc.db (SQL_DB). A database that does
# not exist yet is made from BeldevoBrabetra's schema, BeldevoBrabetra/db/Elecroc.sql. Its log is
# run/sqlserver.log, its process id run/sqlserver.pid (stop: kill "$(cat run/sqlserver.pid)").
# The database also answers to the name Brabetra, the catalog of BeldevoBrabetraJTPSimpleJTPImpos's booklet imposition and of
# the data context (the same database under the product's later name).
# The backup database ElecrocBak is the file ElecrocBak.db beside it (the schema makes it).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
port=${SQL_PORT:-1433}
db=${SQL_DB:-$root/run/server/Elecroc.db}
dll="$root/stubs/SqlServer/bin/Debug/SqlServer.dll"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if listening; then echo "something already listens on 127.0.0.1,$port"; exit 0; fi
[ -f "$dll" ] || dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -nologo -v q
mkdir -p "$root/run"
nohup dotnet "$dll" --port "$port" --db "$db" --load "$root/BeldevoBrabetra/db/Elecroc.sql" --alias Brabetra \
  > "$root/run/sqlserver.log" 2>&1 &
echo $! > "$root/run/sqlserver.pid"
for i in $(seq 1 100); do
  listening && break
  kill -0 "$(cat "$root/run/sqlserver.pid")" 2>/dev/null || { cat "$root/run/sqlserver.log"; exit 1; }
  sleep 0.2
done
cat "$root/run/sqlserver.log"
echo "connection string: Data Source=127.0.0.1,$port;Initial Catalog=Elecroc;User ID=sa;Password=sa;Encrypt=false"
