/* Stand-in for a real serial port's modem-control lines, for Mono's SerialPort on a Linux pty
   (e.g. one end of `socat pty,raw,echo=0,link=COM9 ...`). Mono sets DTR/RTS with ioctls that a
   pty refuses, so SerialPort.Open() fails; preloaded (LD_PRELOAD=stubs/bin/libptyserial.so),
   this library lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed on a terminal that refuses them
   (no line is set, TIOCMGET reports none). Every other call goes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg != NULL)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}
