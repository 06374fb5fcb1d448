#!/usr/bin/env python3
# Stands in for the lighting controller device on the serial port (256000 baud 8N1) that the program talks to through
# Comm: it answers the handshake, keeps the live DMX frame, the uploaded 4 KB pages, the settings and relay frames,
# plays back console recordings, answers RDM for the fixtures given on its command line, and sends the sound-control
# byte 0x0A on request. It keeps what it receives in the state folder: dmx.bin (last DMX frame), flash.bin (uploaded
# pages at page*4096), settings-ee.bin, settings-fe.bin, relays.bin (scene byte + relay block), rdm.txt, device.log.
# Usage: lighting_controller.py PTY STATE_DIR [--version TEXT] [--beat SECONDS] [--fixture LINE:UID:ADDR:FOOTPRINTS:MAKER:MODEL:SLOTS]...
#   e.g. --fixture A:4D5A00000001:1:8/16:Maker:Spot 60:Pan/Tilt/Dimmer   (FOOTPRINTS: channels per personality)
# SIGUSR1 sends one 0x0A byte. The console input for recordings is STATE_DIR/console.bin (512 bytes per step).
import argparse, os, select, signal, sys, time, tty

FSIZE = 2048
p = argparse.ArgumentParser()
p.add_argument('pty'); p.add_argument('state')
p.add_argument('--version', default='DMX512 stand-in 1.0')
p.add_argument('--beat', type=float, default=0)
p.add_argument('--fixture', action='append', default=[])
a = p.parse_args()
os.makedirs(a.state, exist_ok=True)


def path(name):
    return os.path.join(a.state, name)


def save(name, data, offset=None):  # offset: write into the file there, keeping the rest
    old = open(path(name), 'rb').read() if offset is not None and os.path.exists(path(name)) else b''
    offset = offset or 0
    with open(path(name) + '.tmp', 'wb') as f:
        f.write(old[:offset].ljust(offset, b'\0') + data + old[offset + len(data):])
    os.replace(path(name) + '.tmp', path(name))


def log(text):
    with open(path('device.log'), 'a') as f:
        f.write(time.strftime('%H:%M:%S ') + text + '\n')


fixtures = []
for spec in a.fixture:
    line, uid, addr, fps, maker, model, slots = spec.split(':')
    fixtures.append(dict(line=' ABCD'.index(line.upper()), uid=bytes.fromhex(uid), addr=int(addr),
                         footprints=[int(x) for x in fps.split('/')], maker=maker, model=model,
                         slots=slots.split('/') if slots else [], personality=1, identify=0, muted=0))


def save_rdm():
    save('rdm.txt', ''.join('%s %s address=%d personality=%d identify=%d muted=%d\n' % (
        ' ABCD'[x['line']], x['uid'].hex().upper(), x['addr'], x['personality'], x['identify'], x['muted'])
        for x in fixtures).encode())


for _ in range(100):  # socat makes the link a moment after it starts
    if os.path.exists(a.pty):
        break
    time.sleep(0.05)
fd = os.open(a.pty, os.O_RDWR | os.O_NOCTTY)
tty.setraw(fd)
save_rdm()


def send(data, frame_len=0):
    # A real line takes 10 bits a byte at 256000 baud: the device can answer a frame only after it has all arrived.
    time.sleep(frame_len * 10 / 256000)
    os.write(fd, data)


def sum8(b):
    return sum(b) & 0xFF


def rdm_frame(dst, src, cc, pid, pd=b'', resp=0):
    body = bytes([0xCC, 0x01, 24 + len(pd)]) + dst + src + bytes([0, resp, 0, 0, 0, cc, pid >> 8, pid & 0xFF, len(pd)]) + pd
    s = sum(body)
    return b'\xAF' + body + bytes([s >> 8 & 0xFF, s & 0xFF])


line_sel = 1
dmx = None
rec = None  # recording: [interval s, steps left, next time, step number]


