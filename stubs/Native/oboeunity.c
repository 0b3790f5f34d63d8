/* Stand-in of the Android native library "oboeunity" (liboboeunity.so, an Oboe wrapper) with the exports that
 * 001_OboeClip/src/Wrapper.cs imports. No audio device: a source mixes its renderers in real time on its own
 * thread into a null sink; the recorder delivers the WAV named by OBOE_RECORD_WAV (else silence) paced in real
 * time. OBOE_UNAVAILABLE=1 makes every Create fail as a phone without an audio device would. OBOE_TRACE=1 prints
 * each sound as it starts playing out: "[oboe] t=SECONDS play FRAMES frames vol VOLUME" (t on the stream's clock).
 * Bools cross as 4-byte ints; one lock guards all state, so managed calls and the mixer never race. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define ERROR_ILLEGAL_ARGUMENT (-898) /* oboe::Result values */
#define ERROR_UNAVAILABLE (-889)
#define ERROR_INVALID_FORMAT (-883)

typedef struct Clip
{
    int32_t frames, channels;
    float *buffer;
} Clip;

typedef struct Renderer
{
    Clip *clip;
    int32_t frame, looping, rendering, oneShot;
    float volume;
    struct Renderer *prev, *next; /* every live renderer */
} Renderer;

typedef struct Source
{
    int32_t rate, perf, sharing, api, bufferSize, limit, count, capacity, tuner, running, trace;
    int64_t played; /* frames mixed since the stream opened */
    Renderer **list;
    float *mix;
    pthread_t thread;
    struct Source *next; /* every live source */
} Source;

typedef struct Recorder
{
    int32_t rate, channels, fileRate, fileFrames, created;
    float *file;
    int64_t consumed; /* frames handed out since the stream started */
    struct timespec start;
} Recorder;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Source *sources;
static Renderer *renderers;

static double Now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static int Flag(const char *name)
{
    const char *v = getenv(name);
    return v && *v && strcmp(v, "0") != 0;
}

static int Unavailable(void)
{
    return Flag("OBOE_UNAVAILABLE");
}

static void Unlink(Source *s, Renderer *r)
{
    for (int32_t i = 0; i < s->count; i++)
        if (s->list[i] == r)
        {
            memmove(s->list + i, s->list + i + 1, (size_t)(s->count - i - 1) * sizeof *s->list);
            s->count--;
            return;
        }
}

/* Mixes one period: out += clip * volume (mono to both channels); at the clip's end a renderer loops, or stops
 * and rewinds; a one-shot that is not rendering leaves the list. The clip of a renderer that is not rendering
 * is not touched. */
static void Mix(Source *s)
{
    int32_t n = s->bufferSize;
    memset(s->mix, 0, (size_t)n * 2 * sizeof(float));
    for (int32_t i = 0; i < s->count; i++)
    {
        Renderer *r = s->list[i];
        Clip *c = r->clip;
        if (r->rendering && (!c || !c->buffer || c->frames <= 0 || c->channels <= 0 || r->frame < 0 || (r->frame >= c->frames && !r->looping)))
        {
            r->rendering = 0;
            r->frame = 0;
        }
        else if (r->rendering)
        {
            if (r->frame >= c->frames) r->frame = 0;
            if (s->trace && r->frame == 0)
            {
                printf("[oboe] t=%.3f play %d frames vol %.2f\n", (double)s->played / s->rate, c->frames, r->volume);
                fflush(stdout);
            }
            for (int32_t f = 0; f < n; f++)
            {
                const float *p = c->buffer + (int64_t)r->frame * c->channels;
                s->mix[2 * f] += p[0] * r->volume;
                s->mix[2 * f + 1] += p[c->channels > 1 ? 1 : 0] * r->volume;
                if (++r->frame >= c->frames)
                {
                    r->frame = 0;
                    if (!r->looping)
                    {
                        r->rendering = 0;
                        break;
                    }
                }
            }
        }
        if (!r->rendering && r->oneShot)
        {
            Unlink(s, r);
            i--;
        }
    }
    s->played += n;
}

