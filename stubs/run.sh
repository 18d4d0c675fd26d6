#!/usr/bin/env bash
# 대역(stand-in)으로 실행: 크롬 대역(stubs/chrome)을 주어진 버전으로 빌드해 등록하고,
# 업데이트 서버 대역(stubs/update-server)을 127.0.0.1 에서 띄운 뒤, 호출한 폴더에서 ChromedrvUpdate.exe 를 실행한다.
# 사용법: stubs/run.sh <크롬 버전>   (예: stubs/run.sh 120)
set -euo pipefail
[ $# -eq 1 ] || { echo "usage: $0 <chrome major version>" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
app="$here/bin/app"
chrome="$here/bin/chrome"

dotnet build "$here/../src" -o "$app" -nologo -v q
dotnet build "$here/chrome" -o "$chrome" -nologo -v q -p:FileVersion="$1.0.0.0"
mono "$chrome/chrome.exe"

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$port" --bind 127.0.0.1 --directory "$here/update-server" &
server=$!
trap 'kill $server' EXIT
sed -i "s#<value>.*</value>#<value>http://127.0.0.1:$port/</value>#" "$app/ChromedrvUpdate.exe.config"

MONO_IOMAP=all mono "$app/ChromedrvUpdate.exe"
