/* Stand-in for mdmxsvr.dll, the native library of the MiniDMX serial interface (plug-in 010).
 * A plain device: MDMX_OpenSerialDevice accepts an existing port name and 256 or 512 channels,
 * MDMX_SetChannel sets one channel; each change puts the universe on the device's line, the file
 * $DMXSTUB_DIR/mdmxsvr.dmx. */
#include "dmxline.h"

enum { OK, ERROR_SERIALPORT, ERROR_DEVICENOTFOUND, ERROR_CREATETHREAD, ERROR_PARAMOUTOFRANGE };

static unsigned char universe[512];
static int channels; /* 0 while closed */
static int written;

int MDMX_OpenSerialDevice(const char *portname, int serialMode)
{
	if (!portname || access(portname, F_OK) != 0)
		return ERROR_SERIALPORT;
	if (serialMode != 0 && serialMode != 1)
		return ERROR_PARAMOUTOFRANGE;
	channels = serialMode ? 512 : 256;
	memset(universe, 0, sizeof(universe));
	return OK;
}

int MDMX_SetChannel(int channel, int value)
{
	if (!channels)
		return ERROR_DEVICENOTFOUND;
	if (channel < 0 || channel >= channels || value < 0 || value > 255)
		return ERROR_PARAMOUTOFRANGE;
	if (universe[channel] != value || !written) {
		universe[channel] = (unsigned char)value;
		dmxline_write("mdmxsvr", universe, channels);
		written = 1;
	}
	return OK;
}

int MDMX_Close(void)
{
	if (!channels)
		return ERROR_DEVICENOTFOUND;
	channels = 0;
	written = 0;
	return OK;
}
