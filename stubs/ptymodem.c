/*
 * Stand-in for a serial modem's line settings and control lines, loaded with LD_PRELOAD. A
 * pseudo-terminal has no RTS, DTR or CTS, so the modem-control ioctls fail on it ("Inappropriate
 * ioctl for device"), and it drops parity from its settings, so Mono's SerialPort, which checks
 * the settings it made, cannot open it at odd parity. This shim lets TIOCMGET, TIOCMSET, TIOCMBIS
 * and TIOCMBIC succeed where the real call fails, keeping the line states in one variable, and on
 * a pseudo-terminal sets the other settings without parity and reports back the parity asked for.
 * Build: gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int lines;
static tcflag_t parity[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET) *(int *)arg = lines;
        else if (request == TIOCMSET) lines = *(int *)arg;
        else if (request == TIOCMBIS) lines |= *(int *)arg;
        else lines &= ~*(int *)arg;
        return 0;
    }
    return result;
}

/* Unix98 pseudo-terminal slaves have majors 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fd >= 0 && fd < 1024 && fstat(fd, &st) == 0 && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int tcsetattr(int fd, int action, const struct termios *t)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    if (!real_tcsetattr) real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    if (!is_pty(fd)) return real_tcsetattr(fd, action, t);
    struct termios settings = *t;
    parity[fd] = t->c_cflag & (PARENB | PARODD);
    settings.c_cflag &= ~PARENB;
    return real_tcsetattr(fd, action, &settings);
}

int tcgetattr(int fd, struct termios *t)
{
    static int (*real_tcgetattr)(int, struct termios *);
    if (!real_tcgetattr) real_tcgetattr = (int (*)(int, struct termios *))dlsym(RTLD_NEXT, "tcgetattr");
    int result = real_tcgetattr(fd, t);
    if (result == 0 && is_pty(fd)) t->c_cflag |= parity[fd];
    return result;
}
