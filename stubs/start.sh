#!/bin/sh
# Start script for trying the programs without hardware: stands in for the cable to a real device.
# It makes a pseudo-terminal pair (socat) whose program end is linked at $PORT (default
# /dev/ttyUSB0, where Mono's port list finds it; writing /dev needs root), runs the stand-in device
# (stubs/Devices, started again after each session ends) on the other end, recording into
# <recordFile>, and runs the program command with what it needs from stubs/: the pty shim, the host
# tool stand-ins on PATH, MONO_IOMAP=all, and xvfb-run when there is no DISPLAY. Everything it
# started is stopped when the program ends.
#
# Usage: stubs/start.sh <Protocol> <recordFile> [device options...] -- <program command...>
# The last "--" ends the device options, so they may hold a "--" of their own; the program command
# has none.
# Example (from 001_FlashMe):
#   ../stubs/start.sh Lpc2xxxIsp /tmp/lpc.rec sectors=example/LPC2468.xml -- \
#       mono bin/Debug/FlashMe.exe -project=example/Example.FMP -port=/dev/ttyUSB0
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
PORT=${PORT:-/dev/ttyUSB0}
if [ $# -lt 4 ]; then
    echo "usage: $0 <Protocol> <recordFile> [device options...] -- <program command...>" >&2
    exit 2
fi
PROTOCOL=$1
RECORD=$2
shift 2
LAST=0; i=0
for a in "$@"; do i=$((i + 1)); [ "$a" = "--" ] && LAST=$i; done
DEVICE_OPTIONS=""
while [ $LAST -gt 1 ]; do
    DEVICE_OPTIONS="$DEVICE_OPTIONS $1"
    shift; LAST=$((LAST - 1))
done
[ "$1" = "--" ] && shift

PAIR=$(mktemp -d)
cleanup()
{
    [ -n "$SOCAT" ] && kill "$SOCAT" 2>/dev/null
    [ -n "$DEVICE" ] && pkill -P "$DEVICE" 2>/dev/null; [ -n "$DEVICE" ] && kill "$DEVICE" 2>/dev/null
    wait 2>/dev/null
    rm -rf "$PAIR"
}
trap cleanup EXIT INT TERM

socat pty,raw,echo=0,link="$PORT" pty,raw,echo=0,link="$PAIR/device" &
SOCAT=$!
for i in $(seq 50); do [ -e "$PAIR/device" ] && [ -e "$PORT" ] && break; sleep 0.1; done
[ -e "$PORT" ] || { echo "$0: could not link $PORT (root needed for /dev)" >&2; exit 1; }

# $DEVICE_OPTIONS is split into words on purpose.
(while kill -0 "$SOCAT" 2>/dev/null; do
    mono "$ROOT/stubs/Devices/bin/Debug/Devices.exe" "$PROTOCOL" "$PAIR/device" "$RECORD" $DEVICE_OPTIONS
    sleep 1
done) &
DEVICE=$!

export LD_PRELOAD="$ROOT/stubs/native/bin/libptyshim.so"
export PATH="$ROOT/stubs/HostTools/path:$PATH"
export MONO_IOMAP=all
set +e
if [ -z "$DISPLAY" ]; then
    xvfb-run -a -s "-screen 0 1280x1024x24" "$@"
else
    "$@"
fi
