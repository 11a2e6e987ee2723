#!/usr/bin/env bash
# Stand-in for the controller's RS232 cable: builds the controller stand-in and the modem-line
# preload, joins a pseudo-terminal to the stand-in with socat ($FOCUS_PORT) and opens a second line
# where nothing answers ($FOCUS_SILENT_PORT), runs the given command with LD_PRELOAD set, then stops both.
# Usage: stubs/with-controller.sh COMMAND [ARGS...]   (FOCUS_POSITION sets where focusing ends, default 0)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
out="$here/bin"
mkdir -p "$out"
dotnet build "$here/FocusController" -o "$out" -v q -nologo >/dev/null
gcc -shared -fPIC -o "$out/libmodemlines.so" "$here/modemlines.c" -ldl
export FOCUS_PORT="${FOCUS_PORT:-$out/ttyFocus}" FOCUS_SILENT_PORT="${FOCUS_SILENT_PORT:-$out/ttySilent}"
rm -f "$FOCUS_PORT" "$FOCUS_SILENT_PORT"
# ignoreeof keeps each line (and the stand-in's state) when UTFocus closes the port
socat pty,raw,echo=0,ignoreeof,link="$FOCUS_PORT" EXEC:"mono $out/FocusController.exe ${FOCUS_POSITION:-0}" &
line=$!
socat pty,raw,echo=0,ignoreeof,link="$FOCUS_SILENT_PORT" pty,raw,echo=0,ignoreeof &
trap 'kill $line $!' EXIT
while [ ! -e "$FOCUS_PORT" ] || [ ! -e "$FOCUS_SILENT_PORT" ]; do sleep 0.1; done
LD_PRELOAD="$out/libmodemlines.so" "$@"
