/* Stand-in for a serial cable's modem lines (LD_PRELOAD): Mono's SerialPort sets DTR/RTS with
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a pseudo-terminal refuses with ENOTTY. Only where the
 * real ioctl fails so, these requests are answered from a remembered set of lines. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int s_lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int ret = real_ioctl(fd, request, arg);
    if (ret != -1 || errno != ENOTTY)
        return ret;

    int *lines = arg;
    switch (request) {
    case TIOCMGET: *lines = s_lines; return 0;
    case TIOCMSET: s_lines = *lines; return 0;
    case TIOCMBIS: s_lines |= *lines; return 0;
    case TIOCMBIC: s_lines &= ~*lines; return 0;
    }
    return ret;
}
