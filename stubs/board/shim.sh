#!/usr/bin/env bash
# Builds the pty ioctl shim (ptyshim.c) when needed and prints its path, for LD_PRELOAD.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if [ ! -f "$here/ptyshim.so" ] || [ "$here/ptyshim.c" -nt "$here/ptyshim.so" ]; then
    gcc -shared -fPIC -o "$here/ptyshim.so" "$here/ptyshim.c" -ldl
fi
echo "$here/ptyshim.so"
