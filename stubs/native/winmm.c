/*
 * Stand-in for Windows' winmm.dll and the sound card behind it, built as libwinmm.so. Only the
 * functions Coral imports: the mixer (one wave-in destination whose MUX picks the microphone or
 * the line input, each with a volume fader), wave-in format checks (waveInOpen/waveInClose), and
 * mciSendStringW/mciGetErrorStringW (Mono binds a CharSet.Unicode import to the W export, UTF-16
 * strings). MCI devices: "open new type waveaudio" records silence for as long as it is in the
 * recording state and "save" writes it as a PCM WAV of that length; a WAV or MP3 file opened by
 * name plays on a clock, its length read from the file. Structures are laid out as Mono marshals
 * Coral's declarations of them.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALFLAG 10
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025

#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_BAD_INTEGER 274
#define MCIERR_FILE_NOT_FOUND 275
#define MCIERR_NONAPPLICABLE_FUNCTION 278
#define MCIERR_FILE_NOT_SAVED 286
#define MCIERR_DUPLICATE_ALIAS 289
#define MCIERR_INVALID_FILE 296
#define MCIERR_MISSING_PARAMETER 273

/* ---- structures, as marshalled ---- */

#pragma pack(push, 2)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct { /* sequential, natural alignment (dwUser is pointer-sized) */
    uint32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    void *dwUser;
    int32_t dwComponentType;
    uint32_t cChannels, cConnections, cControls;
    char szShortName[16], szName[64];
    uint32_t dwType, dwDeviceID;
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
} MIXERLINE;

#pragma pack(push, 1)
typedef struct { /* explicit offsets: names at 20 and 36, bounds at 100, metrics at 124 */
    uint32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    char szShortName[16], szName[64];
    uint32_t dwMinimum, dwMaximum, dwBoundsReserved[4];
    uint32_t cSteps, cbCustomData, dwMetricsReserved[4];
} MIXERCONTROL;

typedef struct { /* explicit offsets: pamxctrl at 20 */
    uint32_t cbStruct, dwLineID, dwControlID, cControls, cbmxctrl;
    void *pamxctrl;
} MIXERLINECONTROLS;

typedef struct { /* explicit offsets: cMultipleItems (or hwndOwner) at 12, paDetails at 20 */
    uint32_t cbStruct, dwControlID, cChannels, cMultipleItems, cbDetails;
    void *paDetails;
} MIXERCONTROLDETAILS;

typedef struct {
    uint32_t dwParam1, dwParam2;
    char szName[64];
} MIXERCONTROLDETAILS_LISTTEXT;
#pragma pack(pop)

/* ---- the sound card: one recording destination with two sources ---- */

#define DST_WAVEIN 7
#define SRC_LINE 0x1002
#define SRC_MICROPHONE 0x1003
#define CT_MUX 0x70010001u
#define CT_VOLUME 0x50030001u
#define MIXER_HANDLE ((intptr_t)0x4d31)
#define WAVEIN_HANDLE ((intptr_t)0x5731)

typedef struct {
    uint32_t lineID, source, cChannels, cControls, cConnections, componentType, fdwLine;
    const char *shortName, *name;
} LINE;

