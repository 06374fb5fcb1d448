/* Stands in for a serial port's modem-control and baud-divisor ioctls, so that Mono's SerialPort can open a
   pseudo-terminal (socat pty pair) in place of the lighting controller's serial port. Mono's native serial code
   (libMonoPosixHelper: open_serial, set_attributes, set_signal) calls TIOCMGET, TIOCMSET and, for a baud rate that is
   not a standard one (256000), TIOCGSERIAL/TIOCSSERIAL; a pty refuses them with ENOTTY. Loaded with LD_PRELOAD, this
   library answers those four with success on a tty and leaves every other ioctl alone.
   Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    static int lines = TIOCM_DTR | TIOCM_RTS;
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r != -1 || errno != ENOTTY)
        return r;
    if (isatty(fd)) {
        switch (req) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCGSERIAL: memset(arg, 0, sizeof(struct serial_struct)); return 0;
        case TIOCSSERIAL: return 0;
        }
    }
    errno = ENOTTY;
    return r;
}
