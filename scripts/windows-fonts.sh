#!/usr/bin/env bash
# Makes the fonts folder of %SystemRoot% that the mark PDFs read (PDFMarkGen of BeldevoBrabetraProcessImpo): the Windows font
# files the code names, as links to Debian's fonts (fonts-wqy-zenhei, fonts-droid-fallback,
# fonts-dejavu-core). Prints the folder to set SystemRoot to: export SystemRoot="$(scripts/windows-fonts.sh)".
set -e
root=$(cd "$(dirname "$0")/.." && pwd)/run/windows
mkdir -p "$root/fonts"
ttc=/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc
for f in simsun.ttc batang.ttc mingliu.ttc msgothic.ttc; do ln -sf "$ttc" "$root/fonts/$f"; done
ln -sf /usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf "$root/fonts/simhei.ttf"
ln -sf /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf "$root/fonts/tahoma.ttf"
echo "$root"
