#!/bin/sh
# Starts the CF card stand-in (stubs/CFCard) on a pseudo-terminal through socat, and starts it
# again each time a program closes the port, so the card's files stay from one run to the next.
# Builds stubs/ptyshim.so, the LD_PRELOAD shim the programs need on a pseudo-terminal, if missing.
# Usage: stubs/cfcard.sh [PORT [FOLDER]]   (defaults: /tmp/cfcard-port and /tmp/cfcard)
stubs=$(cd "$(dirname "$0")" && pwd)
port=${1:-/tmp/cfcard-port}
folder=${2:-/tmp/cfcard}
[ -f "$stubs/ptyshim.so" ] || gcc -shared -fPIC -o "$stubs/ptyshim.so" "$stubs/ptyshim.c" -ldl || exit 1
card="$stubs/CFCard/bin/Debug/net48/CFCard.exe"
[ -f "$card" ] || dotnet build "$stubs/CFCard/CFCard.csproj" >/dev/null || exit 1
echo "CF card stand-in: type $port into the port dialog; the card's files are in $folder"
while :; do
	socat PTY,link="$port",raw,echo=0,wait-slave EXEC:"mono $card $folder" || exit 1
done
