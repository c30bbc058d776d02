# Shared by the receiver stand-ins (gnss-card, lband, mf-beacon; no device of its own): the TCP ports and
# the pseudo-terminal a stand-in serves, and the loop that hands each link's bytes to it, fires the
# device's due events (device.events: [(time, action, ...)]) and lets each link tick; and the NMEA
# sentence framing that the GNSS card and the MF beacon both send.
import os, pty, select, socket, time, tty


def sentence(body):
    """One NMEA sentence: $body*hh CR LF, hh the XOR of the body's bytes."""
    check = 0
    for c in body.encode("ascii"):
        check ^= c
    return ("$%s*%02X\r\n" % (body, check)).encode("ascii")


def serve(name, device, make_link, ports, host, pty_path, closed=None):
    """make_link(fd, sock) makes the Link of one connection (sock None for the pty); closed(link) is
    told when a TCP link goes."""
    listeners, links = [], {}
    for port in ports:
        s = socket.socket()
        s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        s.bind((host, port))
        s.listen(4)
        listeners.append(s)
    if pty_path:
        master, slave = pty.openpty()
        tty.setraw(slave)
        if os.path.lexists(pty_path):
            os.remove(pty_path)
        os.symlink(os.ttyname(slave), pty_path)
        links[master] = make_link(master, None)
    print(name + " ready", flush=True)

    while True:
        ready, _, _ = select.select(listeners + list(links), [], [], 0.1)
        for r in ready:
            if r in listeners:
                conn, _ = r.accept()
                conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
                links[conn.fileno()] = make_link(conn.fileno(), conn)
                continue
            link = links[r]
            try:
                data = link.sock.recv(4096) if link.sock else os.read(r, 4096)
            except OSError:
                data = b""
            if not data:
                if link.sock:
                    link.sock.close()
                    del links[r]
                    if closed:
                        closed(link)
                continue
            link.feed(data)
        now = time.time()
        events = getattr(device, "events", [])
        for event in [e for e in events if e[0] <= now]:
            events.remove(event)
            event[1]()
        for link in list(links.values()):
            if hasattr(link, "tick"):
                link.tick(now)
