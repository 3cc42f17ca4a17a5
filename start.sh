#!/usr/bin/env bash
# Starts Braremex on this machine, in the foreground (Ctrl-C stops it):
# builds, starts the SQL Server stand-in with the system and company databases (made from the schema the
# first time), puts the purchasing module package into Plugins/ and runs the service under mono-service
# with the settings of settings/registry (copied to the run folder the first time).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=${BRAREMEX_RUN:-$root/run}
bin=$root/Braremex/bin/Debug
[ -n "${BRAREMEX_NO_BUILD:-}" ] || dotnet build "$root/Braremex.sln" -nologo -v q
mkdir -p "$run" "$bin/Plugins"
[ -d "$run/registry" ] || cp -r "$root/settings/registry" "$run/registry"
export MONO_REGISTRY_PATH=$run/registry MONO_IOMAP=all
cp "$root/Braremex.Module.Purchasing.API/bin/Debug/Purchasing.zip" "$bin/Plugins/"
schema=$root/Braremex.Data/Schema
# The stand-in listens on the port of the ServerName setting ("127.0.0.1,<port>").
port=$(grep -o '127\.0\.0\.1,[0-9]*' "$run/registry/LocalMachine/software/velvinex/lormevan/values.xml" | cut -d, -f2)
dotnet "$root/stubs/SqlServer/bin/Debug/SqlServer.dll" "$port" "$run/data" \
  PSFSYSTEM="$schema/System.sql" DEMO="$schema/Company.sql" &
sql=$!
trap 'kill $sql 2>/dev/null' EXIT
cd "$bin"
rm -f "$run/braremex.lock"
mono-service --no-daemon -l:"$run/braremex.lock" Braremex.exe
