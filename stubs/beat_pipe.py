#!/usr/bin/env python3
# Stands in for the external beat program that feeds the editor's external-beat speed mode (BPM index 4,
# ConnectToServer/ReadPipeData): it serves the named pipe PipeName, which Mono's
# NamedPipeClientStream(".", name) reaches on Linux as the Unix-domain stream socket /tmp/CoreFxPipe_<name>,
# and sends one byte per beat to every connected client. The program never parses what it reads: any read
# of one or more bytes sets wbmusic, and the timeline advances one step. The byte sent is 0x01.
# Usage: beat_pipe.py BPM [NAME]   (NAME defaults to DrumPipe)
import os, socket, sys, threading, time

bpm = float(sys.argv[1])
path = "/tmp/CoreFxPipe_" + (sys.argv[2] if len(sys.argv) > 2 else "DrumPipe")


def beats(conn):
    with conn:
        try:
            while True:
                conn.sendall(b"\x01")
                time.sleep(60.0 / bpm)
        except OSError:
            pass


if os.path.exists(path):
    os.unlink(path)
server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
server.bind(path)
server.listen()
while True:
    threading.Thread(target=beats, args=(server.accept()[0],), daemon=True).start()
