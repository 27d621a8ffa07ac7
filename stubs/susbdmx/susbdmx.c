/* Stand-in for susbdmx.dll, the native library of the Soundlight USBDMX-ONE (plug-in 012). A plain
 * device: one interface at index 0 with the serial "SLONE0001". susbdmx_tx puts the sent slots
 * (without the start byte) on the device's line, the file $DMXSTUB_DIR/susbdmx.dmx, and when asked
 * to block returns after the frame's time on the line; susbdmx_rx
 * receives the frame found on that line (start byte 0). */
#include "dmxline.h"

#define HANDLE 1
#define SERIAL "SLONE0001"

int susbdmx_open(short index, int *handle)
{
	if (index != 0)
		return 0;
	*handle = HANDLE;
	return 1;
}

int susbdmx_close(int handle)
{
	return handle == HANDLE;
}

/* The serial comes as UTF-16LE: one character in every second byte. */
int susbdmx_serial_get(int handle, unsigned char *serial, short size)
{
	int i;
	if (handle != HANDLE || size < 0)
		return 0;
	memset(serial, 0, size);
	for (i = 0; i < (int)strlen(SERIAL) && 2 * i < size; i++)
		serial[2 * i] = SERIAL[i];
	return 1;
}

int susbdmx_tx(int handle, unsigned char universe, short numslots, const unsigned char *buffer, unsigned char config,
	       float time, float time_break, float time_mab, short *ptimestamp, unsigned char *pstatus)
{
	if (handle != HANDLE || universe != 0 || numslots < 1 || numslots > 513 || !buffer)
		return 0;
	dmxline_write("susbdmx", buffer + 1, numslots - 1);
	if (config & 2) /* blocking: returns once the frame is out, 44 us per slot */
		usleep(numslots * 44);
	*ptimestamp = 0;
	*pstatus = 0;
	return 1;
}

int susbdmx_rx(int handle, unsigned char universe, short slots_set, unsigned char *buffer, float timeout,
	       float timeout_rx, unsigned char *pslots_get, short *ptimestamp, unsigned char *pstatus)
{
	int n;
	if (handle != HANDLE || universe != 0 || slots_set < 1 || slots_set > 513 || !buffer)
		return 0;
	*ptimestamp = 0;
	n = dmxline_read("susbdmx", buffer + 1, slots_set - 1);
	if (n < 0) {
		*pslots_get = 0;
		*pstatus = 32; /* nothing on the line: receive timeout */
		return 1;
	}
	buffer[0] = 0;
	*pslots_get = (unsigned char)(n + 1);
	*pstatus = 0;
	return 1;
}
