#!/usr/bin/env bash
# Builds everything and runs every test assembly (tests/*/) under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build OpenLayers.sln -nologo -v q
stubs/Controls/install.sh
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all timeout 900 mono "$runner" tests/*/bin/Debug/net48/*.Tests.dll -noshadow
