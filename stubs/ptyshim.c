/*
 * Stand-in for the two things a pseudo-terminal lacks and Mono's SerialPort asks of a port,
 * loaded with LD_PRELOAD (see README): the modem lines (TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC fail with ENOTTY; here they succeed, TIOCMGET reporting no lines) and the parity
 * bit (tcsetattr fails with EINVAL; here it is tried once more without the parity bits).
 * Everything else passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios_p)
{
	static int (*real_tcsetattr)(int, int, const struct termios *);
	struct termios without_parity;
	int result;

	if (!real_tcsetattr)
		real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	result = real_tcsetattr(fd, actions, termios_p);
	if (result == -1 && errno == EINVAL) {
		without_parity = *termios_p;
		without_parity.c_cflag &= ~(PARENB | PARODD | CMSPAR);
		result = real_tcsetattr(fd, actions, &without_parity);
	}
	return result;
}
