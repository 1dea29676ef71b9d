#!/usr/bin/env bash
# Starts RegDongle under Xvfb after pointing the registry's JobPath at run/server/jobs. It saves a
# screenshot of the screen as run/regdongle.png; when a message box is open (no dongle), it answers
# it and RegDongle closes.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
jobs="$root/run/server/jobs"
mkdir -p "$jobs"
"$root/scripts/set-registry.py" 'SOFTWARE\Beldevo\Elecroc' "JobPath=$jobs"
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1024x768x24" bash -c '
  mono "$0/RegDongle/bin/Debug/RegDongle.exe" &
  app=$!
  sleep 5
  import -window root "$0/run/regdongle.png"
  echo "screenshot: $0/run/regdongle.png"
  xdotool key Return
  wait $app
' "$root"
echo "RegDongle closed; DongleInfo.ini, when a dongle was read, is in $jobs"
