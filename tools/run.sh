#!/usr/bin/env bash
# Starts the program: MariaDB, the database gradebook and its login where missing, then the program.
set -eu
cd "$(dirname "$0")/.."
bash tools/setup-db.sh
dotnet build -v q src/ESofokles.csproj
exec mono src/bin/Debug/net48/esofokles.exe
