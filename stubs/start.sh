#!/bin/sh
# Starts the store stand-in (store.py) on 127.0.0.1:${PORT:-8080} over a copy of stubs/data,
# points the built program's address settings at it, runs the program and stops the stand-in after it.
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/../src/bin/Debug/net48"
data=$(mktemp -d)
cp "$here"/data/* "$data"
echo "Store data: $data"
python3 "$here/store.py" "${PORT:-8080}" "$data" &
sed -i -E "s#(key=\"(storeUrl|serverUrl)\" value=\")[^\"]*#\1http://127.0.0.1:${PORT:-8080}#" "$bin/ZalriRio.exe.config"
cd "$bin" && MONO_IOMAP=all mono ZalriRio.exe
kill $!
