#!/usr/bin/env bash
# Starts Calriro with its stand-ins: the board (stubs/board/board.py) on /dev/ttyUSB0, with the
# pty shim preloaded so Mono's SerialPort can open it, and the update server (stubs/update, a served
# version.txt) on 127.0.0.1:8765, where app.config points the update check.
# Usage: stubs/start.sh [file.Ledv8 | file.l4u]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/Calriro" -nologo -v q >/dev/null
shim=$("$root/stubs/board/shim.sh")
python3 "$root/stubs/board/board.py" --link /dev/ttyUSB0 &
board=$!
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$root/stubs/update" >/dev/null 2>&1 &
update=$!
trap 'kill $board $update 2>/dev/null' EXIT
run=(mono "$root/Calriro/bin/Debug/net48/Calriro.exe" "$@")
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
LD_PRELOAD=$shim "${run[@]}"
