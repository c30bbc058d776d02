#!/usr/bin/env python3
"""Stand-in for the unit's medium-frequency (IALA DGPS beacon) receiver, the device that
Lorlerix.Device.HemisphereSBX4 drives.

It answers the receiver's NMEA-style commands: "$PCSI,1" with the "$PCSI,CS0,..." status of
its channel, "$GPMSK,<freq>,<A|M>,<rate>,<A|M>,0,0" by tuning to that frequency/bit rate
(or choosing a beacon itself in automatic mode) and acknowledging with
"$PCSI,ACK,GPMSK,...", and "$GPCRQ,MSS" with a "$CRMSS" signal report. The beacons it can
hear are given with --stations (frequency kHz:bit rate:station ID); tuned elsewhere it
reports no signal. Sentences carry the usual *hh checksum.

It listens on TCP (default 9033, the beacon's control port behind the Router; --port may be
given more than once) or, with --pty NAME, on a pseudo-terminal linked at NAME (e.g.
COM14) so that it can sit behind the Router's serial side.
"""
import argparse, os, sys
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from serve import serve, sentence  # noqa: E402  (stubs/serve.py)


class Beacon:
    def __init__(self, a):
        self.a = a
        self.stations = []
        for item in a.stations.split(","):
            freq, rate, ident = item.split(":")
            self.stations.append((float(freq), int(rate), ident))
        self.mode = "A"
        self.freq, self.rate = self.stations[0][0], self.stations[0][1]

    def heard(self):
        for freq, rate, ident in self.stations:
            if abs(freq - self.freq) < 0.05 and rate == self.rate:
                return ident
        return None

    def status(self):
        ident = self.heard()
        signal, snr, wer = ("42", "21", "0") if ident else ("0", "0", "100")
        fields = ["PCSI", "CS0", self.a.firmware, self.a.serial, "%.1f" % self.freq, self.mode, str(self.rate),
                  "R", signal, snr, "0", wer, ident or "", "0" if ident else "7"]
        return sentence(",".join(fields))

    def command(self, line):
        if "*" in line:
            line, check = line.split("*", 1)
            if sentence(line[1:])[-5:-3].decode() != check[:2].upper():
                return b""                              # bad checksum: ignored
        fields = [f.strip() for f in line.lstrip("$").split(",")]
        head = fields[0].upper()
        if head == "PCSI":
            channel = fields[1] if len(fields) > 1 else "1"
            return self.status() if channel in ("", "1") else b""
        if head == "GPMSK":
            fields += [""] * (5 - len(fields))
            if fields[2].upper() == "M":
                try:
                    self.freq, self.rate = float(fields[1]), int(fields[3] or self.rate)
                except ValueError:
                    return b""
                self.mode = "M"
            else:
                # Automatic: the receiver tunes to the first beacon it hears.
                self.mode = "A"
                self.freq, self.rate = self.stations[0][0], self.stations[0][1]
            ack = sentence("PCSI,ACK,GPMSK,%.1f,%s,%d,%s,0,0" % (self.freq, self.mode, self.rate, self.mode))
            return ack + self.status()
        if head == "GPCRQ" and len(fields) > 1 and fields[1].upper() == "MSS":
            ident = self.heard()
            return sentence("CRMSS,%s,%s,%.1f,%d" % ("42" if ident else "0", "21" if ident else "0", self.freq, self.rate))
        return b""


class Link:
    def __init__(self, beacon, fd, sock=None):
        self.beacon, self.fd, self.sock, self.inbuf = beacon, fd, sock, b""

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
            if line.startswith("$"):
                self.write(self.beacon.command(line))


def main():
    p = argparse.ArgumentParser(description="MF beacon receiver stand-in")
    p.add_argument("--port", type=int, action="append", help="TCP port to listen on (default 9033, none with --pty)")
    p.add_argument("--host", default="127.0.0.1")
    p.add_argument("--pty", help="also serve on a pseudo-terminal linked at this path (e.g. COM14)")
    p.add_argument("--stations", default="313.0:200:0461,287.5:100:0440,298.5:200:0700",
                   help="beacons heard: frequency kHz:bit rate:station ID, comma separated")
    p.add_argument("--firmware", default="SBX4-1.2")
    p.add_argument("--serial", default="SB0000001")
    a = p.parse_args()
    beacon = Beacon(a)

    serve("mf-beacon", beacon, lambda fd, sock: Link(beacon, fd, sock), a.port or ([] if a.pty else [9033]), a.host, a.pty)


if __name__ == "__main__":
    main()
