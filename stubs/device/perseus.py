#!/usr/bin/env python3
"""Stand-in for the Perseus device: a simulated second-generation selector (G2) on /dev/ttyUSB0 and a
third-generation hub with its selector (G3) on /dev/ttyUSB1 and TCP 127.0.0.1:10001 (one shared state),
plus a silent port /dev/ttyUSB2 where nothing answers. Each pty's slave is held open here, so the state
and the link survive every open/close by the code. Both devices have a bootloader (RB0000 / REBOOT)."""
import os, re, selectors, signal, socket, sys, time, tty

LINKS = {'/dev/ttyUSB0': 'G2', '/dev/ttyUSB1': 'G3', '/dev/ttyUSB2': None}
TCP_PORT = 10001
HUB_IP = dict(ip='192.168.1.50', mask='255.255.255.0', gw='192.168.1.1', dhcp='0')


class Device:
    def __init__(self, gen):
        self.gen, self.mode, self.rows, self.boot_at = gen, 'run', {}, None
        self.serial, self.fw = ('2001234', '3.21') if gen == 'G2' else ('3005678', '3.2.1')
        self.reset_hub()
        self.reset_selector()

    def reset_hub(self):
        self.hub_nick, self.ip, self.pending = 'Perseus Hub', dict(HUB_IP), dict(HUB_IP)

    def reset_selector(self):
        self.port, self.homed, self.leds, self.led, self.nick = 1, True, True, 75, 'Perseus'

    # -- input: returns the reply text for the bytes taken; `buf` is the connection's pending input
    def feed(self, buf, conn):
        out = ''
        while True:
            if self.mode == 'reboot':
                buf.clear()
            elif self.mode == 'boot':
                if b'\n' not in buf:
                    break
                line, _, rest = bytes(buf).partition(b'\n')
                buf[:] = rest
                line = line.decode('ascii', 'replace').strip()
                reply = self.bootloader(line) if line else ''
                out += reply and reply + '\n'
                continue
            while buf[:1].isspace():
                del buf[0]
            if not buf:
                break
            if buf[:1] == b'<' or self.gen == 'G3':
                start, end = buf.find(b'<'), buf.find(b'>')
                if start < 0:
                    buf.clear()
                    break
                if end < start:
                    del buf[:start]
                    if end < 0:
                        break
                    continue
                frame = buf[start + 1:end].decode('ascii', 'replace')
                del buf[:end + 1]
                if self.gen == 'G3':
                    out += self.g3(frame, conn)
            elif len(buf) < 6:
                break
            else:
                cmd = buf[:6].decode('ascii', 'replace')
                if any(c.isspace() for c in cmd):
                    del buf[:next(i for i, c in enumerate(cmd) if c.isspace()) + 1]
                    continue
                del buf[:6]
                reply = self.g2(cmd, conn)
                out += reply and reply + '\n'
        return out

    def reboot(self, conn):
        self.mode, self.boot_at = 'reboot', (time.monotonic() + 0.2, conn)

    def bootloader(self, line):
        words = line.split()
        if words[0] == 'HELLO':
            return 'OK' if words[1:] == ['PIC24HJ128GP204'] else 'ERR unknown device'
        if words[0] == 'RUN':
            self.mode = 'run'
            return 'OK'
        if words[0] != 'W':
            return ''  # the bootloader ignores the running firmware's commands
        if len(words) != 3 or not all(re.fullmatch('[0-9A-Fa-f]+', w) for w in words[1:]):
            return 'ERR bad row'
        if len(words[2]) % 2:
            return 'ERR odd data length'
        self.rows[int(words[1], 16)] = bytes.fromhex(words[2])
        return 'OK'

    def g2(self, cmd, conn):
        verb, arg = cmd[:2], cmd[2:]
        if verb == 'RR':
            return '!'
        if verb == 'RQ':
            return '3'
        if verb == 'RV':
            return 'V=' + self.fw
        if verb == 'RN':
            return 'N=' + self.serial
        if verb == 'RX':
            return 'P=%d' % self.port
        if verb == 'RP' and arg in ('0001', '0002', '0003', '0004'):
            self.port = int(arg)
            return 'P=%d' % self.port
        if verb == 'RH':
            self.port, self.homed = 1, True
            return 'P=1'
        if verb == 'RL' and arg in ('0000', '0001'):
            self.leds = arg == '0001'
            return 'L=%d' % self.leds
        if verb == 'RB':
            self.reboot(conn)
            return ''
        return 'E=1'

    def g3(self, frame, conn):
        m = re.fullmatch(r'([A-Z])(\d)(\d\d)([A-Z]{6})(.*)', frame, re.S)
        if not m:
            return '!\nERROR ID = 1\nERROR TEXT = Malformed command\nEND\n'
        kind, index, tid, verb, arg = m.groups()
        try:
            if index != '1' or kind not in 'HPR':
                raise ValueError(2, 'No such device')
            lines = self.hub(verb, arg, conn) if kind == 'H' else self.selector(verb, arg)
        except ValueError as e:
            lines = ['ERROR ID = %d' % e.args[0], 'ERROR TEXT = ' + e.args[1]]
        return '\n'.join(['!' + tid] + lines + ['END']) + '\n'

    def hub(self, verb, arg, conn):
        ip, new = self.ip, self.pending
        if verb == 'GETDNN':
            return ['Nickname = ' + self.hub_nick]
        if verb == 'GETCFG':
            return ['Device Type = Hub', 'Serial Number = ' + self.serial, 'Firmware Version = ' + self.fw,
                    'Command Version = 1', 'Release Date = 2017-05-01', 'Nickname = ' + self.hub_nick,
                    'Wired IP = ' + ip['ip']]
        if verb == 'SETDNN':
            self.hub_nick = nickname(arg)
        elif verb == 'GETHIP':
            return ['IP = ' + ip['ip'], 'Mask = ' + ip['mask'], 'Gateway = ' + ip['gw'], 'PNS = 8.8.8.8',
                    'SNS = 8.8.4.4', 'Def. IP = ' + HUB_IP['ip'], 'Def. Mask = ' + HUB_IP['mask'],
                    'DHCP = ' + ip['dhcp'], 'NetBIOS = PERSEUSHUB', 'MAC = 00:04:A3:12:34:56',
                    'New IP = ' + new['ip'], 'New Mask = ' + new['mask'], 'New GW = ' + new['gw'],
                    'New DHCP = ' + new['dhcp']]
        elif verb in ('SETSIP', 'SETHSM', 'SETHSG'):
            new[{'SETSIP': 'ip', 'SETHSM': 'mask', 'SETHSG': 'gw'}[verb]] = address(arg)
        elif verb == 'SETHSD':
            flag = arg.strip().lower()
            if flag not in ('0', '1', 'true', 'false'):
                raise ValueError(4, 'Bad DHCP value')
            new['dhcp'] = '1' if flag in ('1', 'true') else '0'
        elif verb == 'SAVEIP':
            self.ip = dict(new)
        elif verb == 'SIPRST':
            self.ip, self.pending = dict(HUB_IP), dict(HUB_IP)
        elif verb == 'RESETH':
            self.reset_hub()
        elif verb == 'REBOOT':
            self.reboot(conn)
        else:
            raise ValueError(1, 'Unknown command ' + verb)
        return []

    def selector(self, verb, arg):
        if verb == 'GETDNN':
            return ['Nickname = ' + self.nick]
        if verb == 'GETCFG':
            return ['Device Type = Perseus', 'LED Brightness = %d' % self.led, 'Nickname = ' + self.nick,
                    'Max Steps = 4000', 'Max Speed = 800', 'Home On Start = 1']
        if verb == 'GETSTA':
            step = (self.port - 1) * 1000
            return ['Current Port = %d' % self.port, 'Target Port = %d' % self.port, 'Is Moving = 0',
                    'Is Homed = %d' % self.homed, 'Is Homing = 0', 'Current Step = %d' % step,
                    'Target Step = %d' % step]
        if verb == 'GOPORT':
            if arg.strip() not in ('1', '2', '3', '4'):
                raise ValueError(3, 'Port out of range: ' + arg)
            self.port = int(arg)
        elif verb == 'DOHOME':
            self.port, self.homed = 1, True
        elif verb == 'DOHALT':
            pass  # moves complete at once, so there is nothing to halt
        elif verb == 'SETLED':
            if not arg.strip().isdigit() or int(arg) > 100:
                raise ValueError(3, 'LED brightness out of range: ' + arg)
            self.led = int(arg)
        elif verb == 'SETDNN':
            self.nick = nickname(arg)
        elif verb == 'RESETR':
            self.reset_selector()
        else:
            raise ValueError(1, 'Unknown command ' + verb)
        return []