static const LINE lines[] = {
    {0x00000000, 0, 2, 1, 2, DST_WAVEIN, 0x00000001, "Recording", "Recording Control"},
    {0x00010000, 0, 1, 1, 0, SRC_MICROPHONE, 0x80000001, "Mic", "Microphone"},
    {0x00010001, 1, 2, 1, 0, SRC_LINE, 0x80000001, "Line", "Line In"},
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t volume[3][2] = {{0, 0}, {32768, 32768}, {32768, 32768}}; /* per line, per channel */
static uint32_t muxSelection[2] = {1, 0};                                /* microphone selected */
static int waveInOpenCount;

static void fillLine(MIXERLINE *pmxl, const LINE *l)
{
    uint32_t cb = pmxl->cbStruct;
    memset(pmxl, 0, sizeof(*pmxl));
    pmxl->cbStruct = cb;
    pmxl->dwDestination = 0;
    pmxl->dwSource = l->source;
    pmxl->dwLineID = l->lineID;
    pmxl->fdwLine = l->fdwLine;
    pmxl->dwComponentType = (int32_t)l->componentType;
    pmxl->cChannels = l->cChannels;
    pmxl->cConnections = l->cConnections;
    pmxl->cControls = l->cControls;
    snprintf(pmxl->szShortName, sizeof pmxl->szShortName, "%s", l->shortName);
    snprintf(pmxl->szName, sizeof pmxl->szName, "%s", l->name);
    pmxl->dwType = 2; /* MIXERLINE_TARGETTYPE_WAVEIN */
    snprintf(pmxl->szPname, sizeof pmxl->szPname, "Coral stand-in sound card");
}

static int isFormatSupported(const WAVEFORMATEX *f)
{
    static const uint32_t rates[] = {8000, 11025, 16000, 22050, 32000, 44100, 48000};
    int rateOk = 0;
    for (size_t i = 0; i < sizeof rates / sizeof rates[0]; i++)
        rateOk |= f->nSamplesPerSec == rates[i];
    return f->wFormatTag == 1 && (f->nChannels == 1 || f->nChannels == 2) &&
           (f->wBitsPerSample == 8 || f->wBitsPerSample == 16) && rateOk &&
           f->nBlockAlign == f->nChannels * f->wBitsPerSample / 8 &&
           f->nAvgBytesPerSec == f->nSamplesPerSec * f->nBlockAlign;
}

int waveInOpen(intptr_t *phwi, int uDeviceID, const WAVEFORMATEX *pwfx, void *dwCallback, void *dwInstance, int fdwOpen)
{
    if (phwi)
        *phwi = 0;
    if (uDeviceID != -1 && uDeviceID != 0)
        return MMSYSERR_BADDEVICEID;
    if (!pwfx || !isFormatSupported(pwfx))
        return WAVERR_BADFORMAT;
    if (fdwOpen & 0x1) /* WAVE_FORMAT_QUERY */
        return MMSYSERR_NOERROR;
    pthread_mutex_lock(&lock);
    waveInOpenCount++;
    pthread_mutex_unlock(&lock);
    *phwi = WAVEIN_HANDLE;
    return MMSYSERR_NOERROR;
}

int waveInClose(intptr_t hwi)
{
    if (hwi != WAVEIN_HANDLE)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    if (waveInOpenCount > 0)
        waveInOpenCount--;
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

int mixerOpen(intptr_t *phmx, int uMxId, void *dwCallback, void *dwInstance, uint32_t fdwOpen)
{
    *phmx = 0;
    if ((fdwOpen & 0xF0000000u) == 0xA0000000u) { /* MIXER_OBJECTF_HWAVEIN */
        if ((intptr_t)uMxId != WAVEIN_HANDLE)
            return MMSYSERR_INVALHANDLE;
    } else if (fdwOpen == 0 || (fdwOpen & 0xF0000000u) == 0x00000000u) {
        if (uMxId != 0)
            return MMSYSERR_BADDEVICEID;
    } else if (uMxId != 0)
        return MMSYSERR_BADDEVICEID;
    *phmx = MIXER_HANDLE;
    return MMSYSERR_NOERROR;
}

int mixerClose(intptr_t hmx)
{
    return hmx == MIXER_HANDLE ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

int mixerGetID(intptr_t hmxobj, int *puMxId, int fdwId)
{
    if (hmxobj != MIXER_HANDLE && hmxobj != WAVEIN_HANDLE)
        return MMSYSERR_INVALHANDLE;
    *puMxId = 0;
    return MMSYSERR_NOERROR;
}

int mixerGetLineInfo(intptr_t hmxobj, MIXERLINE *pmxl, uint32_t fdwInfo)
{
    if (hmxobj != MIXER_HANDLE)
        return MMSYSERR_INVALHANDLE;
    switch (fdwInfo & 0x0F) {
    case 0: /* DESTINATION */
        if (pmxl->dwDestination != 0)
            return MIXERR_INVALLINE;
        fillLine(pmxl, &lines[0]);
        return MMSYSERR_NOERROR;
    case 1: /* SOURCE */
        if (pmxl->dwDestination != 0 || pmxl->dwSource >= lines[0].cConnections)
            return MIXERR_INVALLINE;
        fillLine(pmxl, &lines[1 + pmxl->dwSource]);
        return MMSYSERR_NOERROR;
    case 2: /* LINEID */
        for (int i = 0; i < 3; i++)
            if (lines[i].lineID == pmxl->dwLineID) {
                fillLine(pmxl, &lines[i]);
                return MMSYSERR_NOERROR;
            }
        return MIXERR_INVALLINE;
    case 3: /* COMPONENTTYPE */
        for (int i = 0; i < 3; i++)
            if ((int32_t)lines[i].componentType == pmxl->dwComponentType) {
                fillLine(pmxl, &lines[i]);
                return MMSYSERR_NOERROR;
            }
        return MIXERR_INVALLINE;
    }
    return MMSYSERR_INVALFLAG;
}

/* Control ids: 1 the destination's MUX, 2 and 3 the sources' volume faders. */
static void fillControl(MIXERCONTROL *c, uint32_t id)
{
    memset(c, 0, sizeof(*c));
    c->cbStruct = sizeof(*c);
    c->dwControlID = id;
    if (id == 1) {
        c->dwControlType = CT_MUX;
        c->fdwControl = 0x3; /* UNIFORM | MULTIPLE */
        c->cMultipleItems = 2;
        strcpy(c->szShortName, "Mux");
        strcpy(c->szName, "Recording Source");
        c->dwMaximum = 1;
        c->cSteps = 2;
    } else {
        c->dwControlType = CT_VOLUME;
        strcpy(c->szShortName, "Volume");
        strcpy(c->szName, id == 2 ? "Microphone Volume" : "Line In Volume");
        c->dwMaximum = 65535;
        c->cSteps = 65535;
    }
}

int mixerGetLineControls(intptr_t hmxobj, MIXERLINECONTROLS *pmxlc, uint32_t fdwControls)
{
    if (hmxobj != MIXER_HANDLE)
        return MMSYSERR_INVALHANDLE;
    if ((fdwControls & 0x0F) != 0) /* only MIXER_GETLINECONTROLSF_ALL */
        return MMSYSERR_INVALFLAG;
    for (uint32_t i = 0; i < 3; i++) {
        if (lines[i].lineID != pmxlc->dwLineID)
            continue;
        if (pmxlc->cControls < lines[i].cControls || pmxlc->cbmxctrl < sizeof(MIXERCONTROL) || !pmxlc->pamxctrl)
            return MMSYSERR_INVALPARAM;
        fillControl((MIXERCONTROL *)pmxlc->pamxctrl, i + 1);
        return MMSYSERR_NOERROR;
    }
    return MIXERR_INVALLINE;
}

static int controlDetails(intptr_t hmxobj, MIXERCONTROLDETAILS *d, uint32_t fdw, int set)
{
    if (hmxobj != MIXER_HANDLE)
        return MMSYSERR_INVALHANDLE;
    if (d->dwControlID < 1 || d->dwControlID > 3)
        return MIXERR_INVALCONTROL;
    if (!d->paDetails)
        return MMSYSERR_INVALPARAM;
    int what = fdw & 0x0F; /* 0 VALUE, 1 LISTTEXT */
    pthread_mutex_lock(&lock);
    int rc = MMSYSERR_NOERROR;
    if (d->dwControlID == 1) {
        if (d->cMultipleItems != 2)
            rc = MMSYSERR_INVALPARAM;
        else if (what == 1 && !set) {
            MIXERCONTROLDETAILS_LISTTEXT *t = d->paDetails;
            for (int i = 0; i < 2; i++) {
                memset(&t[i], 0, sizeof t[i]);
                t[i].dwParam1 = lines[1 + i].lineID;
                t[i].dwParam2 = lines[1 + i].componentType;
                snprintf(t[i].szName, sizeof t[i].szName, "%s", lines[1 + i].name);
            }
        } else if (what == 0) {
            uint32_t *v = d->paDetails;
            if (set) {
                if (v[0] + v[1] != 1) /* a MUX has exactly one selected input */
                    rc = MMSYSERR_INVALPARAM;
                else
                    muxSelection[0] = v[0], muxSelection[1] = v[1];
            } else
                v[0] = muxSelection[0], v[1] = muxSelection[1];
        } else
            rc = MMSYSERR_INVALFLAG;
    } else {
        uint32_t channels = d->cChannels == 0 ? 1 : d->cChannels;
        uint32_t *v = d->paDetails, line = d->dwControlID - 1;
        if (what != 0 || channels > lines[line].cChannels)
            rc = what != 0 ? MMSYSERR_INVALFLAG : MMSYSERR_INVALPARAM;
        else
            for (uint32_t i = 0; i < channels; i++) {
                if (set && v[i] > 65535)
                    rc = MMSYSERR_INVALPARAM;
                else if (set)
                    volume[line][i] = v[i];
                else
                    v[i] = volume[line][i];
            }
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

int mixerGetControlDetails(intptr_t hmxobj, MIXERCONTROLDETAILS *pmxcd, uint32_t fdwDetails)
{
    return controlDetails(hmxobj, pmxcd, fdwDetails, 0);
}

int mixerSetControlDetails(intptr_t hmxobj, MIXERCONTROLDETAILS *pmxcd, uint32_t fdwDetails)
{
    return controlDetails(hmxobj, pmxcd, fdwDetails, 1);
}

/* ---- MCI ---- */

enum { ST_STOPPED, ST_PLAYING, ST_RECORDING, ST_PAUSED };

typedef struct {
    int used, recorder, state, pausedFrom;
    char alias[64];
    uint32_t channels, bits, rate;
    double lengthMs, positionMs, since; /* since: clock time the current play or record run began */
} DEVICE;

#define MAX_DEVICES 16
static DEVICE devices[MAX_DEVICES];

static double nowMs(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

/* Brings a device's clock up to now: recording grows the length, playing moves the position. */
static void advance(DEVICE *d)
{
    double t = nowMs();
    if (d->state == ST_RECORDING) {
        d->lengthMs += t - d->since;
        d->positionMs = d->lengthMs;
    } else if (d->state == ST_PLAYING) {
        d->positionMs += t - d->since;
        if (d->positionMs >= d->lengthMs) {
            d->positionMs = d->lengthMs;
            d->state = ST_STOPPED;
        }
    }
    d->since = t;
}

static uint32_t rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static unsigned char *readFile(const char *path, long *size)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *buf = malloc(*size + 1);
    if (buf && fread(buf, 1, *size, f) != (size_t)*size) {
        free(buf);
        buf = NULL;
    }
    fclose(f);
    return buf;
}

/* Length of a PCM WAV from its fmt and data chunks, or -1. */
static double wavLengthMs(const unsigned char *b, long n)
{
    if (n < 12 || memcmp(b, "RIFF", 4) || memcmp(b + 8, "WAVE", 4))
        return -1;
    uint32_t avg = 0;
    for (long p = 12; p + 8 <= n;) {
        uint32_t size = rd32(b + p + 4);
        if (!memcmp(b + p, "fmt ", 4) && p + 16 <= n)
            avg = rd32(b + p + 8 + 8);
        else if (!memcmp(b + p, "data", 4) && avg) {
            if (size > (uint32_t)(n - p - 8))
                size = (uint32_t)(n - p - 8);
            return size * 1000.0 / avg;
        }
        p += 8 + size + (size & 1);
    }
    return -1;
}

/* Length of an MP3 as the sum of its frames' durations (after an ID3v2 tag), or -1. */
static double mp3LengthMs(const unsigned char *b, long n)
{
    static const int br[2][3][16] = {
        {{0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448, 0},
         {0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384, 0},
         {0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0}},
        {{0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256, 0},
         {0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0},
         {0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0}}};
    static const int sr[3] = {44100, 48000, 32000};
    long p = 0;
    if (n >= 10 && !memcmp(b, "ID3", 3))
        p = 10 + ((b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f));
    double ms = 0;
    int frames = 0;
    while (p + 4 <= n) {
        uint32_t h = (uint32_t)b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3];
        int version = (h >> 19) & 3, layer = (h >> 17) & 3, bri = (h >> 12) & 15, sri = (h >> 10) & 3;
        if ((h & 0xFFE00000u) != 0xFFE00000u || version == 1 || layer == 0 || bri == 0 || bri == 15 || sri == 3) {
            p++;
            continue;
        }
        int mpeg1 = version == 3, l = 3 - layer; /* l: 0 layer I, 1 II, 2 III */
        int rate = sr[sri] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
        int bitrate = br[mpeg1 ? 0 : 1][l] [bri] * 1000, pad = (h >> 9) & 1;
        int samples = l == 0 ? 384 : (l == 1 || mpeg1) ? 1152 : 576;
        long len = l == 0 ? (12L * bitrate / rate + pad) * 4 : (long)samples / 8 * bitrate / rate + pad;
        if (len < 4)
            break;
        ms += samples * 1000.0 / rate;
        frames++;
        p += len;
    }
    return frames ? ms : -1;
}

static DEVICE *findDevice(const char *alias)
{
    for (int i = 0; i < MAX_DEVICES; i++)
        if (devices[i].used && !strcasecmp(devices[i].alias, alias))
            return &devices[i];
    return NULL;
}

/* Splits the command into words; a double-quoted word keeps its spaces. */
static int split(char *s, char **words, int max)
{
    int n = 0;
    while (*s && n < max) {
        while (isspace((unsigned char)*s))
            s++;
        if (!*s)
            break;
        if (*s == '"') {
            words[n++] = ++s;
            while (*s && *s != '"')
                s++;
        } else {
            words[n++] = s;
            while (*s && !isspace((unsigned char)*s))
                s++;
        }
        if (*s)
            *s++ = 0;
    }
    return n;
}

static int writeSilentWav(const DEVICE *d, const char *path)
{
    uint32_t align = d->channels * d->bits / 8, avg = d->rate * align;
    uint32_t size = (uint32_t)(d->lengthMs * d->rate / 1000.0) * align;
    FILE *f = fopen(path, "wb");
    if (!f)
        return MCIERR_FILE_NOT_SAVED;
    unsigned char h[44];
    memcpy(h, "RIFF", 4);
    uint32_t v[] = {36 + size};
    memcpy(h + 4, v, 4);
    memcpy(h + 8, "WAVEfmt ", 8);
    uint32_t fmt[] = {16, 1 | d->channels << 16, d->rate, avg, align | d->bits << 16};
    memcpy(h + 16, fmt, 20);
    memcpy(h + 36, "data", 4);
    memcpy(h + 40, &size, 4);
    int rc = fwrite(h, 1, 44, f) == 44 ? 0 : MCIERR_FILE_NOT_SAVED;
    unsigned char silence[4096];
    memset(silence, d->bits == 8 ? 0x80 : 0, sizeof silence);
    for (uint32_t left = size; left && !rc; ) {
        uint32_t chunk = left < sizeof silence ? left : sizeof silence;
        if (fwrite(silence, 1, chunk, f) != chunk)
            rc = MCIERR_FILE_NOT_SAVED;
        left -= chunk;
    }
    if (fclose(f) != 0)
        rc = MCIERR_FILE_NOT_SAVED;
    return rc;
}

static const char *findOption(char **w, int n, const char *name)
{
    for (int i = 2; i + 1 < n; i++)
        if (!strcasecmp(w[i], name))
            return w[i + 1];
    return NULL;
}

static int hasWord(char **w, int n, const char *name)
{
    for (int i = 2; i < n; i++)
        if (!strcasecmp(w[i], name))
            return 1;
    return 0;
}

static int mciOpen(char **w, int n)
{
    const char *alias = findOption(w, n, "alias");
    if (!alias)
        alias = w[1];
    if (findDevice(alias))
        return MCIERR_DUPLICATE_ALIAS;
    DEVICE *d = NULL;
    for (int i = 0; i < MAX_DEVICES && !d; i++)
        if (!devices[i].used)
            d = &devices[i];
    if (!d)
        return MCIERR_INVALID_DEVICE_NAME;
    DEVICE dev = {1, 0, ST_STOPPED, ST_STOPPED, "", 1, 8, 11025, 0, 0, 0};
    snprintf(dev.alias, sizeof dev.alias, "%s", alias);
    if (!strcasecmp(w[1], "new")) {
        const char *type = findOption(w, n, "type");
        if (!type || strcasecmp(type, "waveaudio"))
            return MCIERR_INVALID_DEVICE_NAME;
        dev.recorder = 1;
    } else {
        long size;
        unsigned char *b = readFile(w[1], &size);
        if (!b)
            return MCIERR_FILE_NOT_FOUND;
        dev.lengthMs = wavLengthMs(b, size);
        if (dev.lengthMs < 0)
            dev.lengthMs = mp3LengthMs(b, size);
        free(b);
        if (dev.lengthMs < 0)
            return MCIERR_INVALID_FILE;
    }
    *d = dev;
    return 0;
}

static int mciSet(DEVICE *d, char **w, int n)
{
    const char *v;
    if ((v = findOption(w, n, "format")) && hasWord(w, n, "time") && strcasecmp(v, "ms") && strcasecmp(v, "milliseconds"))
        return MCIERR_NONAPPLICABLE_FUNCTION;
    if ((v = findOption(w, n, "channels")))
        d->channels = atoi(v);
    if ((v = findOption(w, n, "bitspersample")))
        d->bits = atoi(v);
    if ((v = findOption(w, n, "samplespersec")))
        d->rate = atoi(v);
    WAVEFORMATEX f = {1, (uint16_t)d->channels, d->rate, d->rate * d->channels * d->bits / 8,
                      (uint16_t)(d->channels * d->bits / 8), (uint16_t)d->bits, 0};
    if (d->recorder && !isFormatSupported(&f))
        return MCIERR_BAD_INTEGER;
    return 0;
}

static int mciStatus(DEVICE *d, char **w, int n, char *out, size_t outLen)
{
    if (n < 3)
        return MCIERR_MISSING_PARAMETER;
    if (!strcasecmp(w[2], "length"))
        snprintf(out, outLen, "%ld", (long)d->lengthMs);
    else if (!strcasecmp(w[2], "position"))
        snprintf(out, outLen, "%ld", (long)d->positionMs);
    else if (!strcasecmp(w[2], "mode"))
        snprintf(out, outLen, "%s", d->state == ST_PLAYING ? "playing" : d->state == ST_RECORDING ? "recording"
                                    : d->state == ST_PAUSED ? "paused" : "stopped");
    else if (!strcasecmp(w[2], "time"))
        snprintf(out, outLen, "milliseconds");
    else if (!strcasecmp(w[2], "ready"))
        snprintf(out, outLen, "true");
    else
        return MCIERR_NONAPPLICABLE_FUNCTION;
    return 0;
}

static int mciCommand(char *cmd, char *out, size_t outLen)
{
    char *w[32];
    int n = split(cmd, w, 32);
    if (n == 0)
        return MCIERR_UNRECOGNIZED_COMMAND;
    if (n < 2)
        return MCIERR_MISSING_PARAMETER;
    if (!strcasecmp(w[0], "open"))
        return mciOpen(w, n);
    if (!strcasecmp(w[0], "close") && !strcasecmp(w[1], "all")) {
        memset(devices, 0, sizeof devices);
        return 0;
    }
    DEVICE *d = findDevice(w[1]);
    if (!d)
        return MCIERR_INVALID_DEVICE_NAME;
    advance(d);
    const char *v;
    if (!strcasecmp(w[0], "close"))
        memset(d, 0, sizeof *d);
    else if (!strcasecmp(w[0], "set"))
        return mciSet(d, w, n);
    else if (!strcasecmp(w[0], "status"))
        return mciStatus(d, w, n, out, outLen);
    else if (!strcasecmp(w[0], "record")) {
        if (!d->recorder)
            return MCIERR_NONAPPLICABLE_FUNCTION;
        d->state = ST_RECORDING;
    } else if (!strcasecmp(w[0], "play")) {
        if ((v = findOption(w, n, "from")))
            d->positionMs = atof(v);
        if (d->positionMs > d->lengthMs)
            d->positionMs = d->lengthMs;
        d->state = ST_PLAYING;
    } else if (!strcasecmp(w[0], "pause")) {
        if (d->state == ST_PLAYING || d->state == ST_RECORDING)
            d->pausedFrom = d->state, d->state = ST_PAUSED;
    } else if (!strcasecmp(w[0], "resume")) {
        if (d->state == ST_PAUSED)
            d->state = d->pausedFrom;
    } else if (!strcasecmp(w[0], "stop"))
        d->state = ST_STOPPED;
    else if (!strcasecmp(w[0], "seek")) {
        d->state = ST_STOPPED;
        if (!(v = findOption(w, n, "to")))
            return MCIERR_MISSING_PARAMETER;
        d->positionMs = !strcasecmp(v, "start") ? 0 : !strcasecmp(v, "end") ? d->lengthMs : atof(v);
    } else if (!strcasecmp(w[0], "save")) {
        if (!d->recorder)
            return MCIERR_NONAPPLICABLE_FUNCTION;
        if (n < 3)
            return MCIERR_MISSING_PARAMETER;
        return writeSilentWav(d, w[2]);
    } else
        return MCIERR_UNRECOGNIZED_COMMAND;
    return 0;
}

static size_t u16len(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

/* UTF-16 to UTF-8 and back (file names may hold any character). */
static char *toUtf8(const uint16_t *s)
{
    size_t n = u16len(s);
    char *o = malloc(n * 3 + 1), *p = o;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *p++ = c;
        else if (c < 0x800)
            *p++ = 0xC0 | c >> 6, *p++ = 0x80 | (c & 0x3F);
        else if (c < 0x10000)
            *p++ = 0xE0 | c >> 12, *p++ = 0x80 | (c >> 6 & 0x3F), *p++ = 0x80 | (c & 0x3F);
        else
            *p++ = 0xF0 | c >> 18, *p++ = 0x80 | (c >> 12 & 0x3F), *p++ = 0x80 | (c >> 6 & 0x3F), *p++ = 0x80 | (c & 0x3F);
    }
    *p = 0;
    return o;
}

static void toUtf16(const char *s, uint16_t *out, int outLen)
{
    int i = 0;
    for (; s[i] && i < outLen - 1; i++) /* only ASCII answers are produced */
        out[i] = (unsigned char)s[i];
    if (outLen > 0)
        out[i] = 0;
}

/* A Windows path from the code (backslashes) names the same file here. */
static void unixPaths(char *s)
{
    for (; *s; s++)
        if (*s == '\\')
            *s = '/';
}

int mciSendStringW(const uint16_t *lpszCommand, uint16_t *lpszReturnString, int cchReturn, void *hwndCallback)
{
    if (!lpszCommand)
        return MCIERR_MISSING_PARAMETER;
    char *cmd = toUtf8(lpszCommand), out[128] = "";
    unixPaths(cmd);
    pthread_mutex_lock(&lock);
    int rc = mciCommand(cmd, out, sizeof out);
    pthread_mutex_unlock(&lock);
    free(cmd);
    if (lpszReturnString && cchReturn > 0 && out[0])   /* a command that returns nothing leaves the buffer as it was */
        toUtf16(out, lpszReturnString, cchReturn);
    return rc;
}

int mciGetErrorStringW(int fdwError, uint16_t *lpszErrorText, int cchErrorText)
{
    const char *text;
    switch (fdwError) {
    case 0: text = "The specified command was carried out."; break;
    case MCIERR_INVALID_DEVICE_NAME: text = "The specified device is not open or is not recognized by MCI."; break;
    case MCIERR_UNRECOGNIZED_COMMAND: text = "The specified command is not recognized."; break;
    case MCIERR_FILE_NOT_FOUND: text = "Cannot find the specified file."; break;
    case MCIERR_INVALID_FILE: text = "The specified file cannot be played on the specified MCI device."; break;
    case MCIERR_FILE_NOT_SAVED: text = "The file was not saved."; break;
    case MCIERR_DUPLICATE_ALIAS: text = "The specified alias is already being used in this application."; break;
    case MCIERR_MISSING_PARAMETER: text = "The specified command requires a parameter."; break;
    case MCIERR_BAD_INTEGER: text = "The specified parameter value is out of range."; break;
    case MCIERR_NONAPPLICABLE_FUNCTION: text = "The specified MCI command sequence cannot be performed."; break;
    default: text = "Unknown MCI error."; break;
    }
    toUtf16(text, lpszErrorText, cchErrorText);
    return 1;
}
