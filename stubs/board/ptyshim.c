/*
 * Stand-in helper for the board stand-in (board.py), not part of Calriro: an LD_PRELOAD library
 * that lets Mono's SerialPort open a pseudo-terminal. Mono sets DTR/RTS through the modem-line
 * ioctls, which a pty refuses; when the real call fails, this one reports success instead.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);

    int result = real_ioctl(fd, request, argument);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && argument)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