def nickname(arg):
    if not 0 < len(arg) <= 16:
        raise ValueError(5, 'Bad nickname')
    return arg


def address(arg):
    try:
        return socket.inet_ntoa(socket.inet_aton(arg.strip()))
    except OSError:
        raise ValueError(4, 'Bad address: ' + arg)


def main():
    sel, keep = selectors.DefaultSelector(), []
    devices = {'G2': Device('G2'), 'G3': Device('G3')}

    def write(conn, text):
        try:
            if isinstance(conn, int):
                os.write(conn, text.encode())
            else:
                conn.sendall(text.encode())
        except OSError:
            pass  # nobody reading: the reply is lost, as it would be on the wire

    lsock = socket.create_server(('127.0.0.1', TCP_PORT))
    sel.register(lsock, selectors.EVENT_READ, None)
    for link, gen in LINKS.items():
        master, slave = os.openpty()
        tty.setraw(slave)
        os.set_blocking(master, False)
        keep.append(slave)
        if os.path.lexists(link):
            os.remove(link)
        os.symlink(os.ttyname(slave), link)
        sel.register(master, selectors.EVENT_READ, (devices.get(gen), bytearray()))

    def stop(*_):
        for link in LINKS:
            if os.path.islink(link):
                os.remove(link)
        sys.exit(0)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)

    while True:
        for key, _ in sel.select(0.05):
            if key.data is None:
                conn, _ = lsock.accept()
                sel.register(conn, selectors.EVENT_READ, (devices['G3'], bytearray()))
                continue
            conn, (dev, buf) = key.fileobj, key.data
            try:
                data = os.read(conn, 4096) if isinstance(conn, int) else conn.recv(4096)
            except OSError:
                data = b'' if not isinstance(conn, int) else None
            if data == b'' and not isinstance(conn, int):
                sel.unregister(conn)
                conn.close()
                continue
            if dev and data:
                buf += data
                reply = dev.feed(buf, conn)
                if reply:
                    write(conn, reply)
        for dev in devices.values():
            if dev.boot_at and time.monotonic() >= dev.boot_at[0]:
                dev.mode, conn = 'boot', dev.boot_at[1]
                dev.boot_at = None
                write(conn, 'BOOT\n')


if __name__ == '__main__':
    main()