static void *Run(void *arg)
{
    Source *s = arg;
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    int64_t period = (int64_t)s->bufferSize * 1000000000LL / s->rate;
    for (;;)
    {
        pthread_mutex_lock(&lock);
        int running = s->running;
        if (running) Mix(s);
        pthread_mutex_unlock(&lock);
        if (!running) break;
        int64_t ns = next.tv_nsec + period;
        next.tv_sec += ns / 1000000000LL;
        next.tv_nsec = ns % 1000000000LL;
        struct timespec now;
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (now.tv_sec > next.tv_sec + 1) next = now; /* fell far behind (suspended): resync */
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
    }
    return NULL;
}

static void StopThread(Source *s)
{
    pthread_mutex_lock(&lock);
    int was = s->running;
    s->running = 0;
    pthread_mutex_unlock(&lock);
    if (was) pthread_join(s->thread, NULL);
}

/* ---- OboeAudioSource ---- */

EXPORT void *OboeAudioSource_Ctor(void)
{
    Source *s = calloc(1, sizeof *s);
    s->limit = 128;
    pthread_mutex_lock(&lock);
    s->next = sources;
    sources = s;
    pthread_mutex_unlock(&lock);
    return s;
}

EXPORT int32_t OboeAudioSource_Create(Source *s, int32_t rate, int32_t perf, int32_t sharing, int32_t api, char *msg,
    int32_t bufferSize, int32_t rendererLimit)
{
    static const char *perfs[] = { "None", "PowerSaving", "LowLatency" };
    static const char *apis[] = { "Unspecified", "OpenSLES", "AAudio" };
    if (!s) return ERROR_ILLEGAL_ARGUMENT;
    if (rate <= 0 || bufferSize <= 0 || rendererLimit <= 0)
    {
        if (msg) snprintf(msg, 1024, "oboeunity stand-in: illegal argument (rate %d, buffer %d, limit %d)", rate, bufferSize, rendererLimit);
        return ERROR_ILLEGAL_ARGUMENT;
    }
    if (Unavailable())
    {
        if (msg) snprintf(msg, 1024, "oboeunity stand-in: no audio output device (OBOE_UNAVAILABLE)");
        return ERROR_UNAVAILABLE;
    }
    StopThread(s);
    pthread_mutex_lock(&lock);
    s->rate = rate;
    s->perf = perf;
    s->sharing = sharing;
    s->api = api;
    s->bufferSize = bufferSize;
    s->limit = rendererLimit;
    free(s->mix);
    s->mix = calloc((size_t)bufferSize * 2, sizeof(float));
    s->played = 0;
    s->trace = Flag("OBOE_TRACE");
    s->running = 1;
    pthread_mutex_unlock(&lock);
    pthread_create(&s->thread, NULL, Run, s);
    if (msg)
        snprintf(msg, 1024, "oboeunity stand-in: output opened (null sink), %d Hz, 2 channels, float, %d frames per burst, %s, %s, %s",
            rate, bufferSize, perf >= 10 && perf <= 12 ? perfs[perf - 10] : "?", sharing == 0 ? "Exclusive" : "Shared",
            api >= 0 && api <= 2 ? apis[api] : "?");
    return 0;
}

EXPORT void OboeAudioSource_Dtor(Source *s)
{
    if (!s) return;
    StopThread(s);
    pthread_mutex_lock(&lock);
    for (Source **p = &sources; *p; p = &(*p)->next)
        if (*p == s)
        {
            *p = s->next;
            break;
        }
    pthread_mutex_unlock(&lock);
    free(s->list);
    free(s->mix);
    free(s);
}

EXPORT void OboeAudioSource_AddRenderer(Source *s, Renderer *r)
{
    if (!s || !r) return;
    pthread_mutex_lock(&lock);
    int found = 0;
    for (int32_t i = 0; i < s->count; i++) found |= s->list[i] == r;
    if (!found && s->count < s->limit)
    {
        if (s->count == s->capacity)
        {
            s->capacity = s->capacity ? s->capacity * 2 : 16;
            s->list = realloc(s->list, (size_t)s->capacity * sizeof *s->list);
        }
        s->list[s->count++] = r;
    }
    pthread_mutex_unlock(&lock);
}

