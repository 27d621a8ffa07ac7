/* Stand-in for DMX510.dll, the native library of the Monacor/IMG Stageline DMX-510USB (plug-in
 * 009). A plain device: SetLevel puts channels 0..high on the device's line, the file
 * $DMXSTUB_DIR/DMX510.dmx. */
#include "dmxline.h"

const char *GetDMXInterface(void)
{
	return strdup("DMX-510USB"); /* the caller frees the returned string */
}

int GetMaxChannels(void)
{
	return 510;
}

int SetLevel(const unsigned char *levels, int high)
{
	if (!levels || high < 0 || high >= 510)
		return 0;
	dmxline_write("DMX510", levels, high + 1);
	return 1;
}
