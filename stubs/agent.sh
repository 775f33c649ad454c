#!/usr/bin/env bash
# Stand-in for the backup agent's install (the agent itself is an outside program): registers an agent
# whose filter drivers are not installed, in the Mono registry at $MONO_REGISTRY_PATH, and lays its
# install folder with stubs/driver-installer.cs compiled under both installer names, the INFs and a
# placeholder driver file beside each.
# Usage: stubs/agent.sh DIR [x86|AMD64] [flat]
#   default: the bin layout, a folder literally named 'DIR\bin' (a backslash is part of a name here);
#   flat: DIR itself, plus the 'DIR\x64\...' and 'DIR\x86\...' INF copies the form checks.
set -eu
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the folder of the registry to use}"
[ $# -ge 1 ] || { echo "usage: $0 DIR [x86|AMD64] [flat]" >&2; exit 2; }
dir=$(realpath -m "$1")
arch=${2:-AMD64}
stubs=$(cd "$(dirname "$0")" && pwd)
if [ "${3:-}" = flat ]; then inst=$dir; else inst="$dir\\bin"; fi
mkdir -p "$inst"
mcs -out:"$inst/belvofen-install-driver64.exe" "$stubs/driver-installer.cs"
cp "$inst/belvofen-install-driver64.exe" "$inst/belvofen-install-driver32.exe"
for a in x64 x86; do
    for inf in "$stubs"/agent/*.inf; do
        cp "$inf" "$inst/$a\\$(basename "$inf")"
        [ "${3:-}" != flat ] || cp "$inf" "$dir\\$a\\$(basename "$inf")"
        svc=$(sed -n 's/^AddService = \([^,]*\),.*/\1/p' "$inf")
        echo "placeholder driver file of the stand-in agent" > "$inst/$a\\$svc.sys"
    done
done
csharp -e "
var env = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\");
env.SetValue(\"PROCESSOR_ARCHITECTURE\", \"$arch\"); env.Close();
var agent = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenWindowsAgent\");
agent.SetValue(\"InstallLocation\", \"$dir\"); agent.Close();"
