#!/usr/bin/env bash
# Readies this machine for the tests and the program (run as root; safe to run again): installs what it
# lacks from Debian's packages, starts the update-server stand-in and the radio server (Debian's icecast2).
set -e
here=$(cd "$(dirname "$0")" && pwd)
packages="mono-complete xvfb xauth libshout3 icecast2 ca-certificates-mono openssl gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

bash "$here/update-server.sh"

if ! pgrep -f "icecast2 -b -c $here/icecast.xml" >/dev/null; then
  pkill -x icecast2 && while (echo > /dev/tcp/127.0.0.1/8000) 2>/dev/null; do sleep 0.1; done
  icecast2 -b -c "$here/icecast.xml" >/dev/null
fi
for i in $(seq 50); do
  (echo > /dev/tcp/127.0.0.1/8000) 2>/dev/null && break
  sleep 0.1
done
