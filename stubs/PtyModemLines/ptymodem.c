/*
 * Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a real serial port, which a
 * Linux pseudo-terminal does not have. Mono's SerialPort.Open sets DTR and RTS through
 * ioctl(TIOCMGET/TIOCMSET) and fails with ENOTTY on a pty; loaded with LD_PRELOAD, this library
 * answers those requests for ttys that lack the lines (all lines up) and passes every other
 * ioctl through unchanged. Used only by the tests that talk to the bootloader stand-in.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY)
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
            return 0;
        }
        if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
            return 0;
    }
    return rc;
}
