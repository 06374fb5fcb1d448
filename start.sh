#!/usr/bin/env bash
# Builds the program and starts it: under Xvfb where there is no display, with MONO_IOMAP=all.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 003_WindowsFormsApplication1/WindowsFormsApplication1.csproj -v q -nologo
export MONO_IOMAP=all
exe=003_WindowsFormsApplication1/bin/Debug/net48/WindowsFormsApplication1.exe
# Art-Net (artnet_Tick) goes to ARTNET_ADDRESS, 127.0.0.1 unless set.
sed -i "s|\"ArtNetAddress\" value=\"[^\"]*\"|\"ArtNetAddress\" value=\"${ARTNET_ADDRESS:-127.0.0.1}\"|" "$exe.config"
# BEAT_BPM=<bpm> also starts the external-beat stand-in (stubs/beat_pipe.py); it ends with the program.
if [ -n "${BEAT_BPM:-}" ]; then { python3 stubs/beat_pipe.py "$BEAT_BPM" & while kill -0 $$ 2>/dev/null; do sleep 1; done; kill $!; } & fi
# Without a display it runs under Xvfb, with openbox as the window manager (the main window starts maximised).
if [ -n "${DISPLAY:-}" ]; then exec mono "$exe"; else exec xvfb-run -a -s "-screen 0 1600x900x24" sh -c "openbox & mono $exe"; fi
