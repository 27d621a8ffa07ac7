/* Shared helper of the native DMX device stand-ins in stubs/ (OpenDMXDLL, DMX510/DMX120/DMX60,
 * mdmxsvr, OksidizerDasHard, susbdmx, DasHard); it stands in for nothing itself.
 * The DMX line of a stand-in device is the file $DMXSTUB_DIR/<device>.dmx (default /tmp): the
 * frame a device puts out is written there whole (replaced by rename, so a reader never sees half
 * a frame), and a device that receives reads its input frame from there. */
#ifndef DMXLINE_H
#define DMXLINE_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static inline void dmxline_path(char *buf, size_t size, const char *device)
{
	const char *dir = getenv("DMXSTUB_DIR");
	snprintf(buf, size, "%s/%s.dmx", dir && *dir ? dir : "/tmp", device);
}

/* Puts a frame on the line. */
static inline void dmxline_write(const char *device, const unsigned char *data, int len)
{
	static int seq;
	char path[4096], tmp[4200];
	FILE *f;
	dmxline_path(path, sizeof(path), device);
	snprintf(tmp, sizeof(tmp), "%s.%d.%d.tmp", path, (int)getpid(), __sync_fetch_and_add(&seq, 1));
	if (!(f = fopen(tmp, "wb")))
		return;
	fwrite(data, 1, len, f);
	fclose(f);
	if (rename(tmp, path) != 0)
		unlink(tmp);
}

/* Reads the frame on the line into data; returns its length, or -1 when the line carries nothing. */
static inline int dmxline_read(const char *device, unsigned char *data, int max)
{
	char path[4096];
	FILE *f;
	int n;
	dmxline_path(path, sizeof(path), device);
	if (!(f = fopen(path, "rb")))
		return -1;
	n = (int)fread(data, 1, max, f);
	fclose(f);
	return n;
}
#endif
