/* Stand-in for the DasHard library (DasHard.dll) that drives the Soundlight USBDMX interface
 * (plug-in 012, SoundlightDasHardWrapper). A plain device: DasHardCommand accepts open (answers 11,
 * a USBDMX2), close, DMX-out-off, DMX-out and the off/on command; each DMX-out frame is put on the
 * device's line, the file $DMXSTUB_DIR/DasHard.dmx. */
#include "dmxline.h"

enum { OPEN = 1, CLOSE = 2, DMXOUTOFF = 3, DMXOUT = 4, DMXOUTOFFON = 5 };

static int opened;

int DasHardCommand(int command, int parameter, const unsigned char *bloc)
{
	if (command == OPEN) {
		opened = 1;
		return 11;
	}
	if (!opened)
		return -2;
	switch (command) {
	case CLOSE:
		opened = 0;
		return 1;
	case DMXOUTOFF:
	case DMXOUTOFFON:
		return 1;
	case DMXOUT:
		if (!bloc || parameter < 0 || parameter > 512)
			return -1;
		dmxline_write("DasHard", bloc, parameter);
		return 1;
	}
	return -1;
}
