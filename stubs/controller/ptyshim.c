/*
 * Part of the controller stand-in: the virtual cable between the program and the stand-in.
 * Preloaded (LD_PRELOAD) into the program, it answers the modem-line ioctls TIOCMGET and
 * TIOCMSET that a pseudo-terminal refuses with ENOTTY, from a value kept per file descriptor,
 * so that Mono's SerialPort can open the stand-in's pty. Every other call passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define MAX_FD 1024
static int lines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rv;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rv = real_ioctl(fd, request, arg);
    if (rv < 0 && errno == ENOTTY && fd >= 0 && fd < MAX_FD && arg != 0) {
        if (request == TIOCMGET) {
            *(int *)arg = lines[fd];
            rv = 0;
        } else if (request == TIOCMSET) {
            lines[fd] = *(int *)arg;
            rv = 0;
        }
    }
    return rv;
}
