/* Stand-in for a USB serial adapter's driver, preloaded into the program: a pty answers ENOTTY to
 * the modem-line and serial_struct requests that Mono's SerialPort makes on every open, at 500000
 * baud and for the DTR/RTS reset pulse, so this answers them as a driver would: the lines read as
 * clear, serial_struct reads as zeroed, and the setters succeed. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = 0;
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
    case TIOCSSERIAL:
        return 0;
    }
    return result;
}
