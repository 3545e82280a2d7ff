#!/usr/bin/env bash
# Starts the package in the stand-in Visual Studio host: ./start.sh [command id ...], e.g. ./start.sh 0x100 0x200
set -euo pipefail
cd "$(dirname "$0")"
stubs/Controls/install.sh
MONO_IOMAP=all exec mono stubs/VisualStudioHost/bin/Debug/net48/VisualStudioHost.exe "$@"
