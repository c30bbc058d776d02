#!/usr/bin/env python3
"""Stand-in for the window manager's part in activating a window (Xvfb runs none): waits for the
shown top-level window of the given title, makes it the active window (_NET_ACTIVE_WINDOW on the root
window, which Mono's Windows Forms watches and answers with Form.Activated) and prints its id.
Needs xdotool (to find the window) and libX11.
Use: python3 stubs/activate_window.py "Lorlerix Firmware Manager"
"""
import ctypes, subprocess, sys

title = sys.argv[1]
found = subprocess.run(["xdotool", "search", "--sync", "--onlyvisible", "--name", "^%s$" % title],
                       check=True, stdout=subprocess.PIPE, universal_newlines=True)
window = int(found.stdout.split()[0])

x = ctypes.cdll.LoadLibrary("libX11.so.6")
x.XOpenDisplay.restype = ctypes.c_void_p
x.XDefaultRootWindow.argtypes = [ctypes.c_void_p]
x.XDefaultRootWindow.restype = ctypes.c_ulong
x.XInternAtom.argtypes = [ctypes.c_void_p, ctypes.c_char_p, ctypes.c_int]
x.XInternAtom.restype = ctypes.c_ulong
x.XChangeProperty.argtypes = [ctypes.c_void_p, ctypes.c_ulong, ctypes.c_ulong, ctypes.c_ulong,
                              ctypes.c_int, ctypes.c_int, ctypes.c_void_p, ctypes.c_int]
x.XCloseDisplay.argtypes = [ctypes.c_void_p]
XA_WINDOW, PROP_MODE_REPLACE = 33, 0
display = x.XOpenDisplay(None)
value = (ctypes.c_long * 1)(window)
x.XChangeProperty(display, x.XDefaultRootWindow(display), x.XInternAtom(display, b"_NET_ACTIVE_WINDOW", 0),
                  XA_WINDOW, 32, PROP_MODE_REPLACE, value, 1)
x.XCloseDisplay(display)
print(window, flush=True)
