#!/usr/bin/env bash
# Builds the program and starts it: under Xvfb where there is no display, with MONO_IOMAP=all. The lighting controller on
# the serial port is the stand-in stubs/lighting_controller.py at the end of a socat pty pair; the program reaches it as
# port /tmp/ttyDMX0 (LD_PRELOAD=stubs/ptyserial.so lets Mono's SerialPort open a pty). Arguments go to the stand-in,
# e.g. ./start.sh --fixture A:4D5A00000001:1:8/16:Maker:Spot:Pan/Tilt/Dimmer
set -euo pipefail
cd "$(dirname "$0")"
dotnet build WindowsFormsApplication1/WindowsFormsApplication1.csproj -v q -nologo
gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c
socat pty,raw,echo=0,link=/tmp/ttyDMX0 pty,raw,echo=0,link=/tmp/ttyDMX0-device & pids=$!
python3 stubs/lighting_controller.py /tmp/ttyDMX0-device /tmp/dmx-state "$@" >/dev/null & pids="$pids $!"
trap 'kill $pids' EXIT
echo "Lighting controller: type /tmp/ttyDMX0 in the port box (comboBox1) and press 打开串口; it keeps what it gets in /tmp/dmx-state/"
export MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/ptyserial.so
exe=WindowsFormsApplication1/bin/Debug/net48/WindowsFormsApplication1.exe
# Art-Net (artnet_Tick) goes to ARTNET_ADDRESS, 127.0.0.1 unless set.
sed -i "s|\"ArtNetAddress\" value=\"[^\"]*\"|\"ArtNetAddress\" value=\"${ARTNET_ADDRESS:-127.0.0.1}\"|" "$exe.config"
# BEAT_BPM=<bpm> also starts the external-beat stand-in (stubs/beat_pipe.py); it ends with the program.
if [ -n "${BEAT_BPM:-}" ]; then { python3 stubs/beat_pipe.py "$BEAT_BPM" & while kill -0 $$ 2>/dev/null; do sleep 1; done; kill $!; } & fi
# Without a display it runs under Xvfb, with jwm as the window manager (the main window starts maximised).
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a -s "-screen 0 1600x900x24" sh -c "jwm & mono $exe"; fi
