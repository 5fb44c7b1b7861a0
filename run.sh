#!/bin/sh
# Starts the program as a user would here: builds it if needed, starts the stand-in transmitter at
# /dev/ttyACM0, then runs the program under Mono with the modem-line shim (under Xvfb where there
# is no display). The stand-in ends with the program.
cd "$(dirname "$0")"
[ -f src/bin/Debug/net48/RotameterTools.exe ] && [ -f stubs/HartDevice/bin/Debug/net48/HartDevice.exe ] || dotnet build RotameterTools.sln || exit 1
[ -f stubs/ptymodem.so ] || gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl || exit 1
stubs/hartdevice.sh /dev/ttyACM0 &
standin=$!
while [ ! -e /dev/ttyACM0 ] && kill -0 $standin 2>/dev/null; do sleep 0.1; done
export LD_PRELOAD="$PWD/stubs/ptymodem.so" MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono src/bin/Debug/net48/RotameterTools.exe; else xvfb-run -a mono src/bin/Debug/net48/RotameterTools.exe; fi
kill $standin
