#!/usr/bin/env python3
"""Stand-in for the GNSS card's soft load (firmware upgrade): the dialogue that
Lorlerix.FirmwareMgr (UpgradeFileTransmitter) holds with the card. The card's own commands
are in gnss_card.py beside it; this one knows only what an upgrade needs.

Commands come on the control port (default 9013) and are answered as the card does: the echoed
command (until ECHO COM3 OFF), then "\\r\\n<OK\\r\\n[COM3]". LOG COM3 SOFTLOADSTATUSA ONCHANGED
logs the soft-load status at once and with each change (NOT_STARTED, READY_FOR_SETUP after
SOFTLOADRESET, READY_FOR_DATA after SOFTLOADSREC "S0~T~APP"; "S0~V~<version>" names the firmware
that comes). LOG VERSION logs "GPSCARD" with the firmware the card holds. RESET reboots it.
The image comes raw on the data port (default 9012): a 4-byte little-endian length, that many
bytes, and their CRC-32 (4 bytes, little-endian). Once the length is in, the card checks the
CRC: COMPLETE (it then holds the new firmware and reboots by itself) or BAD_IMAGE_CRC (it waits
for a RESET). Booted, it says "[COM3]" and logs nothing until asked again.
What it says goes to every control client, one text a write and 50 ms apart, as the port hands
it on.
"""
import argparse, select, socket, struct, time, zlib


class Card:
    def __init__(self, a):
        self.a = a
        self.firmware, self.coming = a.firmware, None
        self.echo, self.logged, self.status = True, False, "NOT_STARTED"
        self.image, self.boot_due, self.out = b"", None, []

    def say(self, text):
        if text:
            self.out.append(text)

    def status_log(self):
        return "#SOFTLOADSTATUSA,COM3,0,0.0,UNKNOWN,0,0.000,00000000,0000,0;%s\r\n" % self.status

    def set_status(self, status):
        self.status = status
        return self.status_log() if self.logged else ""

    def command(self, line):
        words = line.replace(",", " ").split()
        name, args = words[0].upper(), [w.upper() for w in words[1:]]
        after, error = "", None
        if name == "ECHO":
            if (args[0] if len(args) > 1 else "COM3") == "COM3":
                self.echo = args[-1:] != ["OFF"]
        elif name == "UNLOGALL":
            self.logged = False
        elif name == "LOG" and "SOFTLOADSTATUSA" in args:
            self.logged, after = True, self.status_log()
        elif name == "LOG" and args[-1:] in (["VERSION"], ["VERSIONA"]):
            after = '#VERSIONA,COM3,0,0.0,UNKNOWN,0,0.000,00000000,0000,0;1,GPSCARD,"%s","%s","%s","%s"\r\n' % (
                self.a.model, self.a.serial, self.a.hw, self.firmware)
        elif name == "SOFTLOADRESET":
            self.image, self.coming = b"", None
            after = self.set_status("READY_FOR_SETUP")
        elif name == "SOFTLOADSREC":
            record = line.split(None, 1)[1].strip().strip('"') if len(words) > 1 else ""
            kind = record.split("~")
            if self.status != "READY_FOR_SETUP" or len(kind) != 3 or kind[0] != "S0":
                error = "Invalid parameter"
            elif kind[1] == "V":
                self.coming = kind[2]
            elif kind[1] == "T" and kind[2] == "APP":
                after = self.set_status("READY_FOR_DATA")
        elif name == "RESET":
            self.boot_due = time.time() + 1.0
        reply = line + "\r\n" if self.echo else ""
        reply += "\r\n<ERROR:%s\r\n[COM3]" % error if error else "\r\n<OK\r\n[COM3]" + after
        self.say(reply)

    def data(self, data):
        if self.status != "READY_FOR_DATA":
            return
        self.image += data
        if len(self.image) < 4 or len(self.image) < 8 + struct.unpack("<I", self.image[:4])[0]:
            return
        length = struct.unpack("<I", self.image[:4])[0]
        body, crc = self.image[4:4 + length], struct.unpack("<I", self.image[4 + length:8 + length])[0]
        if zlib.crc32(body) & 0xFFFFFFFF == crc:
            self.firmware = self.coming or self.firmware
            self.say(self.set_status("COMPLETE"))
            self.boot_due = time.time() + 1.0
        else:
            self.say(self.set_status("BAD_IMAGE_CRC"))

    def tick(self, now):
        if self.boot_due is not None and now >= self.boot_due:
            self.boot_due, self.logged, self.status, self.image = None, False, "NOT_STARTED", b""
            self.say("[COM3]")


def main():
    p = argparse.ArgumentParser(description="GNSS card soft-load stand-in")
    p.add_argument("--port", type=int, default=9013, help="control port")
    p.add_argument("--data-port", type=int, default=9012, help="port the image comes on")
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--firmware", default="7.01", help="firmware held before an upgrade")
    p.add_argument("--model", default="D2LR0RCCR")
    p.add_argument("--serial", default="BMHR00000001A")
    p.add_argument("--hw", default="OEM615-2.00")
    a = p.parse_args()
    card = Card(a)

    servers = []
    for port in (a.port, a.data_port):
        s = socket.socket()
        s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        s.bind((a.host, port))
        s.listen(4)
        servers.append(s)
    control, data_links, buffers, last = [], [], {}, 0.0
    print("gnss-card bootloader ready", flush=True)
    while True:
        ready, _, _ = select.select(servers + control + data_links, [], [], 0.01)
        for r in ready:
            if r in servers:
                conn, _ = r.accept()
                conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
                (control if r is servers[0] else data_links).append(conn)
                buffers[conn] = b""
                continue
            try:
                data = r.recv(65536)
            except OSError:
                data = b""
            if not data:
                (control if r in control else data_links).remove(r)
                r.close()
                continue
            if r in data_links:
                card.data(data)
                continue
            buffers[r] += data
            while b"\n" in buffers[r]:
                text, buffers[r] = buffers[r].split(b"\n", 1)
                text = text.decode("ascii", "replace").strip()
                if text:
                    card.command(text)
        now = time.time()
        card.tick(now)
        if card.out and now - last >= 0.05:
            text, last = card.out.pop(0), now
            for c in control:
                try:
                    c.sendall(text.encode("ascii"))
                except OSError:
                    pass


if __name__ == "__main__":
    main()
