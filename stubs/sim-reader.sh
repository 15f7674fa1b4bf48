#!/usr/bin/env bash
# Starts one simulated reader (stubs/SimReader) on a pseudo-terminal linked as ./PORT in the current
# directory, where a program started here opens it as PORT. Stops cleanly on SIGTERM/SIGINT/SIGHUP.
# Usage: stubs/sim-reader.sh MODEL PORT [--memory FILE] [--scan FILE] [other SimReader options]
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
if [ $# -lt 2 ]; then sed -n '2,4p' "$0" >&2; exit 2; fi
exe=$stubs/SimReader/bin/SimReader.exe
[ -f "$exe" ] || dotnet build "$stubs/SimReader/SimReader.csproj" -nologo -v q >&2
[ -f "$stubs/ptyshim.so" ] || gcc -shared -fPIC -O2 -o "$stubs/ptyshim.so" "$stubs/ptyshim.c" -ldl
# socat would split the arguments at ',' and ':'; SimReader reads them from SIM_ARGS instead.
export SIM_ARGS=$(printf '%s\n' "$@")
echo "Programs that open $2 here need LD_PRELOAD=$stubs/ptyshim.so MONO_IOMAP=all" >&2
socat PTY,link="$PWD/$2",raw,echo=0 EXEC:"mono $exe" &
pid=$!
trap 'kill -TERM $pid 2>/dev/null' TERM INT HUP
wait $pid || wait $pid
