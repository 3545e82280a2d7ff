#!/usr/bin/env bash
# Stand-in for the controls' installer: records the install root in Mono's HKLM registry.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)/bin/install"
csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\Data Translation\DotNet\OLClassLib\").SetValue(\"Path\", \"$root\");"
