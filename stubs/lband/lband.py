#!/usr/bin/env python3
"""Stand-in for the unit's L-band demodulator (the LBR1 that Lorlerix.Device.SeptentrioLBR1
drives).

It takes the demodulator's commands ("lbr:<command>[,<arguments>]" or the bare command),
echoes each as "$L: <command>, <arguments>", answers with the reply lines of the receiver
and ends every reply with the port prompt "SER1>". It holds a beam table, the beam selection,
the reference stations granted by the subscription and their selection per RTCM stream, and
keeps what it is sent: setLBandSelectMode, setLBandBeams, setLorlerixReferenceStations;
exeCopyConfigFile copies the current configuration to the boot one. lif,Identification
answers with the XML identification, lif,LorlerixSubscriptionInfo with the subscription,
and exeSBFOnce with the binary status blocks LBandReceiverStatus (4200), LBandTrackerStatus
(4201) and LorlerixDecoderStatus (4202) ("$@", CRC-16 CCITT, ID, length, TOW, WNc, body).
The tracker is locked when the selected beam is one it can hear (--heard).

It listens on TCP (default 9003, the demodulator's control port behind the Router; --port
may be given more than once) or, with --pty NAME, on a pseudo-terminal linked at NAME
(e.g. COM7) so that it can sit behind the Router's serial side.

exeResetReceiver restarts it through its boot loader, which also takes a firmware image
(see BootLoader below); lstInternalFile,Identification answers like lif,Identification.
"""
import argparse, copy, os, struct, sys, time, zlib
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from serve import serve  # noqa: E402  (stubs/serve.py)

GPS_EPOCH = 315964800
LEAP_SECONDS = 18
BLOCKS = {"LBANDRECEIVERSTATUS": 4200, "LBANDTRACKERSTATUS": 4201, "LORLERIXDECODERSTATUS": 4202}


def crc16(data):
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) & 0xFFFF if crc & 0x8000 else (crc << 1) & 0xFFFF
    return crc


