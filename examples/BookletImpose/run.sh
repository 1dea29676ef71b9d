#!/usr/bin/env bash
# Runs the booklet example: builds it, starts the SQL Server stand-in (scripts/start-sqlserver.sh)
# unless something listens on its port, and runs the example on Mono against it; the job folder is
# run/booklet. Stops the stand-in it started.
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
cd "$root"
dotnet build examples/BookletImpose/BookletImpose.csproj -nologo -v q
port=${SQL_PORT:-1433}
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  scripts/start-sqlserver.sh > /dev/null
  trap 'kill "$(cat run/sqlserver.pid)"; rm -f run/sqlserver.pid' EXIT
fi
MONO_IOMAP=all mono examples/BookletImpose/bin/Debug/BookletImposeExample.exe "127.0.0.1,$port" run/booklet