def rdm(f):
    global line_sel
    mode, dst, src, cc, pid = f[2], f[4:10], f[10:16], f[21], f[22] << 8 | f[23]
    pd = f[25:25 + f[24]]
    if mode == 0:  # a command to the controller itself; pid = line 1..4
        line_sel = pid
        if cc == 0x0A:  # line select
            send(b'\x0D', len(f))
        elif cc == 0x10:  # full discovery on the line
            time.sleep(0.02)  # the branch, mute and unmute exchanges on the DMX line take a while
            found = [x for x in fixtures if x['line'] == pid and not x['muted']]
            send(b'\x0E' + b''.join(rdm_frame(src, x['uid'], 0x11, 0x0001) for x in found) + (b'\x02' if found else b'\x00'), len(f))
        log('RDM controller command %02X line %s' % (cc, ' ABCD'[pid % 5]))
        return
    for x in fixtures:
        if x['line'] != line_sel or dst not in (x['uid'], b'\xff' * 6):
            continue
        ans = None
        if cc == 0x10 and pid in (2, 3):  # mute / unmute
            x['muted'] = int(pid == 2)
            ans = rdm_frame(src, x['uid'], 0x11, pid, b'\x00\x00')
        elif cc == 0x20 and pid == 0x81:
            ans = rdm_frame(src, x['uid'], 0x21, pid, x['maker'].encode()[:32])
        elif cc == 0x20 and pid == 0x82:
            ans = rdm_frame(src, x['uid'], 0x21, pid, x['model'].encode()[:32])
        elif cc == 0x20 and pid == 0x60:
            fp = x['footprints'][x['personality'] - 1]
            ans = rdm_frame(src, x['uid'], 0x21, pid, bytes([1, 0, 0, 0, 1, 0, 1, 0, 0, 0, fp >> 8, fp & 0xFF, x['personality'],
                                                              len(x['footprints']), x['addr'] >> 8, x['addr'] & 0xFF, 0, 0, 0]))
        elif cc == 0x20 and pid == 0x0121 and len(pd) == 2 and 1 <= (pd[0] << 8 | pd[1]) <= len(x['slots']):
            # the program asks for channels 1..n (获取通道信息 sends i + 1)
            ans = rdm_frame(src, x['uid'], 0x21, pid, pd + x['slots'][(pd[0] << 8 | pd[1]) - 1].encode()[:32])
        elif cc == 0x30 and pid == 0x00F0 and len(pd) == 2 and 1 <= (pd[0] << 8 | pd[1]) <= 512:
            x['addr'] = pd[0] << 8 | pd[1]
            ans = rdm_frame(src, x['uid'], 0x31, pid)
        elif cc == 0x30 and pid == 0x00E0 and len(pd) == 1 and 1 <= pd[0] <= len(x['footprints']):
            x['personality'] = pd[0]
            ans = rdm_frame(src, x['uid'], 0x31, pid)
        elif cc == 0x30 and pid == 0x1000 and len(pd) == 1:
            x['identify'] = pd[0]
            ans = rdm_frame(src, x['uid'], 0x31, pid)
        if ans and dst != b'\xff' * 6:  # no answers to a broadcast
            send(ans, len(f))
    save_rdm()
    log('RDM cc %02X pid %04X to %s' % (cc, pid, dst.hex().upper()))


def end_recording():
    global rec
    rec = None
    os.write(fd, b'\xF8\xBB' + bytes(513))
    log('recording ended')


def handle(f):
    global rec, dmx
    if f[:2] == b'\xF5\xAB':
        if f[2:9] == b'ZWXKJCO':
            send(b'\xF5\xAB' + a.version.encode()[:20].ljust(20), len(f))
            log('handshake')
        return
    ok = {0xF8: lambda: sum8(f[2:-1]), 0xF5: lambda: sum8(f[2:5])}.get(f[0], lambda: sum8(f[1:-1]))() == f[-1]
    if not ok:
        log('checksum wrong in a %02X %02X frame of %d bytes' % (f[0], f[1], len(f)))
    elif f[0] == 0xF8:
        if dmx != f[2:-1]:
            log('DMX frame changed')
        dmx = f[2:-1]
        save('dmx.bin', dmx)
    elif f[0] == 0xE6:
        save('flash.bin', f[3:-1], (f[1] | f[2] << 8) * 4096)
        log('page %d' % (f[1] | f[2] << 8))
        send(f[:3], len(f))
    elif f[0] == 0xE0:
        save('settings-%02x.bin' % f[1], f[2:-1])
        log('settings %02X' % f[1])
    elif f[0] == 0xEA:
        save('relays.bin', f[1:-1])
        log('relays, scene %d' % f[1])
    elif f[0] == 0xF5:
        rec = [f[2] / 10, f[3] | f[4] << 8, time.time() + f[2] / 10, 0]
        log('recording: every %d00 ms, at most %d steps' % (f[2], rec[1]))


def length(b):
    """Length of the frame that starts at b[0], 0 if more bytes are needed to tell, -1 if b[0] starts none."""
    if len(b) < 2:
        return 0
    if b[0] == 0xAF and b[1] == 0xCC:
        return b[3] + 3 if len(b) > 3 else 0
    return {(0xF8, 0x00): FSIZE + 3, (0xF5, 0xAB): FSIZE + 3, (0xF5, 0xBB): 6, (0xE0, 0xEE): 35, (0xE0, 0xFE): 131}.get(
        (b[0], b[1]), {0xE6: 4100, 0xEA: 771}.get(b[0], -1))


signal.signal(signal.SIGUSR1, lambda *_: os.write(fd, b'\x0A'))
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
print('ready', flush=True)
buf = b''
next_beat = time.time() + a.beat if a.beat else None
while True:
    times = [t for t in (rec and rec[2], next_beat) if t]
    r, _, _ = select.select([fd], [], [], max(0, min(times) - time.time()) if times else None)
    if r:
        buf += os.read(fd, 65536)
    while True:
        n = length(buf)
        if n == -1:
            log('byte %02X outside a frame, skipped' % buf[0])
            buf = buf[1:]
        elif n == 0 or len(buf) < n:
            break
        else:
            f, buf = buf[:n], buf[n:]
            if rec and f[:2] != b'\xF5\xBB':  # anything else the program sends ends a recording
                end_recording()
            if f[0] == 0xAF:
                if sum(f[1:-2]) == f[-2] << 8 | f[-1]:
                    rdm(f)
                else:
                    log('checksum wrong in an RDM frame')
            else:
                handle(f)
    now = time.time()
    if next_beat and now >= next_beat:
        os.write(fd, b'\x0A')
        next_beat += a.beat
    if rec and now >= rec[2]:
        console = open(path('console.bin'), 'rb').read() if os.path.exists(path('console.bin')) else b''
        step = console[rec[3] * 512 % len(console):][:512] if len(console) >= 512 else b''
        step = step.ljust(512, b'\x00')
        os.write(fd, b'\xF8\x00' + step + bytes([sum8(step)]))
        rec[1] -= 1; rec[2] += rec[0]; rec[3] += 1
        if rec[1] <= 0:
            end_recording()
