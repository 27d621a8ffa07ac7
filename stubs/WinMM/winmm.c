/* Stand-in for the MIDI part of Windows' winmm.dll, as NAudio's MidiIn/MidiOut call it (a device: the
 * computer's MIDI ports). It offers one input port and one output port. A started input port reads the
 * messages it "receives" from the file $DMXSTUB_DIR/MIDI.in (default /tmp; moved in whole): each line holds one short
 * message as hex bytes ("90 3C 7F"); the file is taken away when read, and each message is handed to the
 * port's callback as MIM_DATA. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MIM_OPEN 0x3C1
#define MIM_CLOSE 0x3C2
#define MIM_DATA 0x3C3

typedef void (*midi_callback)(void *handle, int msg, void *instance, void *param1, void *param2);

typedef struct { uint16_t mid, pid; uint32_t version; char name[32]; int32_t support; } midi_in_caps;
typedef struct { int16_t mid, pid; int32_t version; char name[32]; int16_t technology, voices, notes; uint16_t channels; uint32_t support; } midi_out_caps;

typedef struct {
    midi_callback callback;
    void *instance;
    volatile int started, open;
    pthread_t thread;
} midi_in;

static void line_path(char *path, size_t n)
{
    const char *dir = getenv("DMXSTUB_DIR");
    snprintf(path, n, "%s/MIDI.in", dir && *dir ? dir : "/tmp");
}

static void *reader(void *arg)
{
    midi_in *in = arg;
    char path[4096], taken[4200], line[256];
    line_path(path, sizeof path);
    snprintf(taken, sizeof taken, "%s.%p", path, (void *)in);
    while (in->open) {
        if (in->started && rename(path, taken) == 0) {
            FILE *f = fopen(taken, "r");
            while (f && fgets(line, sizeof line, f)) {
                unsigned b[3] = { 0, 0, 0 };
                int n = sscanf(line, "%x %x %x", &b[0], &b[1], &b[2]);
                if (n > 0 && in->callback)
                    in->callback(in, MIM_DATA, in->instance, (void *)(uintptr_t)(b[0] | b[1] << 8 | b[2] << 16), 0);
            }
            if (f)
                fclose(f);
            unlink(taken);
        }
        usleep(20000);
    }
    return NULL;
}

int midiInGetNumDevs(void) { return 1; }
int midiOutGetNumDevs(void) { return 1; }

int midiInGetDevCaps(intptr_t id, midi_in_caps *caps, int size)
{
    if (id != 0 || size < (int)sizeof *caps)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, sizeof *caps);
    strcpy(caps->name, "MIDI In (stand-in)");
    return MMSYSERR_NOERROR;
}

int midiOutGetDevCaps(intptr_t id, midi_out_caps *caps, int size)
{
    if (id != 0 || size < (int)sizeof *caps)
        return MMSYSERR_BADDEVICEID;
    memset(caps, 0, sizeof *caps);
    strcpy(caps->name, "MIDI Out (stand-in)");
    caps->channels = 0xFFFF;
    return MMSYSERR_NOERROR;
}

int midiInOpen(void **handle, intptr_t id, midi_callback callback, void *instance, int flags)
{
    (void)flags;
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    midi_in *in = calloc(1, sizeof *in);
    in->callback = callback;
    in->instance = instance;
    in->open = 1;
    pthread_create(&in->thread, NULL, reader, in);
    *handle = in;
    if (callback)
        callback(in, MIM_OPEN, instance, 0, 0);
    return MMSYSERR_NOERROR;
}

int midiInStart(void *handle) { ((midi_in *)handle)->started = 1; return MMSYSERR_NOERROR; }
int midiInStop(void *handle) { ((midi_in *)handle)->started = 0; return MMSYSERR_NOERROR; }
int midiInReset(void *handle) { ((midi_in *)handle)->started = 0; return MMSYSERR_NOERROR; }

int midiInClose(void *handle)
{
    midi_in *in = handle;
    in->started = 0;
    in->open = 0;
    pthread_join(in->thread, NULL);
    if (in->callback)
        in->callback(in, MIM_CLOSE, in->instance, 0, 0);
    free(in);
    return MMSYSERR_NOERROR;
}
