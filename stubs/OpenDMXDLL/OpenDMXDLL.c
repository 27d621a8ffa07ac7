/* Stand-in for OpenDMXDLL.dll, the native library of the Enttec Open DMX USB (plug-in 007). A plain
 * device with one handle (0) and a 513-byte out-universe whose byte 0 is not sent. While sending,
 * it puts channels 1..max on the device's line, the file $DMXSTUB_DIR/OpenDMXDLL.dmx, at the
 * refresh rate; while receiving, it reads that line every 25 ms into the caller's 513-byte
 * in-universe and calls the callback for each changed channel. */
#include <pthread.h>
#include "dmxline.h"

typedef void (*changed_channel)(int channel, unsigned char value);

static unsigned char out[513];
static int opened, max_channel = 512, rate = 44;
static pthread_t sender, receiver;
static volatile int sending, receiving;
static unsigned char *in_universe;
static changed_channel changed;

static void *send_loop(void *arg)
{
	while (sending) {
		dmxline_write("OpenDMXDLL", out + 1, max_channel);
		usleep(1000000 / rate);
	}
	return NULL;
}

static void *receive_loop(void *arg)
{
	unsigned char frame[512];
	int i, n;
	while (receiving) {
		n = dmxline_read("OpenDMXDLL", frame, 512);
		for (i = 0; i < n && receiving; i++)
			if (in_universe[i + 1] != frame[i]) {
				in_universe[i + 1] = frame[i];
				changed(i + 1, frame[i]);
			}
		usleep(25000);
	}
	return NULL;
}

int ODMX_Open(void)
{
	if (opened)
		return -1;
	opened = 1;
	memset(out, 0, sizeof(out));
	return 0;
}

unsigned char *ODMX_GetDmxOutUniverse(int handle)
{
	return handle == 0 && opened ? out : NULL;
}

int ODMX_StartSending(int handle)
{
	if (handle != 0 || !opened)
		return -1;
	if (!sending) {
		sending = 1;
		pthread_create(&sender, NULL, send_loop, NULL);
	}
	return 0;
}

void ODMX_StopSending(int handle)
{
	if (handle == 0 && sending) {
		sending = 0;
		pthread_join(sender, NULL);
	}
}

int ODMX_StartReceiving(int handle, unsigned char *dmxInUniverse, changed_channel callback)
{
	if (handle != 0 || !opened || !dmxInUniverse || !callback)
		return -1;
	if (!receiving) {
		in_universe = dmxInUniverse;
		changed = callback;
		receiving = 1;
		pthread_create(&receiver, NULL, receive_loop, NULL);
	}
	return 0;
}

/* Returns once the receiving thread has ended, so the in-universe is no longer touched. */
void ODMX_StopReceiving(int handle)
{
	if (handle == 0 && receiving) {
		receiving = 0;
		pthread_join(receiver, NULL);
	}
}

void ODMX_SetRefreshRate(int handle, int refreshRate)
{
	if (refreshRate >= 1 && refreshRate <= 44)
		rate = refreshRate;
}

void ODMX_SetMaxTransmitChannel(int handle, int channel)
{
	if (channel >= 1 && channel <= 512)
		max_channel = channel;
}

void ODMX_Close(int handle)
{
	if (handle != 0 || !opened)
		return;
	ODMX_StopSending(handle);
	ODMX_StopReceiving(handle);
	opened = 0;
}
