/* Stand-in for a real serial port's modem-control lines: an LD_PRELOAD shim so Mono's SerialPort
 * works on a pseudo-terminal. A pty has no RTS/DTR lines, so the modem-control ioctls fail with
 * ENOTTY/EINVAL; this shim lets them succeed (lines read as clear) and passes every other call on. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result < 0 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET || request == TIOCMGET)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}

/* A pty keeps no parity bit: glibc reports EINVAL when the kernel drops PARENB (as on a reopened
 * pty), so the settings are applied again without parity. */
int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios without_parity;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    result = real_tcsetattr(fd, optional_actions, termios_p);
    if (result < 0 && errno == EINVAL && (termios_p->c_cflag & PARENB)) {
        without_parity = *termios_p;
        without_parity.c_cflag &= ~(PARENB | PARODD);
        result = real_tcsetattr(fd, optional_actions, &without_parity);
    }
    return result;
}
