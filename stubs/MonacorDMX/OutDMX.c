/* Stand-in for DMX120.dll and DMX60.dll, the native libraries of the Monacor/IMG Stageline DMX-120
 * and DMX-60 (plug-in 009); built once per model with -DDEVICE="DMX120" -DCHANNELS=120 or
 * -DDEVICE="DMX60" -DCHANNELS=64. A plain device: OutDMX sets one channel of the device's universe;
 * each time the last channel is written, the universe is put on the device's line, the file
 * $DMXSTUB_DIR/<DEVICE>.dmx. */
#include "dmxline.h"

static unsigned char universe[CHANNELS];

int OutDMX(unsigned char channel, unsigned char value)
{
	if (channel >= CHANNELS)
		return 0;
	universe[channel] = value;
	if (channel == CHANNELS - 1)
		dmxline_write(DEVICE, universe, CHANNELS);
	return 1;
}