/* By address only: r may already have been freed by its Dtor. */
EXPORT void OboeAudioSource_RemoveRenderer(Source *s, Renderer *r)
{
    if (!s) return;
    pthread_mutex_lock(&lock);
    Unlink(s, r);
    pthread_mutex_unlock(&lock);
}

EXPORT int32_t OboeAudioSource_GetRendererCount(Source *s)
{
    if (!s) return 0;
    pthread_mutex_lock(&lock);
    int32_t n = s->count;
    pthread_mutex_unlock(&lock);
    return n;
}

EXPORT double OboeAudioSource_CalculateLatencyMillis(Source *s)
{
    return s && s->rate > 0 ? s->bufferSize * 1000.0 / s->rate : 0.0;
}

EXPORT int32_t OboeAudioSource_EngageLatencyTuner(Source *s)
{
    if (!s) return 0;
    s->tuner = 1;
    return 1;
}

EXPORT void OboeAudioSource_DisengageLatencyTuner(Source *s)
{
    if (s) s->tuner = 0;
}

/* ---- OboeAudioClip ---- */

EXPORT void *OboeAudioClip_Ctor(void)
{
    return calloc(1, sizeof(Clip));
}

EXPORT void OboeAudioClip_Free(Clip *c)
{
    if (!c) return;
    pthread_mutex_lock(&lock);
    free(c->buffer);
    c->buffer = NULL;
    c->frames = 0;
    pthread_mutex_unlock(&lock);
}

/* Renderers still pointing at a freed clip lose it (and stop) rather than read freed memory. */
EXPORT void OboeAudioClip_Dtor(Clip *c)
{
    if (!c) return;
    pthread_mutex_lock(&lock);
    for (Renderer *r = renderers; r; r = r->next)
        if (r->clip == c)
        {
            r->clip = NULL;
            r->rendering = 0;
        }
    free(c->buffer);
    pthread_mutex_unlock(&lock);
    free(c);
}

EXPORT void OboeAudioClip_Alloc(Clip *c, int32_t frames, int32_t channels)
{
    if (!c) return;
    if (frames < 0) frames = 0;
    if (channels < 0) channels = 0;
    float *b = calloc((size_t)frames * (size_t)channels + 1, sizeof(float));
    pthread_mutex_lock(&lock);
    free(c->buffer);
    c->buffer = b;
    c->frames = frames;
    c->channels = channels;
    pthread_mutex_unlock(&lock);
}

EXPORT int32_t OboeAudioClip_GetFrames(Clip *c) { return c ? c->frames : 0; }
EXPORT int32_t OboeAudioClip_GetChannels(Clip *c) { return c ? c->channels : 0; }
EXPORT float *OboeAudioClip_GetBuffer(Clip *c) { return c ? c->buffer : NULL; }

/* ---- OboeAudioClipRenderer ---- */

EXPORT void *OboeAudioClipRenderer_Ctor(Clip *clip, int32_t rendering, int32_t looping, int32_t oneShot)
{
    Renderer *r = calloc(1, sizeof *r);
    r->clip = clip;
    r->rendering = rendering != 0;
    r->looping = looping != 0;
    r->oneShot = oneShot != 0;
    r->volume = 1.0f;
    pthread_mutex_lock(&lock);
    r->next = renderers;
    if (renderers) renderers->prev = r;
    renderers = r;
    pthread_mutex_unlock(&lock);
    return r;
}

/* Unlinks r from every source first: the managed side frees renderers without (or before) RemoveRenderer. */
EXPORT void OboeAudioClipRenderer_Dtor(Renderer *r)
{
    if (!r) return;
    pthread_mutex_lock(&lock);
    for (Source *s = sources; s; s = s->next) Unlink(s, r);
    if (r->prev) r->prev->next = r->next;
    else renderers = r->next;
    if (r->next) r->next->prev = r->prev;
    pthread_mutex_unlock(&lock);
    free(r);
}

