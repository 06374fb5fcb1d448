#!/usr/bin/env bash
# Builds the program and starts it: under Xvfb where there is no display, with MONO_IOMAP=all.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 003_WindowsFormsApplication1/WindowsFormsApplication1.csproj -v q -nologo
export MONO_IOMAP=all
exe=003_WindowsFormsApplication1/bin/Debug/net48/WindowsFormsApplication1.exe
if [ -n "${DISPLAY:-}" ]; then exec mono "$exe"; else exec xvfb-run -a -s "-screen 0 1600x900x24" mono "$exe"; fi
