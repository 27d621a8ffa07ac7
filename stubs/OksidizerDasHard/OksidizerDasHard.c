/* Stand-in for OksidizerDasHard.dll, the native library of the Oksidizer USB2DMX interface
 * (plug-in 011). A plain device: OksidCommand accepts open, close, DMX-out-off and DMX-out; each
 * DMX-out frame is put on the device's line, the file $DMXSTUB_DIR/OksidizerDasHard.dmx. */
#include "dmxline.h"

enum { OPEN = 1, CLOSE = 2, DMXOUTOFF = 3, DMXOUT = 4 };
enum { OK = 1, ERROR_COMMAND = -1 };

static int opened;

int OksidCommand(int command, int parameter, const unsigned char *buffer)
{
	switch (command) {
	case OPEN:
		opened = 1;
		return OK;
	case CLOSE:
		if (!opened)
			return ERROR_COMMAND;
		opened = 0;
		return OK;
	case DMXOUTOFF:
		return opened ? OK : ERROR_COMMAND;
	case DMXOUT:
		if (!opened || !buffer || parameter < 0 || parameter > 512)
			return ERROR_COMMAND;
		dmxline_write("OksidizerDasHard", buffer, parameter);
		return OK;
	}
	return ERROR_COMMAND;
}