#define FIELD_ACCESS(Name, type, field, set_expr) \
    EXPORT void OboeAudioClipRenderer_Set##Name(Renderer *r, type v) \
    { \
        if (!r) return; \
        pthread_mutex_lock(&lock); \
        r->field = set_expr; \
        pthread_mutex_unlock(&lock); \
    } \
    EXPORT type OboeAudioClipRenderer_Get##Name(Renderer *r) \
    { \
        if (!r) return 0; \
        pthread_mutex_lock(&lock); \
        type v = r->field; \
        pthread_mutex_unlock(&lock); \
        return v; \
    }

FIELD_ACCESS(Looping, int32_t, looping, v != 0)
FIELD_ACCESS(Rendering, int32_t, rendering, v != 0)
FIELD_ACCESS(Volume, float, volume, v)
/* The playhead is clamped to [0, frames]. */
FIELD_ACCESS(CurrentFrame, int32_t, frame, v < 0 ? 0 : r->clip && v > r->clip->frames ? r->clip->frames : v)

EXPORT void *OboeAudioClipRenderer_GetAudioClip(Renderer *r)
{
    return r ? r->clip : NULL;
}

/* ---- OboeAudioRecorder ---- */

static uint32_t U16(const unsigned char *p) { return p[0] | p[1] << 8; }
static uint32_t U32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* Reads a RIFF WAVE file (PCM 8/16/24/32 bit or 32-bit float) into interleaved floats. */
static int LoadWav(Recorder *rec, const char *path, char *err, size_t errSize)
{
    FILE *f = fopen(path, "rb");
    if (!f)
    {
        snprintf(err, errSize, "cannot open %s", path);
        return 0;
    }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *d = malloc(size > 0 ? (size_t)size : 1);
    size_t got = fread(d, 1, (size_t)(size > 0 ? size : 0), f);
    fclose(f);
    uint32_t format = 0, channels = 0, rate = 0, bits = 0, dataLen = 0;
    const unsigned char *data = NULL;
    if (got >= 12 && !memcmp(d, "RIFF", 4) && !memcmp(d + 8, "WAVE", 4))
        for (size_t p = 12; p + 8 <= got;)
        {
            uint32_t len = U32(d + p + 4);
            if (!memcmp(d + p, "fmt ", 4) && len >= 16 && p + 8 + len <= got)
            {
                format = U16(d + p + 8);
                channels = U16(d + p + 10);
                rate = U32(d + p + 12);
                bits = U16(d + p + 22);
                if (format == 0xFFFE && len >= 26) format = U16(d + p + 32); /* WAVE_FORMAT_EXTENSIBLE sub-format */
            }
            else if (!memcmp(d + p, "data", 4))
            {
                data = d + p + 8;
                dataLen = (uint32_t)(len <= got - p - 8 ? len : got - p - 8);
            }
            p += 8 + (size_t)len + (len & 1);
        }
    int ok = data && channels > 0 && rate > 0 && ((format == 1 && bits >= 8 && bits <= 32 && bits % 8 == 0) || (format == 3 && bits == 32));
    if (!ok)
    {
        snprintf(err, errSize, "%s is not a PCM or float WAV file", path);
        free(d);
        return 0;
    }
    uint32_t bytes = bits / 8, frames = dataLen / bytes / channels;
    rec->file = malloc(((size_t)frames * channels + 1) * sizeof(float));
    for (size_t i = 0; i < (size_t)frames * channels; i++)
    {
        const unsigned char *p = data + i * bytes;
        float v;
        if (format == 3) memcpy(&v, p, 4);
        else if (bytes == 1) v = (p[0] - 128) / 128.0f;
        else
        {
            uint32_t u = 0;
            for (uint32_t b = 0; b < bytes; b++) u |= (uint32_t)p[b] << (8 * (4 - bytes + b));
            v = (int32_t)u / 2147483648.0f;
        }
        rec->file[i] = v;
    }
    rec->channels = (int32_t)channels;
    rec->fileRate = (int32_t)rate;
    rec->fileFrames = (int32_t)frames;
    free(d);
    return 1;
}

