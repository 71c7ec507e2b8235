#!/usr/bin/env bash
# Start script with stand-ins, not part of the program: builds BRALADEX, the device stand-in
# (DeviceStub) and the pty shim (ptyshim.c); makes a socat pseudo-terminal pair whose program end
# /dev/ttyS-CH340-BRALADEX stands in for the engraver's CH340 USB serial port, and a second pair
# /dev/ttyS-com0com-COM1 <-> /dev/ttyS-com0com-COM2 that stands in for the com0com virtual port
# pair of the Connection Bridge; starts the stand-in and a local server for the firmware list and
# bins in stubs/firmware; runs BRALADEX.exe under Mono; stops them all when the program exits. Needs root (links in /dev). Without a desktop: xvfb-run -a bash stubs/start.sh
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build stubs/DeviceStub >/dev/null
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyshim.so stubs/ptyshim.c -ldl

pids=()
cleanup() { kill "${pids[@]}" 2>/dev/null || true; }
trap cleanup EXIT

socat pty,raw,echo=0,link=/dev/ttyS-CH340-BRALADEX pty,raw,echo=0,link=/tmp/braladex-device & pids+=($!)
socat pty,raw,echo=0,link=/dev/ttyS-com0com-COM1 pty,raw,echo=0,link=/dev/ttyS-com0com-COM2 & pids+=($!)
for link in /dev/ttyS-CH340-BRALADEX /tmp/braladex-device /dev/ttyS-com0com-COM1 /dev/ttyS-com0com-COM2; do
    until [ -e "$link" ]; do sleep 0.1; done
done
# Keep the program ends open, so socat stays up while the program closes and reopens a port.
exec 3<>/dev/ttyS-CH340-BRALADEX 4<>/dev/ttyS-com0com-COM2

mono stubs/DeviceStub/bin/Debug/net48/DeviceStub.exe /tmp/braladex-device & pids+=($!)
python3 -m http.server 18780 --bind 127.0.0.1 --directory stubs/firmware >/dev/null 2>&1 & pids+=($!)

LD_PRELOAD="$PWD/stubs/bin/ptyshim.so" mono src/bin/Debug/net48/BRALADEX.exe