class Demodulator:
    def __init__(self, a):
        self.a = a
        self.started = time.time()
        # beam: id -> [frequency Hz, baud, satellite name, region, enabled]
        self.beams = {}
        for item in a.beams.split(","):
            ident, freq, baud, name, region = item.split(":")
            self.beams[ident] = [int(freq), int(baud), name, region, True]
        for user in ("User1", "User2", "User3"):
            self.beams.setdefault(user, [1525000000, 1200, user, "U", False])
        self.config = {"mode": "auto", "beam": next(iter(self.beams)),
                       "streams": {"RTCMa": set(), "RTCMb": set()}}
        self.boot_config = copy.deepcopy(self.config)
        self.stations = [int(s) for s in a.stations.split(",")]
        self.tcxo_offset = 0.0
        self.events = []                              # (time, function) run by the main loop

    # ---- replies ----------------------------------------------------------------------
    def beam_table(self):
        rows = []
        for ident, (freq, baud, name, region, enabled) in self.beams.items():
            rows.append("%s, %d, baud%d, %s, %s, %s" % (ident, freq, baud, name, region, "Enabled" if enabled else "Disabled"))
        return ["LBandBeams, " + ", ".join(rows)]

    def select_mode(self):
        return ["LBandSelectMode, %s, Lorlerix, %s" % (self.config["mode"], self.config["beam"])]

    def station_access(self, streams=None):
        lines = []
        for stream in streams or sorted(self.config["streams"]):
            chosen = self.config["streams"][stream]
            lines.append("LorlerixReferenceStations, %s, %s" % (
                stream, "".join(("+" if s in chosen else "-") + "%04d" % s for s in self.stations) or "none"))
        return lines

    def identification(self):
        a = self.a
        return ['<?xml version="1.0" encoding="ISO-8859-1" ?>',
                '<rxproduct name="LBR1">',
                '  <hwplatform name="LBR1" rxfullid="%s" serialnr="%s"/>' % (a.fullid, a.serial),
                '  <firmware version="%s">' % a.firmware,
                '    <gnssfw version="%s"><wadiff id="%s"/></gnssfw>' % (a.gnssfw, a.decoder),
                '    <bootloader version="%s"/>' % a.bootloader,
                '  </firmware>',
                '</rxproduct>']

    def locked(self):
        beam = self.beams.get(self.config["beam"])
        return beam is not None and beam[4] and self.config["beam"] in self.a.heard.split(",")

    def block(self, number):
        if number == 4200:
            body = struct.pack("<BBIII", self.a.cpu, 0, int(time.time() - self.started), 0, 0)
        elif number == 4201:
            freq, baud = self.beams[self.config["beam"]][:2] if self.config["beam"] in self.beams else (0, 0)
            lock = self.locked()
            body = struct.pack("<BB", 1, 20) + struct.pack("<IHHfHhBBBB", freq, baud, 0, 12.5 + self.tcxo_offset,
                                                           4520 if lock else 0, -3000, 40, 1, 3 if lock else 0, 0)
        else:
            enabled = self.a.access == "E"
            body = struct.pack("<hBBBBI", 0, 2 if self.locked() else 0, 1 if enabled else 0, 0, 0, 0)
        body += b"\0" * (-len(body) % 4)
        t = time.time() - GPS_EPOCH + LEAP_SECONDS
        week, tow = int(t // 604800), int((t % 604800) * 1000)
        while True:
            rest = struct.pack("<HHIH", number, 14 + len(body), tow, week) + body
            block = b"$@" + struct.pack("<H", crc16(rest)) + rest
            # The receiver's reply lines are split at CR LF and end at the prompt, so a block
            # must hold neither; the time stamp is moved on by a millisecond until it does not.
            if b"\r\n" not in block and b"SER" not in block:
                return block
            tow += 1

    # ---- commands ---------------------------------------------------------------------
    def command(self, line):
        if line.lower().startswith("lbr:"):
            line = line[4:]
        words = [w.strip() for w in line.split(",")]
        name, args = words[0], words[1:]
        key = name.upper()
        lines = None
        try:
            if key == "LSTLBANDBEAMS":
                lines = self.beam_table()
            elif key == "GETLBANDSELECTMODE":
                lines = self.select_mode()
            elif key == "SETLBANDSELECTMODE":
                mode = args[0].lower()
                if mode not in ("auto", "manual") or (len(args) > 2 and args[2] not in self.beams):
                    raise ValueError
                self.config["mode"] = mode
                if len(args) > 2:
                    self.config["beam"] = args[2]
                lines = self.select_mode()
            elif key == "SETLBANDBEAMS":
                ident, freq, baud = args[0], args[1], args[2].lower().replace("baud", "")
                beam = self.beams.setdefault(ident, [1525000000, 1200, ident, "U", False])
                if freq:
                    beam[0] = int(freq)
                if baud:
                    beam[1] = int(baud)
                if len(args) > 3 and args[3]:
                    beam[2] = args[3]
                if len(args) > 4 and args[4]:
                    beam[3] = args[4]
                if len(args) > 5 and args[5]:
                    beam[4] = args[5].lower() == "enabled"
                lines = self.beam_table()
            elif key == "LSTLORLERIXREFERENCESTATIONS":
                lines = ["LorlerixReferenceStation, %04d, Granted" % s for s in self.stations]
            elif key == "GETLORLERIXREFERENCESTATIONS":
                lines = self.station_access()
            elif key == "SETLORLERIXREFERENCESTATIONS":
                stream, selection = args[0], args[1]
                streams = sorted(self.config["streams"]) if stream.lower() == "all" else [
                    s for s in self.config["streams"] if s.lower() == stream.lower()]
                if not streams:
                    raise ValueError
                for s in streams:
                    chosen = self.config["streams"][s]
                    if selection.lower() == "all":
                        chosen.update(self.stations)
                    elif selection.lower() == "none":
                        chosen.clear()
                    else:
                        i = 0
                        while i < len(selection):
                            sign, j = selection[i], i + 1
                            while j < len(selection) and selection[j].isdigit():
                                j += 1
                            station = int(selection[i + 1:j])
                            if station in self.stations:
                                (chosen.add if sign == "+" else chosen.discard)(station)
                            i = j
                lines = self.station_access(streams)
            elif key == "LIF" and args and args[0].upper() == "IDENTIFICATION":
                lines = self.identification()
            elif key == "LIF" and args and args[0].upper() == "LORLERIXSUBSCRIPTIONINFO":
                lines = ["LorlerixSubscription, %s, 0, %s, %s, %s" % (
                    self.a.access, self.a.expiry, ", ".join("T%s" % t for t in self.a.rtcm.split(",")), self.a.service)]
            elif key == "EXESBFONCE":
                wanted = [BLOCKS[b.upper()] for b in args[1].split("+") if b.upper() in BLOCKS]
                if not wanted:
                    raise ValueError
                return self.reply(name, args, [b"".join(self.block(n) for n in wanted)])
            elif key == "EXECOPYCONFIGFILE":
                if [a.lower() for a in args[:2]] != ["current", "boot"]:
                    raise ValueError
                self.boot_config = copy.deepcopy(self.config)
                lines = ["CopyConfigFile, %s, %s" % (args[0], args[1])]
            elif key == "LSTINTERNALFILE" and args and args[0].upper() == "IDENTIFICATION":
                lines = self.identification()
            elif key == "EXERESETRECEIVER":
                lines = []
            elif key == "ADVRESETTCXOOFFSET":
                self.tcxo_offset = -12.5
                lines = []
        except (IndexError, ValueError):
            return ("$L? %s: Argument invalid!\r\nSER%d>" % (name, self.a.ser)).encode("ascii")
        if lines is None:
            return ("$L? %s: Invalid command!\r\nSER%d>" % (name, self.a.ser)).encode("ascii")
        return self.reply(name, args, [l.encode("ascii") for l in lines])

    def reply(self, name, args, lines):
        out = ("$L: " + ", ".join([name] + args) + "\r\n").encode("ascii")
        for l in lines:
            out += (b"" if l.startswith((b"<", b"$@")) else b"  ") + l + b"\r\n"
        return out + ("SER%d>" % self.a.ser).encode("ascii")


class BootLoader:
    """The demodulator's restart and boot loader, as the firmware manager uses them: after
    exeResetReceiver (or reset) it prints "is booting"; "GARx,saub" within a second stops the
    boot in U-Boot ("U-Boot> " prompt), otherwise it starts normally. In U-Boot, "loads" takes an
    S-record download (each record's checksum checked, "S-Record download aborted" on a bad
    one) and "autoscr <address>" installs the downloaded image: a U-Boot image whose header
    (magic 0x27051956, header CRC, size) and data CRC must hold, else "Bad magic number" /
    "Bad header checksum" / "Bad data CRC". The firmware version becomes the last word of the
    image name."""

    def __init__(self, link):
        self.link, self.demod = link, link.demod
        self.state = "booting"
        self.memory = {}
        self.link.write(b"\r\nLBR1 is booting...\r\n")
        self.demod.events.append((time.time() + 1.0, self.boot_normally))

    def boot_normally(self):
        if self.link.boot is self and self.state == "booting":
            self.link.boot = None
            self.link.write(("\r\nSER%d>" % self.demod.a.ser).encode("ascii"))

    def line(self, line):
        out = self.link.write
        if self.state == "booting":
            if line.strip() == "GARx,saub":
                self.state = "uboot"
                out(b"\r\nU-Boot 1.1.6 (LBR1)\r\nHit any key to stop autoboot:  0\r\nU-Boot> ")
        elif self.state == "loading":
            self.record(line.strip())
        else:
            words = line.split()
            if not words:
                out(b"U-Boot> ")
            elif words[0] == "loads":
                self.state, self.memory = "loading", {}
                out(b"## Ready for S-Record download ...\r\n")
            elif words[0] == "autoscr" and len(words) > 1:
                out(b"## Executing script at %08x\r\n" % int(words[1], 16) + self.install(int(words[1], 16)) + b"U-Boot> ")
            elif words[0] == "reset":
                out(b"resetting ...\r\n")
                self.link.boot = BootLoader(self.link)
            else:
                out(("Unknown command '%s' - try 'help'\r\nU-Boot> " % words[0]).encode("ascii"))

    def record(self, line):
        if not line.startswith("S"):
            return
        try:
            raw = bytes.fromhex(line[2:])
        except ValueError:
            raw = b""
        kind = line[1]
        if len(raw) < 3 or raw[0] != len(raw) - 1 or (sum(raw) & 0xFF) != 0xFF or kind not in "0123456789":
            self.state = "uboot"
            self.link.write(b"## S-Record download aborted\r\nU-Boot> ")
            return
        size = {"1": 2, "2": 3, "3": 4}.get(kind)
        if size:
            address = int.from_bytes(raw[1:1 + size], "big")
            for i, b in enumerate(raw[1 + size:-1]):
                self.memory[address + i] = b
        elif kind in "789":
            self.state = "uboot"
            first, last = (min(self.memory), max(self.memory)) if self.memory else (0, 0)
            self.link.write(("## First Load Addr = 0x%08X\r\n## Last Load Addr = 0x%08X\r\n"
                             "## Total Size = 0x%08X = %d Bytes\r\nU-Boot> " % (
                                 first, last, len(self.memory), len(self.memory))).encode("ascii"))

    def install(self, address):
        header = bytes(self.memory.get(address + i, 0) for i in range(64))
        magic, hcrc, _, size = struct.unpack(">IIII", header[:16])
        if magic != 0x27051956:
            return b"Bad magic number\r\n"
        if zlib.crc32(header[:4] + b"\0\0\0\0" + header[8:]) != hcrc:
            return b"Bad header checksum\r\n"
        data = bytes(self.memory.get(address + 64 + i, 0) for i in range(size))
        if any(address + 64 + i not in self.memory for i in range(size)) or zlib.crc32(data) != struct.unpack(">I", header[24:28])[0]:
            return b"Bad data CRC\r\n"
        name = header[32:64].rstrip(b"\0").decode("ascii", "replace").split()
        self.demod.a.firmware = name[-1] if name else self.demod.a.firmware
        return b"Programming flash ... done\r\n"


class Link:
    def __init__(self, demod, fd, sock=None):
        self.demod, self.fd, self.sock, self.inbuf = demod, fd, sock, b""
        self.boot = None                              # the boot loader while the receiver restarts

    def write(self, data):
        try:
            self.sock.sendall(data) if self.sock else os.write(self.fd, data)
        except OSError:
            pass

    def feed(self, data):
        self.inbuf += data
        while b"\n" in self.inbuf:
            line, self.inbuf = self.inbuf.split(b"\n", 1)
            line = line.decode("ascii", "replace").strip()
            if self.boot:
                self.boot.line(line)
            elif not line:
                self.write(("SER%d>" % self.demod.a.ser).encode("ascii"))
            else:
                self.write(self.demod.command(line))
                if line.lower().replace("lbr:", "", 1).startswith("exeresetreceiver"):
                    self.boot = BootLoader(self)


def main():
    p = argparse.ArgumentParser(description="L-band demodulator stand-in")
    p.add_argument("--port", type=int, action="append", help="TCP port to listen on (default 9003, none with --pty)")
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--pty", help="also serve on a pseudo-terminal linked at this path (e.g. COM7)")
    p.add_argument("--ser", type=int, default=1, help="number of the port in the prompt SERn>")
    p.add_argument("--beams", default="98W:1545485000:1200:98W:N,AORE:1545530000:1200:AORE:A,"
                                      "IOR:1545545000:1200:IOR:I,POR:1545515000:1200:POR:P",
                   help="beam table: id:frequency Hz:baud:satellite:region, comma separated")
    p.add_argument("--heard", default="98W,AORE,IOR,POR,User1,User2,User3", help="beams whose signal it receives")
    p.add_argument("--stations", default="42,43,101,204", help="reference stations granted")
    p.add_argument("--access", default="E", help="subscription enabled (E) or disabled (D)")
    p.add_argument("--expiry", default="20301231")
    p.add_argument("--rtcm", default="1,3,9", help="RTCM message types in the subscription")
    p.add_argument("--service", default="S")
    p.add_argument("--serial", default="3012345")
    p.add_argument("--fullid", default="LBR1-0000-3012345")
    p.add_argument("--firmware", default="1.3.0")
    p.add_argument("--gnssfw", default="1.3.0")
    p.add_argument("--decoder", default="2.0")
    p.add_argument("--bootloader", default="1.0.2")
    p.add_argument("--cpu", type=int, default=23)
    a = p.parse_args()
    demod = Demodulator(a)

    serve("lband", demod, lambda fd, sock: Link(demod, fd, sock), a.port or ([] if a.pty else [9003]), a.host, a.pty)


if __name__ == "__main__":
    main()
