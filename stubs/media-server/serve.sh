#!/usr/bin/env bash
# Working replacement for the media server of PSpice for TI, which cannot be had here.
# Usage: serve.sh [PORT] [MEDIA_FOLDER]
# Lays out a folder with the files of MEDIA_FOLDER under the media path /media/ and
# setup/PSpiceForTIXML.xml written from those very files (md5 checksum and size of each),
# then serves it on 127.0.0.1:PORT. Without MEDIA_FOLDER, the media is the installer
# stand-in installsetup.c, compiled here. Point Cad_PSpice_TI_Regr_Srvr at http://127.0.0.1:PORT/
set -euo pipefail

port="${1:-8000}"
media_folder="${2:-}"
here="$(cd "$(dirname "$0")" && pwd)"
root="$(mktemp -d)"
media_path="/media/"

mkdir -p "$root$media_path" "$root/setup"
if [ -n "$media_folder" ]; then
    find "$media_folder" -maxdepth 1 -type f -exec cp {} "$root$media_path" \;
else
    x86_64-w64-mingw32-gcc -mwindows -s -o "$root${media_path}installsetup.exe" "$here/installsetup.c"
fi
if [ ! -f "$root${media_path}installsetup.exe" ]; then
    echo "serve.sh: the media must hold the installer, installsetup.exe" >&2
    exit 1
fi

total=0
files=""
for file in "$root$media_path"*; do
    name="$(basename "$file")"
    size="$(stat -c %s "$file")"
    checksum="$(md5sum "$file" | cut -d ' ' -f 1)"
    total=$((total + size))
    files="$files      <FILE checksum=\"$checksum\" size=\"$size\">$name</FILE>
"
done
megabytes=$(( (total + 1048575) / 1048576 ))

cat > "$root/setup/PSpiceForTIXML.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<MEDIA TYPE="BASE">
  <PRODUCT>PSpice for TI</PRODUCT>
  <RELEASE_VERSION>17.4.0</RELEASE_VERSION>
  <MEDIAPATH>$media_path</MEDIAPATH>
  <SIZE>${megabytes}MB</SIZE>
  <FILES>
$files  </FILES>
</MEDIA>
XML

echo "Serving $root on http://127.0.0.1:$port/"
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$root"
