#!/usr/bin/env bash
# Installs what is missing, builds, starts the program, runs tests/ against it, and stops it.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for pkg in mono-complete mono-fastcgi-server4 nginx mariadb-server; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
trap './start.sh stop' EXIT
./start.sh
dotnet test tests -nologo
