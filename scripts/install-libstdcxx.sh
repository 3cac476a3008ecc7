#!/usr/bin/env bash
# TorchSharp-cpu's native library needs libstdc++ with GLIBCXX_3.4.32 (GCC 13 or newer).
# Debian 12 ships 3.4.30; this takes libstdc++6 from Debian 13 where it is missing. Run as root.
set -e
lib=$(ldconfig -p | awk '/libstdc\+\+\.so\.6 .*x86-64/ {print $NF; exit}')
if [ -n "$lib" ] && grep -qa GLIBCXX_3.4.32 "$lib"; then
  exit 0
fi
uri=$(awk '/^URIs:/ {print $2; exit}' /etc/apt/sources.list.d/debian.sources)
list=/etc/apt/sources.list.d/avalonpellatro-trixie.list
echo "deb $uri trixie main" > "$list"
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y -t trixie libstdc++6
rm -f "$list"
apt-get update
