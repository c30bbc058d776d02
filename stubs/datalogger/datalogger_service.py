#!/usr/bin/env python3
# Stand-in for the unit's data-logging service, which is not in the tree. It is what the data-logging client
# Lorlerix.PE.DataLoggerProxy talks to: telegrams on 127.0.0.1, each a CSV header
# "64,-87,<one>,<two>,<three>,<body length>,<CRC-32 of the body as signed int>," then the raw body.
# Category 10 (DataLoggerTelegram), 0, 0 (LogRollover): a body "<checkFrequency>,<maxAge>," sets the
# rollover settings, which are kept; an empty body asks for them and is answered with them.
# Usage: datalogger_service.py PORT [CHECK_FREQUENCY MAX_AGE_MINUTES]
import socket
import sys
import threading
import zlib

DATA_LOGGER, HEADER2, LOG_ROLLOVER = 10, 0, 0
settings = {"checkFrequency": 60, "maxAge": 7 * 24 * 60}
lock = threading.Lock()


def signed32(v):
    return v - (1 << 32) if v >= (1 << 31) else v


def encode(one, two, three, body=b""):
    crc = signed32(zlib.crc32(body)) if body else 0
    head = "64,-87,%d,%d,%d,%d,%d," % (one, two, three, len(body), crc)
    return head.encode("ascii") + body


def handle(one, two, three, body, conn):
    if (one, two, three) != (DATA_LOGGER, HEADER2, LOG_ROLLOVER):
        return
    with lock:
        if body:
            fields = body.decode("ascii").split(",")
            settings["checkFrequency"], settings["maxAge"] = int(fields[0]), int(fields[1])
        else:
            reply = ("%d,%d," % (settings["checkFrequency"], settings["maxAge"])).encode("ascii")
            conn.sendall(encode(DATA_LOGGER, HEADER2, LOG_ROLLOVER, reply))


def serve(conn):
    buf = b""
    with conn:
        while True:
            data = conn.recv(4096)
            if not data:
                return
            buf += data
            while True:
                start = buf.find(b"64,-87,")
                if start < 0:
                    buf = buf[-6:]
                    break
                buf = buf[start:]
                parts = buf.split(b",", 7)
                if len(parts) < 8:
                    break
                one, two, three, length, crc = (int(p) for p in parts[2:7])
                rest = parts[7]
                if len(rest) < length:
                    break
                body, buf = rest[:length], rest[length:]
                if length and signed32(zlib.crc32(body)) != crc:
                    continue
                handle(one, two, three, body, conn)


def main():
    port = int(sys.argv[1])
    if len(sys.argv) > 3:
        settings["checkFrequency"], settings["maxAge"] = int(sys.argv[2]), int(sys.argv[3])
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", port))
    server.listen(5)
    print("datalogger stand-in listening on 127.0.0.1:%d" % port, flush=True)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn,), daemon=True).start()


if __name__ == "__main__":
    main()