EXPORT void *OboeAudioRecorder_Ctor(void)
{
    return calloc(1, sizeof(Recorder));
}

EXPORT int OboeAudioRecorder_Create(Recorder *rec, int32_t rate, char *msg)
{
    char err[512];
    if (!rec || rate <= 0)
    {
        if (msg) snprintf(msg, 3000, "oboeunity stand-in: illegal argument (rate %d)", rate);
        return ERROR_ILLEGAL_ARGUMENT;
    }
    if (Unavailable())
    {
        if (msg) snprintf(msg, 3000, "oboeunity stand-in: no audio input device (OBOE_UNAVAILABLE)");
        return ERROR_UNAVAILABLE;
    }
    free(rec->file);
    memset(rec, 0, sizeof *rec);
    const char *path = getenv("OBOE_RECORD_WAV");
    if (path && *path)
    {
        if (!LoadWav(rec, path, err, sizeof err))
        {
            if (msg) snprintf(msg, 3000, "oboeunity stand-in: %s", err);
            return ERROR_INVALID_FORMAT;
        }
    }
    else rec->channels = 1;
    rec->rate = rate;
    rec->created = 1;
    clock_gettime(CLOCK_MONOTONIC, &rec->start);
    if (msg)
    {
        if (rec->file)
            snprintf(msg, 3000, "oboeunity stand-in: input opened, %d Hz, %d channels, float, from %s (%d frames at %d Hz)",
                rate, rec->channels, path, rec->fileFrames, rec->fileRate);
        else snprintf(msg, 3000, "oboeunity stand-in: input opened, %d Hz, 1 channel, float, silence (set OBOE_RECORD_WAV)", rate);
    }
    return 0;
}

/* Frames captured since the stream opened and not yet read; at most one second is held (older ones are lost). */
static int64_t Available(Recorder *rec)
{
    double t = Now() - (rec->start.tv_sec + rec->start.tv_nsec / 1e9);
    int64_t captured = (int64_t)(t * rec->rate);
    if (captured - rec->consumed > rec->rate) rec->consumed = captured - rec->rate;
    return captured - rec->consumed;
}

/* Blocks until maxBytes are captured or timeoutNs passes; returns the bytes written (whole frames). The WAV is
 * played once (resampled by nearest frame to the stream's rate), then silence. */
EXPORT int OboeAudioRecorder_Read(Recorder *rec, float *buf, int32_t maxBytes, int32_t timeoutNs)
{
    if (!rec || !rec->created || !buf || maxBytes <= 0) return 0;
    int64_t want = maxBytes / 4 / rec->channels, have = Available(rec);
    if (have < want && timeoutNs > 0)
    {
        double wait = (double)(want - have) / rec->rate, limit = timeoutNs / 1e9;
        struct timespec ts;
        double s = wait < limit ? wait : limit;
        ts.tv_sec = (time_t)s;
        ts.tv_nsec = (long)((s - (double)ts.tv_sec) * 1e9);
        nanosleep(&ts, NULL);
        have = Available(rec);
    }
    int64_t n = have < want ? have : want;
    for (int64_t i = 0; i < n; i++)
    {
        int64_t src = rec->file ? (rec->consumed + i) * rec->fileRate / rec->rate : -1;
        for (int32_t c = 0; c < rec->channels; c++)
            buf[i * rec->channels + c] = src >= 0 && src < rec->fileFrames ? rec->file[src * rec->channels + c] : 0.0f;
    }
    rec->consumed += n;
    return (int)(n * rec->channels * 4);
}

EXPORT void OboeAudioRecorder_Dtor(Recorder *rec)
{
    if (!rec) return;
    free(rec->file);
    free(rec);
}

EXPORT int OboeAudioRecorder_ChannelCount(Recorder *rec)
{
    return rec && rec->created ? rec->channels : 0;
}
