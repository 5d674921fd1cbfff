#!/usr/bin/env bash
# Installs what is needed, builds the program and runs its tests under a virtual X display.
set -eu
cd "$(dirname "$0")/.."
pkgs="mono-devel libgtk2.0-cil-dev libglade2.0-cil-dev mariadb-server xvfb firefox-esr"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $pkgs
fi
bash tools/setup-db.sh gradebook_test
dotnet build src/ESofokles.csproj
xvfb-run -a dotnet test tests/ESofokles.Tests.csproj --blame-hang-timeout 120s
