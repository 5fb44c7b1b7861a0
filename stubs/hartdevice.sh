#!/bin/sh
# Starts the stand-in HART transmitter behind a pseudo-terminal at the link path given (default
# /dev/ttyACM0); further arguments go to the stand-in. Build it first (dotnet build).
link=${1:-/dev/ttyACM0}
[ $# -gt 0 ] && shift
exec socat pty,raw,echo=0,link="$link" EXEC:"mono $(dirname "$0")/HartDevice/bin/Debug/net48/HartDevice.exe $*"
