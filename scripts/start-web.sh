#!/usr/bin/env bash
# Starts the web service (BeldevoBrabetraClient): Debian's fastcgi-mono-server4 serving BeldevoBrabetraClient/web
# behind nginx, both on 127.0.0.1, after writing the registry values the code reads. The server's
# folders are under run/server (Server_SetupDir; SERVER, jobs, Upload inside); the database is the
# SQL Server stand-in (scripts/start-sqlserver.sh) on 127.0.0.1,1433; the workflow server's stand-in
# (stubs/ElecrocServer) is started with it at web.config's endpoint (log run/web/elecroc.log). Prints the URL and
# keeps it in run/web/url; a second call finds the running service and prints its URL again.
# "start-web.sh stop" ends the service that this checkout started.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
web="$root/BeldevoBrabetraClient/web"
server="$root/run/server"
state="$root/run/web"
mkdir -p "$state"

running() {
  [ -f "$state/fastcgi.pid" ] && [ -f "$state/nginx.pid" ] &&
    kill -0 "$(cat "$state/fastcgi.pid")" 2>/dev/null && kill -0 "$(cat "$state/nginx.pid")" 2>/dev/null &&
    kill -0 "$(cat "$state/elecroc.pid")" 2>/dev/null
}

if [ "$1" = stop ]; then
  for p in nginx fastcgi elecroc; do
    [ -f "$state/$p.pid" ] && kill "$(cat "$state/$p.pid")" 2>/dev/null || true
    rm -f "$state/$p.pid"
  done
  exit 0
fi

if running; then
  cat "$state/url"
  exit 0
fi

[ -f "$web/bin/BeldevoBrabetraClient.dll" ] || { echo "no $web/bin: build first (dotnet build Brabetra.sln)" >&2; exit 1; }

# The server's folders, with the data files BeldevoBrabetraClient ships (kept where they exist), and the registry
# values that name them (as Windows paths: MONO_IOMAP=all reads the backslashes as slashes).
mkdir -p "$server/SERVER/Resources" "$server/SERVER/Sysdata/config" "$server/SERVER/TiffTemp" "$server/jobs" "$server/Upload" \
  "$server/JobAlias" "$server/PostProof" "$server/ColorTools"
cp -rn "$root/BeldevoBrabetraClient/server/." "$server/"
ln -sfn "$server/jobs" "$web/jobs"
win() { echo "$1" | tr / '\\'; }
"$root/scripts/set-registry.py" 'SOFTWARE\Beldevo\Elecroc' "Server_SetupDir=$(win "$server")" \
  "JobPath=$(win "$server/jobs")" "PostProof_SetupDir=$(win "$server/PostProof")" Server=127.0.0.1
"$root/scripts/set-registry.py" 'SOFTWARE\Beldevo\ColorTools' "InstallDir=$(win "$server/ColorTools")"
# The folders of the spot catalogues, spot rules, tone and digital curves, ICC profiles, ticket
# templates, ganging and proof resources, the PDF tool's templates; e3.cfg names the server's folder (ServerPath), where
# reportjobover reads the job status it writes there.
mkdir -p "$server/SERVER/Resources/Spots" "$server/SERVER/Resources/SpotcolorRules" "$server/SERVER/Resources/TuneCurve" \
  "$server/SERVER/Resources/Proof2/ToneCurve/CMYK" "$server/SERVER/Resources/Proof2/ToneCurve/Spot" "$server/SERVER/Resources/Proof2/ColorCorrection" \
  "$server/SERVER/Resources/DigiCurve" "$server/SERVER/Resources/DigiCalib" "$server/SERVER/Resources/profile/icc" "$server/SERVER/jt" "$server/SERVER/ganging" \
  "$server/SERVER/PDFToolTemplate"
echo "ServerPath=$(win "$server")" > "$server/e3.cfg"
# ProofManager writes SERVER\SysData, the other pages Sysdata: one folder, as on Windows.
ln -sfn Sysdata "$server/SERVER/SysData"
# The profiles (preflight, action lists, trapping, trapping inks), the proofer's spot tables and the CMF files.
mkdir -p "$server/SERVER/Resources/profile/"{preflight,actionlist,trap,ink} "$server/SERVER/Resources/Proof2/SpotTable" "$server/SERVER/Resources/CMF"
# Preferences.ashx writes the jobs' preferences under Jobs; the JTPs' XMLLoc (jtp/) is read from the
# service's folder; getDongleAddress reads the file that DongleServer names.
ln -sfn jobs "$server/Jobs"
ln -sfn "$server/SERVER/jtp" "$web/jtp"
"$root/scripts/set-registry.py" 'SOFTWARE\Beldevo\Elecroc' "DongleServer=$(win "$server/SERVER/DongleServer.ini")"

port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
http=${WEB_PORT:-$(port)}
fcgi=$(port)
# assoclearjob asks ArchiveSrv.ini's ServerName (host:port) under /elecroc/.
cat > "$state/nginx.conf" <<EOF
daemon off;
pid $state/nginx.run.pid;
error_log $state/nginx.err;
events {}
http {
  access_log off;
  client_max_body_size 0;
  client_body_temp_path $state;
  fastcgi_temp_path $state;
  server {
    listen 127.0.0.1:$http;
    rewrite ^/elecroc/(\w+\.aspx)\$ /\$1 last;
    location / {
      root $web;
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
EOF

export MONO_IOMAP=all
# The fonts of %SystemRoot%\fonts that the mark PDFs read (PDFMarkGen of BeldevoBrabetraProcessImpo, the text of BeldevoBrabetraProcess), when not set.
export SystemRoot="${SystemRoot:-$("$root/scripts/windows-fonts.sh")}"
# The Windows account of the pages that log in to the database with Integrated Security: NTLM
# through gss-ntlmssp, which reads it from NTLM_USER_FILE (DOMAIN:user:password).
[ -f "$root/run/ntlm.users" ] || echo "WORKGROUP:elecroc:elecroc" > "$root/run/ntlm.users"
export NTLM_USER_FILE="$root/run/ntlm.users"
# The workflow server's stand-in, at the endpoint web.config names for IElecrocClient.
setsid mono "$root/stubs/ElecrocServer/bin/Debug/ElecrocServer.exe" "$web/web.config" > "$state/elecroc.log" 2>&1 < /dev/null &
echo $! > "$state/elecroc.pid"
cd "$web"
setsid fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi \
  > "$state/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$state/fastcgi.pid"
setsid nginx -c "$state/nginx.conf" > "$state/nginx.log" 2>&1 < /dev/null &
echo $! > "$state/nginx.pid"
url="http://127.0.0.1:$http/"
echo "$url" > "$state/url"

# The first request compiles the page: wait until the service answers.
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "${url}namerule.aspx" || true)
  [ "$code" = 200 ] && break
  running || { echo "the web service did not start; see $state" >&2; exit 1; }
  sleep 1
done
[ "$code" = 200 ] || { echo "the web service does not answer; see $state" >&2; exit 1; }
for i in $(seq 1 60); do
  grep -q "^listening" "$state/elecroc.log" && break
  kill -0 "$(cat "$state/elecroc.pid")" 2>/dev/null || { cat "$state/elecroc.log" >&2; exit 1; }
  sleep 0.5
done
echo "$url"
