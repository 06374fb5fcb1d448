/* Stands in for a serial port's modem-control and baud-divisor ioctls, so that Mono's SerialPort can open a
   pseudo-terminal (socat pty pair) in place of the lighting controller's serial port. Mono's native serial code
   (libMonoPosixHelper: open_serial, set_attributes, set_signal) calls TIOCMGET, TIOCMSET and, for a baud rate that is
   not a standard one (256000), TIOCGSERIAL/TIOCSSERIAL; a pty refuses them with ENOTTY. Loaded with LD_PRELOAD, this
   library answers those four with success on a tty and leaves every other ioctl alone.
   It also stands in for the port's output flush (tcflush TCOFLUSH, SerialPort.DiscardOutBuffer): on the controller's
   real port a Write returns once its bytes are sent, so a flush after it has nothing left to discard; on a pty the
   written bytes wait until socat reads them, and a flush would throw them away. An output flush on a pty therefore
   leaves the bytes already written; an input flush goes through.
   Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <termios.h>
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

int tcflush(int fd, int queue)
{
    static int (*real)(int, int);
    if (!real)
        real = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    char *name = isatty(fd) ? ttyname(fd) : NULL;
    if (name && strncmp(name, "/dev/pts/", 9) == 0) {
        if (queue == TCOFLUSH)
            return 0;
        if (queue == TCIOFLUSH)
            queue = TCIFLUSH;
    }
    return real(fd, queue);
}
