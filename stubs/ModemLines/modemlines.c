/*
 * Stand-in for the modem-control lines of a serial cable, preloaded with LD_PRELOAD into the
 * process that uses the SDK. A pseudo-terminal has no modem-control lines, so the kernel refuses
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on it, and System.IO.Ports fails when
 * RS232/Helper.Write sets RtsEnable and DtrEnable. On a pty this file answers them as a line with
 * its signals up; every other ioctl, and these four on anything else, goes on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Unix98 pty slaves use majors 136 to 143. */
static int is_pty(int fd)
{
	struct stat st;
	return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) &&
		major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, ...);
	va_list args;
	void *arg;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!next)
		next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) &&
		is_pty(fd)) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_LE | TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_CAR | TIOCM_DSR;
		return 0;
	}
	return next(fd, request, arg);
}
