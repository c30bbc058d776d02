#!/usr/bin/env python3
"""Stand-in for the L-band demodulator's boot loader: the firmware upgrade dialogue that
004_LorlerixFirmwareMgr (UpgradeFileTransmitter) holds with the card. The demodulator's own
commands are in lband.py beside it; this one knows only what an upgrade needs.

In its firmware it answers every command with "$L: <command>" and the prompt "SERn>" (an empty
line gets the prompt alone; lstInternalFile,Identification gives the XML identification with the
firmware it holds). exeResetReceiver resets it: half a second later (its firmware answers till
then) it says that it is booting, and the boot loader waits half a second for the stop string
(--stop) before the firmware starts again. Stopped, the boot loader ("U-Boot> ") takes:
  loads          "## Ready for S-Record download": S-records one a line, each checked (S0-S9, hex,
                 byte count, checksum); a bad one ends it with "## S-Record download aborted";
                 the end record (S7/S8/S9) ends it with the load summary, and the prompt follows
                 at the next line (the empty line that the transmitter sends after the file).
  autoscr ADDR   runs the image loaded at ADDR if it starts with the image magic 27 05 19 56 (its
                 S0 header then names the firmware held), else "## Bad magic number".
  reset          reboots (at once, a tenth of a second).
Everything it says goes to every client (one serial port behind the Router), one text a write
and 50 ms apart, as the port hands it on.

It listens on TCP (default 9003, the demodulator's control port behind the Router).
"""
import argparse, select, socket, time

MAGIC = bytes.fromhex("27051956")
ADDRESS_BYTES = {"0": 2, "1": 2, "2": 3, "3": 4, "5": 2, "7": 4, "8": 3, "9": 2}


class Receiver:
    def __init__(self, a):
        self.a = a
        self.prompt = "SER%d>" % a.ser
        self.mode = "firmware"          # firmware, shutdown, restart, autoboot, bootloader, download
        self.due = None                 # when the next boot step happens
        self.firmware = a.firmware
        self.memory, self.header, self.out = {}, "", []

    def say(self, text):
        self.out.append(text)

    def reboot(self, mode="shutdown", delay=0.5):
        self.mode, self.due = mode, time.time() + delay

    def tick(self, now):
        if self.due is None or now < self.due:
            return
        if self.mode in ("shutdown", "restart"):
            self.say("\r\nLBR1 is booting, boot loader %s\r\n" % self.a.bootloader)
            self.mode, self.due = "autoboot", now + 0.5
        elif self.mode == "autoboot":
            self.mode, self.due = "firmware", None
            self.say("\r\n" + self.prompt)

    def line(self, line):
        if self.mode == "download":
            self.record(line)
        elif self.mode == "bootloader":
            self.bootloader(line)
        elif self.mode in ("autoboot", "restart"):
            if self.mode == "autoboot" and line == self.a.stop:
                self.mode, self.due = "bootloader", None
                self.say("U-Boot> ")
        else:
            self.command(line)

    def command(self, line):
        if not line:
            return self.say(self.prompt)
        words = [w.strip() for w in line.split(",")]
        lines = ["$L: " + ", ".join(words)]
        if words[0].lower() == "lstinternalfile" and words[1:2] == ["Identification"]:
            lines += ['<?xml version="1.0" encoding="ISO-8859-1" ?>', '<rxproduct name="LBR1">',
                      '  <firmware version="%s"/>' % self.firmware, '</rxproduct>']
        self.say("\r\n".join(lines) + "\r\n" + self.prompt)
        if words[0].lower() == "exeresetreceiver":
            self.reboot()

    def bootloader(self, line):
        words = line.split()
        if not words:
            self.say("U-Boot> ")
        elif words[0] == "loads":
            self.mode, self.memory, self.header = "download", {}, ""
            self.say("## Ready for S-Record download ...\r\n")
        elif words[0] == "autoscr":
            address = int(words[1], 16) if len(words) > 1 else 0
            if bytes(self.memory.get(address + i, 0) for i in range(4)) != MAGIC:
                return self.say("## Bad magic number\r\nU-Boot> ")
            self.firmware = self.header or self.firmware
            self.say("## Executing script at %08x\r\nU-Boot> " % address)
        elif words[0] == "reset":
            self.say("resetting ...\r\n")
            self.reboot("restart", 0.1)
        else:
            self.say("Unknown command '%s' - try 'help'\r\nU-Boot> " % words[0])

    def record(self, line):
        try:
            kind, data = line[1], bytes.fromhex(line[2:])
            n = ADDRESS_BYTES[kind]
            if line[0] != "S" or data[0] != len(data) - 1 or (sum(data) & 0xFF) != 0xFF:
                raise ValueError
        except (IndexError, KeyError, ValueError):
            self.mode = "bootloader"
            return self.say("## S-Record download aborted\r\nU-Boot> ")
        address, body = int.from_bytes(data[1:1 + n], "big"), data[1 + n:-1]
        if kind == "0":
            self.header = body.decode("ascii", "replace")
        elif kind in "123":
            for i, b in enumerate(body):
                self.memory[address + i] = b
        elif kind in "789":
            self.mode = "bootloader"
            first, last = min(self.memory, default=0), max(self.memory, default=0)
            self.say("## First Load Addr = 0x%08X\r\n## Last  Load Addr = 0x%08X\r\n"
                     "## Total Size      = 0x%08X = %d Bytes\r\n## Start Addr      = 0x%08X\r\n"
                     % (first, last, len(self.memory), len(self.memory), address))


def main():
    p = argparse.ArgumentParser(description="L-band demodulator boot loader stand-in")
    p.add_argument("--port", type=int, default=9003)
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--ser", type=int, default=1, help="number of the port in the prompt SERn>")
    p.add_argument("--firmware", default="1.0.0", help="firmware held before an upgrade")
    p.add_argument("--bootloader", default="1.0.2")
    p.add_argument("--stop", default="GARx,saub", help="the string that stops the autoboot")
    a = p.parse_args()
    rx = Receiver(a)

    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind((a.host, a.port))
    server.listen(4)
    clients, buffers, last = [], {}, 0.0
    print("lband bootloader ready", flush=True)
    while True:
        ready, _, _ = select.select([server] + clients, [], [], 0.01)
        for r in ready:
            if r is server:
                conn, _ = server.accept()
                conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
                clients.append(conn)
                buffers[conn] = b""
                continue
            try:
                data = r.recv(4096)
            except OSError:
                data = b""
            if not data:
                clients.remove(r)
                r.close()
                continue
            buffers[r] += data
            while b"\n" in buffers[r]:
                text, buffers[r] = buffers[r].split(b"\n", 1)
                rx.line(text.decode("ascii", "replace").strip())
        now = time.time()
        rx.tick(now)
        if rx.out and now - last >= 0.05:
            text, last = rx.out.pop(0), now
            for c in clients:
                try:
                    c.sendall(text.encode("ascii"))
                except OSError:
                    pass


if __name__ == "__main__":
    main()
