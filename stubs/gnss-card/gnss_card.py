#!/usr/bin/env python3
"""Stand-in for the unit's GNSS receiver card (the device Lorlerix.Device.VeltaVel drives).

It answers the card's ASCII commands the way the card does (the echoed command, then
"\\r\\n<OK\\r\\n[COM3]"), keeps the settings it is sent (SBASCONTROL, PPSCONTROL, NMEAFORMAT,
SELECTCHANCONFIG, SERIALCONFIG, PPPSOURCE, GGAQUALITY, HEADINGOFFSET, LOG/UNLOG, ...) and
reports them back in the binary logs asked for with LOG <name>B: frames AA 44 12, 28-byte
header, little-endian body, CRC-32 (reflected 0xEDB88320, seed 0). The position and the
satellites it reports are the ones given on the command line; the solution type follows
the SBAS/PPP settings it holds. The NMEA logs it is told to LOG (LOG COM1 GPGGA ONTIME 1)
it sends at their period, built from that position, those satellites and its clock, on the
card port named: COM1 (DATA1) and COM2 (DATA2) go to the files or pseudo-terminals given
with --com1/--com2 (e.g. COM11.peer, the far end of the Router's COM11), COM3 to the link
that asked; UNLOG stops them.

It listens on TCP (default 9013, the card's control port behind the Router; --port may be
given more than once) or, with --pty NAME, on a pseudo-terminal linked at NAME (e.g.
COM13) so that it can sit behind the Router's serial side.

Firmware upload (what the firmware manager does): SOFTLOADRESET, then SOFTLOADSREC "S0~P~<platforms>",
"S0~V~<version>", "S0~T~APP" on the command port; the image itself, as S-records, is then streamed
on another port (the card's COM2, 9012 behind the Router). Each record's checksum and the record count
of an S5 record are checked; at the end record the status (LOG SOFTLOADSTATUSA ONCHANGED) becomes
COMPLETE, the card restarts with the new version (printing its "[COM3]" prompt), or BAD_IMAGE_CRC.
RESET restarts the card the same way.
"""
import argparse, os, struct, sys, time
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from serve import serve, sentence  # noqa: E402  (stubs/serve.py)

GPS_EPOCH = 315964800          # 1980-01-06 in Unix seconds
LEAP_SECONDS = 18

# Binary log names (without the trailing B) and their message IDs.
LOG_IDS = {"VERSION": 37, "LORLERIXBESTSOLUTION": 2030, "LORLERIXTRACKSTAT": 2010, "NMEAFORMAT": 1861,
           "PPSCONTROL": 613, "CHANCONFIGLIST": 1148, "SBASCONTROL": 652, "GGAQUALITY": 691,
           "PPPSOURCE": 1707, "LOGLIST": 5, "SERIALCONFIG": 1246}
NMEA_IDS = {"GPALM": 217, "GPGGA": 218, "GPGLL": 219, "GPGRS": 220, "GPGSA": 221, "GPGST": 222,
            "GPGSV": 223, "GPRMC": 225, "GPVTG": 226, "GPZDA": 227}
PORT_CODES = {"COM1": 32, "COM2": 64, "COM3": 96, "THISPORT": 96}
TRIGGERS = {"ONNEW": 0, "ONCHANGED": 1, "ONTIME": 2, "ONNEXT": 3, "ONCE": 4, "ONMARK": 5}
PPP_SOURCES = {"NONE": 0, "TERRASTAR": 1, "LORLERIX": 2, "PACE": 3, "ULTRA": 5, "TERRASTAR_D": 6,
               "APEX": 7, "AUTO": 100}
GGA_POS_TYPES = {"NONE": 0, "FIXEDPOS": 1, "FIXEDHEIGHT": 2, "SINGLE": 16, "PSRDIFF": 17, "WAAS": 18,
                 "PPP_CONVERGING": 20, "PPP": 21, "OPERATIONAL": 22}
NMEA_FIELDS = {"GGA_LATITUDE": 0, "GGA_LONGITUDE": 1, "GGA_ALTITUDE": 2}
SBAS_SYSTEMS = {"NONE": 0, "AUTO": 1, "ANY": 2, "WAAS": 3, "EGNOS": 4, "MSAS": 5, "GAGAN": 6, "QZSS": 7}
SYSTEMS = {"GPS": (0, 0x21), "GLONASS": (1, 0x881)}     # system code and L1 signal code


def crc32(data):
    crc = 0
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xEDB88320 if crc & 1 else crc >> 1
    return crc


