/* LD_PRELOAD shim (not a device stand-in) that lets Mono's System.IO.Ports.SerialPort open a
 * pseudo-terminal, such as one end of a socat pty pair that stands in for a USB serial adapter:
 * a pty has no modem lines and no serial driver, so the modem-line and serial-info ioctls that
 * SerialPort.Open issues fail there with ENOTTY/EINVAL. This shim lets just those succeed (modem
 * lines read as all off, serial info as zero); every other call goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int r;
	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && (errno == ENOTTY || errno == EINVAL)) {
		switch (request) {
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
	}
	return r;
}