def gps_time():
    t = time.time() - GPS_EPOCH + LEAP_SECONDS
    week = int(t // 604800)
    return week, int((t - week * 604800) * 1000)


def text(s, n):
    return s.encode("ascii")[:n].ljust(n, b"\0")


class Card:
    """The card's settings, shared by every link."""

    def __init__(self, a):
        self.a = a
        self.com = a.com
        self.echo = {}                                # port -> echo on/off (on unless told)
        self.softload = "NOT_STARTED"                 # firmware upload (softload) status
        self.softload_link = None                     # the link that runs the upload
        self.softload_version = None
        self.image = None
        self.events = []                              # (time, function[, NMEA log]) run by the main loop
        self.sbas = [0, 1, 0, 0]                      # switch, system, prn, test mode
        self.pps = [1, 1, 1.0, 1000]                  # switch, polarity, period, pulse width
        self.nmea_format = {0: "12.7", 1: "13.7", 2: ".4"}
        self.chan_config = 1
        self.ppp_source = PPP_SOURCES["AUTO"]
        self.gga_quality = [(GGA_POS_TYPES["WAAS"], 2), (GGA_POS_TYPES["PSRDIFF"], 2), (GGA_POS_TYPES["PPP"], 4)]
        self.serial = {"COM1": [9600, 0, 8, 1, 0, 0], "COM2": [9600, 0, 8, 1, 0, 0], "COM3": [115200, 0, 8, 1, 0, 0]}
        self.heading_offset = 0.0
        self.dual_antenna = "DISABLE"
        self.other = {}                               # further accepted settings, by command name
        self.nmea_logs = {}                           # (port, name) -> period
        self.data_ports = {"COM1": a.com1, "COM2": a.com2}    # card port -> path its output is written to
        self.sequence = 0
        self.saved_logs = [(n.upper()[:-1], float(p)) for n, p in (i.split(":") for i in a.logs.split(",") if i)]
        self.sats = []
        for item in a.sats.split(","):
            system, number = item.split(":")
            self.sats.append((system.upper(), int(number)))

    # ---- binary logs ------------------------------------------------------------------
    def frame(self, msg_id, body):
        week, ms = gps_time()
        self.sequence = (self.sequence + 1) & 0xFFFF
        header = struct.pack("<BBBBHBBHHBBHIIHH", 0xAA, 0x44, 0x12, 28, msg_id, 0, PORT_CODES.get(self.com, 96),
                             len(body), self.sequence, 0, 180, week, ms, 0, 0, 0)
        data = header + body
        return data + struct.pack("<I", crc32(data))

    def solution_type(self):
        if self.ppp_source == PPP_SOURCES["APEX"]:
            return 7
        if self.ppp_source == PPP_SOURCES["ULTRA"]:
            return 6
        return 4 if self.sbas[0] else 1               # SBAS, else uncorrected

    def sat_geometry(self, system, number):
        # A fixed sky: azimuth and elevation spread out from the satellite number.
        return (number * 47.0 + (90 if system == "GLONASS" else 0)) % 360.0, 15.0 + (number * 13) % 70

    def body(self, name):
        a = self.a
        if name == "VERSION":
            return (struct.pack("<II", 1, 1) + text(a.model, 16) + text(a.serial, 16) + text(a.hw, 16) +
                    text(a.sw, 16) + text(a.boot, 16) + text("2016/Jan/12", 12) + text("12:00:00", 12))
        if name == "LORLERIXBESTSOLUTION":
            masks = {}
            for system, number in self.sats:
                code = SYSTEMS[system][0]
                masks[code] = masks.get(code, 0) | (1 << (number - 1))
            body = struct.pack("<IIdddf", self.solution_type(), 0, a.lat, a.lon, a.height - a.undulation, a.undulation)
            body += struct.pack("<21f", 0.8, 0.7, 1.5, 0.0, 0.9, 0.6, 0.0, 0.1, 0.0, 0.0, 0.0, 0.0, 2.0, 5.0,
                                1.8, 0.9, 1.5, 5.0, a.heading, 0.5, self.heading_offset)
            body += struct.pack("<II", 0, 0x21)       # UTC offset; status: best solution, heading available
            body += struct.pack("<I", len(masks)) + b"".join(struct.pack("<III", s, m, 0) for s, m in sorted(masks.items()))
            return body + struct.pack("<I", 0)
        if name == "LORLERIXTRACKSTAT":
            body = struct.pack("<fffI", 1.8, 0.9, 1.5, len(self.sats))
            for system, number in self.sats:
                code, signal = SYSTEMS[system]
                az, el = self.sat_geometry(system, number)
                body += struct.pack("<IIIffI", code, number, 3, az, el, 1) + struct.pack("<If", signal, 38.0 + el / 10)
            return body
        if name == "NMEAFORMAT":
            return [struct.pack("<I", f) + text(p, 8) for f, p in sorted(self.nmea_format.items())]
        if name == "PPSCONTROL":
            return struct.pack("<IIdI", *self.pps)
        if name == "CHANCONFIGLIST":
            return struct.pack("<I", self.chan_config)
        if name == "SBASCONTROL":
            return struct.pack("<IIII", *self.sbas)
        if name == "GGAQUALITY":
            return struct.pack("<I", len(self.gga_quality)) + b"".join(struct.pack("<II", *p) for p in self.gga_quality)
        if name == "PPPSOURCE":
            return struct.pack("<I", self.ppp_source)
        if name == "LOGLIST":
            body = struct.pack("<I", len(self.nmea_logs))
            for (port, msg), period in sorted(self.nmea_logs.items()):
                body += struct.pack("<IHBBIddI", PORT_CODES.get(port, 96), NMEA_IDS.get(msg, 0), 0x40, 0, 2, period, 0.0, 0)
            return body
        if name == "SERIALCONFIG":
            return struct.pack("<I", len(self.serial)) + b"".join(
                struct.pack("<I6I", PORT_CODES[p], *v) for p, v in sorted(self.serial.items()))
        return None

    def log_frames(self, name):
        body = self.body(name)
        bodies = body if isinstance(body, list) else [body]
        return b"".join(self.frame(LOG_IDS[name], b) for b in bodies)

    # ---- commands -------------------------------------------------------------------
    def command(self, line, link):
        """Runs one command line; returns the reply bytes."""
        words = line.replace(",", " ").split()
        if not words:
            return b""
        cmd = words[0].upper().rstrip("B") if words[0].upper() not in ("LOG", "UNLOG", "UNLOGALL") else words[0].upper()
        args = [w.upper() for w in words[1:]]
        error, after = None, b""
        try:
            if cmd == "LOG":
                error, after = self.log(args, link)
            elif cmd == "UNLOG":
                port = args[0] if len(args) > 1 else self.com
                name = args[-1]
                self.nmea_logs.pop((port, name), None)
                link.schedule.pop(name[:-1] if name.endswith("B") else name, None)
            elif cmd == "UNLOGALL":
                if args and args[0] in PORT_CODES:
                    self.nmea_logs = {k: v for k, v in self.nmea_logs.items() if k[0] != args[0]}
                else:
                    self.nmea_logs.clear()
                    link.schedule.clear()
            elif cmd == "ECHO":
                self.echo[args[0] if args and args[0] in PORT_CODES else self.com] = not args or args[-1] != "OFF"
            elif cmd == "SOFTLOADRESET":
                self.softload_link, self.softload_version, self.image = link, None, None
                self.set_softload("READY_FOR_SETUP")
            elif cmd == "SOFTLOADSREC":
                error = self.softload_record(line.split(None, 1)[1].strip().strip('"'))
            elif cmd == "RESET":
                self.events.append((time.time() + 0.5, lambda: self.reboot(link)))
            elif cmd == "SBASCONTROL":
                self.sbas = [1 if args[0] == "ENABLE" else 0,
                             SBAS_SYSTEMS.get(args[1], self.sbas[1]) if len(args) > 1 else self.sbas[1],
                             int(args[2]) if len(args) > 2 else self.sbas[2], self.sbas[3]]
            elif cmd == "PPSCONTROL":
                self.pps = [0 if args[0] == "DISABLE" else 1, 0 if len(args) > 1 and args[1] == "NEGATIVE" else 1,
                            float(args[2]) if len(args) > 2 else self.pps[2], int(args[3]) if len(args) > 3 else self.pps[3]]
            elif cmd == "NMEAFORMAT":
                if args[0] not in NMEA_FIELDS:
                    error = "Invalid field"
                else:
                    self.nmea_format[NMEA_FIELDS[args[0]]] = args[1]
            elif cmd == "SELECTCHANCONFIG":
                self.chan_config = int(args[0])
            elif cmd == "SERIALCONFIG":
                port = args[0] if args[0] in PORT_CODES else self.com
                values = [a for a in args if a not in PORT_CODES]
                self.serial[port] = [int(values[0]), 0 if values[1:2] in ([], ["N"]) else 1,
                                     int(values[2]) if len(values) > 2 else 8, int(values[3]) if len(values) > 3 else 1, 0, 0]
            elif cmd == "PPPSOURCE":
                if args[0] not in PPP_SOURCES:
                    error = "Invalid value"
                else:
                    self.ppp_source = PPP_SOURCES[args[0]]
            elif cmd == "GGAQUALITY":
                pairs = args[1:]
                self.gga_quality = [(GGA_POS_TYPES[pairs[i]], int(pairs[i + 1]))
                                    for i in range(0, len(pairs) - 1, 2) if pairs[i] in GGA_POS_TYPES]
            elif cmd == "HEADINGOFFSET":
                self.heading_offset = float(args[0])
            elif cmd == "DUALANTENNAALIGN":
                self.dual_antenna = " ".join(args)
            elif cmd == "SAVECONFIG":
                self.saved_logs = [(name, entry[0]) for name, entry in link.schedule.items()]
            elif cmd in ("INTERFACEMODE", "SETRTCMRXVERSION", "FRESET", "RESET"):
                self.other[cmd] = " ".join(args)
            elif cmd == "TRACKSV":                    # per system and satellite
                self.other[" ".join([cmd] + args[:2])] = args[2]
            else:
                error = "Invalid Message ID"
        except (IndexError, ValueError):
            error = "Invalid parameter"
        reply = (line + "\r\n").encode("ascii", "replace") if self.echo.get(self.com, True) else b""
        reply += ("\r\n<ERROR:%s\r\n[%s]" % (error, self.com) if error else "\r\n<OK\r\n[%s]" % self.com).encode()
        return reply + (after if not error else b"")

    def log(self, args, link):
        port = self.com
        if args and args[0] in PORT_CODES:
            port, args = args[0], args[1:]
        name = args[0]
        period = 0.0
        trigger = "ONCE"
        for w in args[1:]:
            if w in TRIGGERS:
                trigger = w
            else:
                period = float(w)
        if name in NMEA_IDS:                          # NMEA output on a port: kept for LOGLIST
            key = (port, name)
            self.nmea_logs[key] = period or 1.0
            self.events[:] = [e for e in self.events if e[2:] != (key,)]
            self.events.append((time.time() + self.nmea_logs[key], lambda: self.send_nmea(key, link), key))
            return None, b""
        if name in ("VERSION", "VERSIONA"):           # ASCII logs
            return None, self.ascii_log("VERSIONA", '1,GPSCARD,"%s","%s","%s","%s","%s","2016/Jan/12","12:00:00"' % (
                self.a.model, self.a.serial, self.a.hw, self.a.sw, self.a.boot))
        if name == "SOFTLOADSTATUSA":
            if trigger == "ONCHANGED":
                link.softload_log = True
            self.events.append((time.time() + 0.2, lambda: link.write(self.softload_status())))
            return None, b""
        base = name[:-1] if name.endswith("B") else name
        if base not in LOG_IDS or not name.endswith("B"):
            return "Message ID is invalid", b""
        if trigger == "ONTIME" and period > 0:
            link.schedule[base] = [period, time.time() + period]
        return None, self.log_frames(base)


    # ---- NMEA logs ----------------------------------------------------------------------
    def send_nmea(self, key, link):
        """One NMEA log on its card port, then the next one after its period (until UNLOG)."""
        if key not in self.nmea_logs:
            return
        self.events.append((time.time() + self.nmea_logs[key], lambda: self.send_nmea(key, link), key))
        data = b"".join(sentence(s) for s in self.nmea(key[1][2:]))
        path = self.data_ports.get(key[0])
        if path is None:
            link.write(data)
        elif path:
            try:
                fd = os.open(path, os.O_WRONLY | os.O_APPEND | os.O_NOCTTY | os.O_NONBLOCK)
                os.write(fd, data)
                os.close(fd)
            except OSError:
                pass

    def nmea(self, kind):
        """The sentences (without $ and checksum) of one NMEA log, e.g. GGA."""
        a, now = self.a, time.time()
        utc = time.strftime("%H%M%S", time.gmtime(now)) + ("%.2f" % (now % 1))[1:]
        date = time.gmtime(now)
        fmt = lambda v, f: ("%0" + self.nmea_format[f] + "f") % v
        lat = "%02d%s,%s" % (int(abs(a.lat)), fmt(abs(a.lat) % 1 * 60, 0)[2:], "S" if a.lat < 0 else "N")
        lon = "%03d%s,%s" % (int(abs(a.lon)), fmt(abs(a.lon) % 1 * 60, 1)[3:], "W" if a.lon < 0 else "E")
        pos_type = {1: "SINGLE", 4: "WAAS"}.get(self.solution_type(), "PPP")
        quality = dict(self.gga_quality).get(GGA_POS_TYPES[pos_type], {"SINGLE": 1, "WAAS": 2}.get(pos_type, 5))
        mode = "A" if quality == 1 else "D"
        gps = [n for system, n in self.sats if system == "GPS"]
        if kind == "GGA":
            return ["GPGGA,%s,%s,%s,%d,%02d,0.9,%s,M,%.2f,M,," % (utc, lat, lon, quality, len(self.sats),
                                                                 fmt(a.height - a.undulation, 2), a.undulation)]
        if kind == "GLL":
            return ["GPGLL,%s,%s,%s,A,%s" % (lat, lon, utc, mode)]
        if kind == "VTG":
            return ["GPVTG,0.000,T,0.000,M,0.000,N,0.000,K,%s" % mode]
        if kind == "ZDA":
            return ["GPZDA,%s,%02d,%02d,%04d,," % (utc, date.tm_mday, date.tm_mon, date.tm_year)]
        if kind == "RMC":
            return ["GPRMC,%s,A,%s,%s,0.000,0.000,%s,0.0,E,%s" % (utc, lat, lon, time.strftime("%d%m%y", date), mode)]
        if kind == "GSA":
            return ["GPGSA,M,3,%s,1.8,0.9,1.5" % ",".join((["%02d" % n for n in gps] + [""] * 12)[:12])]
        if kind == "GST":
            return ["GPGST,%s,1.0,0.8,0.7,0.0,0.8,0.7,1.5" % utc]
        if kind == "GRS":
            return ["GPGRS,%s,1,%s" % (utc, ",".join((["0.0"] * len(gps) + [""] * 12)[:12]))]
        if kind == "GSV":
            sentences = []
            for talker, system, offset in (("GP", "GPS", 0), ("GL", "GLONASS", 64)):
                sats = [n for s, n in self.sats if s == system]
                groups = [sats[i:i + 4] for i in range(0, len(sats), 4)]
                for i, group in enumerate(groups):
                    fields = []
                    for n in group:
                        az, el = self.sat_geometry(system, n)
                        fields.append("%02d,%02d,%03d,%02d" % (n + offset, el, az, 38.0 + el / 10))
                    sentences.append("%sGSV,%d,%d,%02d,%s" % (talker, len(groups), i + 1, len(sats), ",".join(fields)))
            return sentences
        return []                                     # no almanac (ALM) held

    # ---- firmware upload ----------------------------------------------------------------
    def ascii_log(self, name, fields):
        week, ms = gps_time()
        text_ = "%s,%s,0,55.0,FINESTEERING,%d,%.3f,02000000,0,0;%s" % (name, self.com, week, ms / 1000.0, fields)
        return ("#%s*%08x\r\n" % (text_, crc32(text_.encode("ascii")))).encode("ascii")

    def softload_status(self):
        return self.ascii_log("SOFTLOADSTATUSA", self.softload)

    def set_softload(self, status):
        self.softload = status
        for link in list(Link.all):
            if link.softload_log:
                self.events.append((time.time() + 0.2, lambda l=link: l.write(self.softload_status())))

    def softload_record(self, record):
        """SOFTLOADSREC: the S0 header records of an upload, before the image itself."""
        if self.softload != "READY_FOR_SETUP" or not record.startswith("S0~") or record.count("~") < 2:
            return "Invalid softload state"
        kind, value = record.split("~", 2)[1:]
        if kind == "P" and self.a.hw.split("-")[0] not in value.split(","):
            return "Image is not for this platform"
        if kind == "V":
            self.softload_version = value
        if kind == "T":
            self.image = {"text": b"", "records": 0, "bad": False}
            self.set_softload("READY_FOR_DATA")
        return None

    def image_data(self, data):
        """Bytes of the image (S-records) streamed on another port while READY_FOR_DATA."""
        self.image["text"] += data
        while b"\n" in self.image["text"]:
            line, self.image["text"] = self.image["text"].split(b"\n", 1)
            line = line.strip().decode("ascii", "replace")
            if not line.startswith("S") or len(line) < 4:
                continue
            try:
                raw = bytes.fromhex(line[2:])
            except ValueError:
                raw = b""
            if len(raw) < 3 or raw[0] != len(raw) - 1 or (sum(raw) & 0xFF) != 0xFF:
                self.image["bad"] = True             # record checksum or length wrong
                continue
            kind = line[1]
            if kind in "123":
                self.image["records"] += 1
            elif kind in "56":                        # record count: the image length check
                if int.from_bytes(raw[1:-1], "big") != self.image["records"]:
                    self.image["bad"] = True
            elif kind in "789":                       # end of image
                good = not self.image["bad"] and self.image["records"] > 0 and self.softload_version
                self.set_softload("COMPLETE" if good else "BAD_IMAGE_CRC")
                if good:
                    self.a.sw = self.softload_version
                    link = self.softload_link
                    self.events.append((time.time() + 0.5, lambda: self.reboot(link)))
                return

    def reboot(self, link):
        """The card restarts: logs stop, the upload state clears and the port shows its prompt."""
        for l in list(Link.all):
            l.schedule.clear()
            l.softload_log = False
        self.softload, self.softload_link, self.image = "NOT_STARTED", None, None
        if link is not None:
            link.write(("[%s]" % self.com).encode("ascii"))


class Link:
    """One byte stream to the driver: a TCP connection or the pty master."""

    all = []

    def __init__(self, card, fd, sock=None):
        self.card, self.fd, self.sock = card, fd, sock
        self.inbuf = b""
        self.softload_log = False
        Link.all.append(self)
        self.schedule = {}                            # log name -> [period, next time]
        for name, period in card.saved_logs:          # the logs of the card's saved configuration
            self.schedule[name] = [period, 0.0]

    def write(self, data):
        try:
            if self.sock:
                self.sock.sendall(data)
            else:
                os.write(self.fd, data)
        except OSError:
            pass

    def feed(self, data):
        card = self.card
        if card.softload == "READY_FOR_DATA" and card.softload_link not in (None, self):
            card.image_data(data)
            return
        self.inbuf += data
        while True:
            cut = min([i for i in (self.inbuf.find(b"\r"), self.inbuf.find(b"\n")) if i >= 0], default=-1)
            if cut < 0:
                break
            line, self.inbuf = self.inbuf[:cut].decode("ascii", "replace").strip(), self.inbuf[cut + 1:]
            if not line:
                continue
            self.write(self.card.command(line, self))

    def tick(self, now):
        for name, entry in list(self.schedule.items()):
            if now >= entry[1]:
                entry[1] = now + entry[0]
                self.write(self.card.log_frames(name))


def main():
    p = argparse.ArgumentParser(description="GNSS receiver card stand-in")
    p.add_argument("--port", type=int, action="append", help="TCP port to listen on (default 9013, none with --pty)")
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--pty", help="also serve on a pseudo-terminal linked at this path (e.g. COM13)")
    p.add_argument("--com", default="COM3", help="name of the card port in the prompt")
    p.add_argument("--com1", default="", help="file or pseudo-terminal the card's COM1 (DATA1) output is written to (e.g. COM11.peer)")
    p.add_argument("--com2", default="", help="file or pseudo-terminal the card's COM2 (DATA2) output is written to (e.g. COM12.peer)")
    p.add_argument("--lat", type=float, default=52.0)
    p.add_argument("--lon", type=float, default=4.5)
    p.add_argument("--height", type=float, default=45.0, help="ellipsoid height")
    p.add_argument("--undulation", type=float, default=46.0)
    p.add_argument("--heading", type=float, default=0.0)
    p.add_argument("--sats", default="GPS:2,GPS:5,GPS:12,GPS:15,GPS:21,GPS:24,GPS:29,GLONASS:3,GLONASS:14,GLONASS:23")
    p.add_argument("--logs", default="", help="binary logs in the card's saved configuration, sent from the "
                   "start on every link: NAMEB:period s, comma separated (e.g. LORLERIXBESTSOLUTIONB:1)")
    p.add_argument("--model", default="D2LR0RCCR")
    p.add_argument("--serial", default="BMHR00000001A")
    p.add_argument("--hw", default="OEM615-2.00")
    p.add_argument("--sw", default="OEM060600RN0000")
    p.add_argument("--boot", default="OEM060100RB0000")
    a = p.parse_args()
    card = Card(a)

    serve("gnss-card", card, lambda fd, sock: Link(card, fd, sock), a.port or ([] if a.pty else [9013]), a.host, a.pty, Link.all.remove)


if __name__ == "__main__":
    main()
