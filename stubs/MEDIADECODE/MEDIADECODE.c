/* Stand-in for the maker's native decoder bin\MEDIADECODE.dll (013 NortaRix.MediaPlayer), built as
 * libMEDIADECODE.so over Debian's ffmpeg libraries. Each data source decodes its file on a thread of
 * its own, paced by the frames' time stamps, and makes the callbacks 013 declares:
 *   events  (type, sourceId, uid, wParam, lParam): NewStream (wParam -> MediaStreamInfo), StateChanged
 *           (wParam -> int: 0 playing, 1 paused, 2 end of stream), StreamError (lParam -> UTF-8 text),
 *           Progress (wParam = duration, lParam = position, both in microseconds, as values);
 *   video   (data, stride, width, height, format, arg): 32-bit BGRA rows of `stride` bytes, as the
 *           engine's devices read a frame (021 Device.CreateBitmap(ptr, w, h, stride)); the buffer
 *           holds height * stride * 3 / 2 bytes, the length MediaPlayer hands on with it;
 *   audio   (data, bytes, sampleRate, format, channels, arg): interleaved signed 16-bit PCM.
 * There is no sound device here: EnableAuidoRender, SetVolume and Mutex are kept but play nothing. */
#include <libavcodec/avcodec.h>
#include <libavformat/avformat.h>
#include <libavutil/channel_layout.h>
#include <libavutil/pixdesc.h>
#include <libavutil/time.h>
#include <libswresample/swresample.h>
#include <libswscale/swscale.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int BOOL;

typedef void (*EventCallback)(int type, int sourceId, int uid, intptr_t wParam, intptr_t lParam);
typedef void (*VideoFrameCallback)(void *data, int stride, int width, int height, int format, void *arg);
typedef void (*AudioFrameCallback)(void *data, int length, int sampleRate, int format, int channels, void *arg);

enum { Source_NewStream = 0, Source_StateChanged, Source_StreamError, Source_Progress };
enum { MediaStreamPlaying = 0, MediaStreamPaused, MediaStreamEOF };

#define VIDEO_FORMAT_BGRA 0
#define AUDIO_FORMAT_S16 1

/* the layouts 013 reads with PtrToStructure (VideoStreamInfo, AudioStreamInfo, MediaStreamInfo) */
typedef struct {
    char *codec, *colorPrimaries, *colorTrc, *colorSpace, *orientation, *chromaLocation;
    int width, height, cacheWidth, cacheHeight;
    float fps;
} VideoStreamInfo;

typedef struct {
    char *codec;
    int channels, sampleRate, bitsPerSample, format;
} AudioStreamInfo;

typedef struct {
    int64_t durationUs;
    AudioStreamInfo *audioInfo;
    VideoStreamInfo *videoInfo;
} MediaStreamInfo;

typedef struct Source {
    int pid, type;
    char *path;
    VideoFrameCallback vcb;
    void *varg;
    AudioFrameCallback acb;
    void *aarg;
    int audioRender, volume, muted, loop;

    pthread_t thread;
    int started;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int quit, paused, preview, clockValid;
    int64_t seekTo;          /* -1: none pending */
    int64_t clockUs, clockPts;

    struct Source *next;
} Source;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Source *g_sources;
static EventCallback g_event;
static void *g_eventUser;

static void send_event(int type, int pid, intptr_t w, intptr_t l)
{
    EventCallback cb = g_event;
    if (cb)
        cb(type, pid, 0, w, l);
}

static void send_state(int pid, int state)
{
    int value = state;
    send_event(Source_StateChanged, pid, (intptr_t)&value, 0);
}

static void send_error(int pid, const char *what, const char *path, int err)
{
    char text[1024], reason[256] = "";
    if (err)
        av_strerror(err, reason, sizeof reason);
    snprintf(text, sizeof text, "%s: %s%s%s", what, path ? path : "", *reason ? ": " : "", reason);
    send_event(Source_StreamError, pid, 0, (intptr_t)text);
}

static int64_t now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

static Source *find_source(int pid)
{
    Source *s;
    for (s = g_sources; s; s = s->next)
        if (s->pid == pid)
            return s;
    return NULL;
}

/* Looks the source up and locks it; the caller unlocks. */
static Source *lock_source(int pid)
{
    Source *s;
    pthread_mutex_lock(&g_lock);
    s = find_source(pid);
    if (s)
        pthread_mutex_lock(&s->lock);
    pthread_mutex_unlock(&g_lock);
    return s;
}

/* UTF-16 (what the managed side passes for LPWStr) to UTF-8 */
static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0, i, o = 0;
    char *out;
    if (!w)
        return NULL;
    while (w[n])
        n++;
    out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* The string value of "key" in a flat JSON object such as {"source":"/a/b.mp4"}. */
static char *json_string(const char *json, const char *key)
{
    char pattern[64];
    const char *p;
    char *out, *o;
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    p = strstr(json, pattern);
    if (!p)
        return NULL;
    p += strlen(pattern);
    while (*p == ' ' || *p == '\t' || *p == ':')
        p++;
    if (*p != '"')
        return NULL;
    p++;
    out = o = malloc(strlen(p) + 1);
    while (*p && *p != '"') {
        if (*p == '\\' && p[1]) {
            p++;
            switch (*p) {
            case 'n': *o++ = '\n'; break;
            case 't': *o++ = '\t'; break;
            case 'r': *o++ = '\r'; break;
            default: *o++ = *p; break;   /* \" \\ \/ */
            }
            p++;
        } else {
            *o++ = *p++;
        }
    }
    *o = 0;
    return out;
}

/* Waits until the frame stamped pts (µs) is due. 0: drop it (closing, or a seek is pending). */
static int wait_until_due(Source *s, int64_t pts, int isVideo)
{
    int deliver = 1;
    pthread_mutex_lock(&s->lock);
    for (;;) {
        if (s->quit || s->seekTo >= 0) {
            deliver = 0;
            break;
        }
        if (s->paused) {
            if (s->preview) {               /* paused: show one picture, play no sound */
                deliver = isVideo;
                if (isVideo)
                    s->preview = 0;
                break;
            }
            pthread_cond_wait(&s->cond, &s->lock);
            s->clockValid = 0;
            continue;
        }
        if (!s->clockValid) {
            s->clockValid = 1;
            s->clockUs = now_us();
            s->clockPts = pts;
            break;
        }
        {
            int64_t due = s->clockUs + (pts - s->clockPts), now = now_us();
            struct timespec ts;
            if (due <= now)
                break;
            if (due - now > 1000000) {      /* a gap in the stamps: follow it, but not for long */
                s->clockUs = now - (pts - s->clockPts) + 1000000;
                due = now + 1000000;
            }
            clock_gettime(CLOCK_REALTIME, &ts);
            ts.tv_sec += (due - now) / 1000000;
            ts.tv_nsec += ((due - now) % 1000000) * 1000;
            if (ts.tv_nsec >= 1000000000) {
                ts.tv_sec++;
                ts.tv_nsec -= 1000000000;
            }
            pthread_cond_timedwait(&s->cond, &s->lock, &ts);
        }
    }
    pthread_mutex_unlock(&s->lock);
    return deliver;
}

typedef struct {
    Source *s;
    AVFormatContext *fmt;
    AVCodecContext *vdec, *adec;
    int vindex, aindex;
    struct SwsContext *sws;
    SwrContext *swr;
    uint8_t *vbuf;
    int stride;
    uint8_t *abuf;
    int abufSize;
    int64_t durationUs;
    AVFrame *frame;
} Decoder;

static int64_t frame_pts_us(Decoder *d, AVFrame *f, AVStream *st)
{
    int64_t ts = f->best_effort_timestamp;
    if (ts == AV_NOPTS_VALUE)
        ts = f->pts;
    if (ts == AV_NOPTS_VALUE)
        return 0;
    if (st->start_time != AV_NOPTS_VALUE)
        ts -= st->start_time;
    return av_rescale_q(ts, st->time_base, AV_TIME_BASE_Q);
}

static void deliver_video(Decoder *d, AVFrame *f)
{
    Source *s = d->s;
    int64_t pts = frame_pts_us(d, f, d->fmt->streams[d->vindex]);
    uint8_t *dst[4] = { d->vbuf };
    int dstStride[4] = { d->stride };
    if (!wait_until_due(s, pts, 1))
        return;
    d->sws = sws_getCachedContext(d->sws, f->width, f->height, f->format, d->vdec->width, d->vdec->height,
                                  AV_PIX_FMT_BGRA, SWS_BILINEAR, NULL, NULL, NULL);
    if (!d->sws)
        return;
    sws_scale(d->sws, (const uint8_t *const *)f->data, f->linesize, 0, f->height, dst, dstStride);
    if (s->vcb)
        s->vcb(d->vbuf, d->stride, d->vdec->width, d->vdec->height, VIDEO_FORMAT_BGRA, s->varg);
    send_event(Source_Progress, s->pid, (intptr_t)d->durationUs, (intptr_t)pts);
}

static void deliver_audio(Decoder *d, AVFrame *f)
{
    Source *s = d->s;
    int64_t pts = frame_pts_us(d, f, d->fmt->streams[d->aindex]);
    int channels = d->adec->ch_layout.nb_channels, samples, bytes;
    if (!wait_until_due(s, pts, 0))
        return;
    samples = swr_get_out_samples(d->swr, f->nb_samples);
    bytes = samples * channels * 2;
    if (bytes > d->abufSize) {
        av_free(d->abuf);
        d->abuf = av_malloc(bytes);
        d->abufSize = bytes;
    }
    samples = swr_convert(d->swr, &d->abuf, samples, (const uint8_t **)f->extended_data, f->nb_samples);
    if (samples <= 0)
        return;
    if (s->acb)
        s->acb(d->abuf, samples * channels * 2, d->adec->sample_rate, AUDIO_FORMAT_S16, channels, s->aarg);
    if (d->vindex < 0)
        send_event(Source_Progress, s->pid, (intptr_t)d->durationUs, (intptr_t)pts);
}

/* Sends pkt (NULL drains) to its decoder and hands on every frame that comes out. */
static void decode(Decoder *d, AVCodecContext *dec, AVPacket *pkt, int isVideo)
{
    if (avcodec_send_packet(dec, pkt) < 0)
        return;
    while (avcodec_receive_frame(dec, d->frame) >= 0) {
        if (isVideo)
            deliver_video(d, d->frame);
        else
            deliver_audio(d, d->frame);
        av_frame_unref(d->frame);
    }
}

static int open_decoder(AVFormatContext *fmt, int index, AVCodecContext **out)
{
    const AVCodec *codec = avcodec_find_decoder(fmt->streams[index]->codecpar->codec_id);
    AVCodecContext *c;
    if (!codec)
        return -1;
    c = avcodec_alloc_context3(codec);
    avcodec_parameters_to_context(c, fmt->streams[index]->codecpar);
    c->thread_count = 2;
    if (avcodec_open2(c, codec, NULL) < 0) {
        avcodec_free_context(&c);
        return -1;
    }
    *out = c;
    return 0;
}

static const char *or_empty(const char *s)
{
    return s ? s : "";
}

static void *run_source(void *arg)
{
    Decoder d;
    Source *s = arg;
    VideoStreamInfo vinfo;
    AudioStreamInfo ainfo;
    MediaStreamInfo info;
    AVPacket *pkt;
    int err;

    memset(&d, 0, sizeof d);
    d.s = s;
    d.vindex = d.aindex = -1;
    if ((err = avformat_open_input(&d.fmt, s->path, NULL, NULL)) < 0) {
        send_error(s->pid, "cannot open", s->path, err);
        return NULL;
    }
    if ((err = avformat_find_stream_info(d.fmt, NULL)) < 0) {
        send_error(s->pid, "no stream information", s->path, err);
        avformat_close_input(&d.fmt);
        return NULL;
    }
    d.vindex = av_find_best_stream(d.fmt, AVMEDIA_TYPE_VIDEO, -1, -1, NULL, 0);
    d.aindex = av_find_best_stream(d.fmt, AVMEDIA_TYPE_AUDIO, -1, -1, NULL, 0);
    if (d.vindex >= 0 && (d.fmt->streams[d.vindex]->disposition & AV_DISPOSITION_ATTACHED_PIC))
        d.vindex = -1;
    if (d.vindex >= 0 && open_decoder(d.fmt, d.vindex, &d.vdec) < 0)
        d.vindex = -1;
    if (d.aindex >= 0 && open_decoder(d.fmt, d.aindex, &d.adec) < 0)
        d.aindex = -1;
    if (d.vindex < 0 && d.aindex < 0) {
        send_error(s->pid, "no video or audio stream to decode", s->path, 0);
        avformat_close_input(&d.fmt);
        return NULL;
    }
    d.durationUs = d.fmt->duration != AV_NOPTS_VALUE ? d.fmt->duration : 0;
    d.frame = av_frame_alloc();

    memset(&info, 0, sizeof info);
    info.durationUs = d.durationUs;
    if (d.vindex >= 0) {
        AVStream *st = d.fmt->streams[d.vindex];
        AVRational rate = av_guess_frame_rate(d.fmt, st, NULL);
        d.stride = d.vdec->width * 4;
        d.vbuf = av_mallocz((size_t)d.stride * d.vdec->height * 3 / 2);
        memset(&vinfo, 0, sizeof vinfo);
        vinfo.codec = (char *)d.vdec->codec->name;
        vinfo.colorPrimaries = (char *)or_empty(av_color_primaries_name(d.vdec->color_primaries));
        vinfo.colorTrc = (char *)or_empty(av_color_transfer_name(d.vdec->color_trc));
        vinfo.colorSpace = (char *)or_empty(av_color_space_name(d.vdec->colorspace));
        vinfo.orientation = (char *)"";
        vinfo.chromaLocation = (char *)or_empty(av_chroma_location_name(d.vdec->chroma_sample_location));
        vinfo.width = vinfo.cacheWidth = d.vdec->width;
        vinfo.height = vinfo.cacheHeight = d.vdec->height;
        vinfo.fps = rate.den ? (float)av_q2d(rate) : 0;
        info.videoInfo = &vinfo;
    }
    if (d.aindex >= 0) {
        if (d.adec->ch_layout.order == AV_CHANNEL_ORDER_UNSPEC)
            av_channel_layout_default(&d.adec->ch_layout, d.adec->ch_layout.nb_channels);
        swr_alloc_set_opts2(&d.swr, &d.adec->ch_layout, AV_SAMPLE_FMT_S16, d.adec->sample_rate,
                            &d.adec->ch_layout, d.adec->sample_fmt, d.adec->sample_rate, 0, NULL);
        if (!d.swr || swr_init(d.swr) < 0) {
            swr_free(&d.swr);
            avcodec_free_context(&d.adec);
            d.aindex = -1;
        } else {
            memset(&ainfo, 0, sizeof ainfo);
            ainfo.codec = (char *)d.adec->codec->name;
            ainfo.channels = d.adec->ch_layout.nb_channels;
            ainfo.sampleRate = d.adec->sample_rate;
            ainfo.bitsPerSample = 16;
            ainfo.format = AUDIO_FORMAT_S16;
            info.audioInfo = &ainfo;
        }
    }
    send_event(Source_NewStream, s->pid, (intptr_t)&info, 0);

    pkt = av_packet_alloc();
    for (;;) {
        int64_t seekTo;
        pthread_mutex_lock(&s->lock);
        while (s->paused && !s->preview && !s->quit && s->seekTo < 0)
            pthread_cond_wait(&s->cond, &s->lock);
        seekTo = s->seekTo;
        s->seekTo = -1;
        if (seekTo >= 0) {
            s->clockValid = 0;
            if (s->paused)
                s->preview = 1;
        }
        if (s->quit) {
            pthread_mutex_unlock(&s->lock);
            break;
        }
        pthread_mutex_unlock(&s->lock);

        if (seekTo >= 0) {
            int64_t target = seekTo + (d.fmt->start_time != AV_NOPTS_VALUE ? d.fmt->start_time : 0);
            avformat_seek_file(d.fmt, -1, INT64_MIN, target, target, 0);
            if (d.vdec)
                avcodec_flush_buffers(d.vdec);
            if (d.adec)
                avcodec_flush_buffers(d.adec);
            send_event(Source_Progress, s->pid, (intptr_t)d.durationUs, (intptr_t)seekTo);
        }

        err = av_read_frame(d.fmt, pkt);
        if (err < 0) {
            int loop;
            if (d.vdec)
                decode(&d, d.vdec, NULL, 1);
            if (d.adec)
                decode(&d, d.adec, NULL, 0);
            if (d.vdec)
                avcodec_flush_buffers(d.vdec);
            if (d.adec)
                avcodec_flush_buffers(d.adec);
            pthread_mutex_lock(&s->lock);
            loop = s->loop && !s->quit;
            if (loop) {
                if (s->seekTo < 0)
                    s->seekTo = 0;
            } else if (!s->quit && s->seekTo < 0) {
                s->paused = 1;
                s->preview = 0;
            }
            pthread_mutex_unlock(&s->lock);
            if (!loop && err == AVERROR_EOF) {
                send_event(Source_Progress, s->pid, (intptr_t)d.durationUs, (intptr_t)d.durationUs);
                send_state(s->pid, MediaStreamEOF);
            } else if (!loop) {
                send_error(s->pid, "read failed", s->path, err);
            }
            continue;
        }
        if (pkt->stream_index == d.vindex)
            decode(&d, d.vdec, pkt, 1);
        else if (pkt->stream_index == d.aindex)
            decode(&d, d.adec, pkt, 0);
        av_packet_unref(pkt);
    }

    av_packet_free(&pkt);
    av_frame_free(&d.frame);
    sws_freeContext(d.sws);
    swr_free(&d.swr);
    av_free(d.vbuf);
    av_free(d.abuf);
    avcodec_free_context(&d.vdec);
    avcodec_free_context(&d.adec);
    avformat_close_input(&d.fmt);
    return NULL;
}

static void free_source(Source *s)
{
    if (s->started) {
        pthread_mutex_lock(&s->lock);
        s->quit = 1;
        pthread_cond_broadcast(&s->cond);
        pthread_mutex_unlock(&s->lock);
        pthread_join(s->thread, NULL);
    }
    pthread_mutex_destroy(&s->lock);
    pthread_cond_destroy(&s->cond);
    free(s->path);
    free(s);
}

void Init(void)
{
    av_log_set_level(AV_LOG_QUIET);
}

void Cleanup(void)
{
    Source *s;
    pthread_mutex_lock(&g_lock);
    s = g_sources;
    g_sources = NULL;
    pthread_mutex_unlock(&g_lock);
    while (s) {
        Source *next = s->next;
        free_source(s);
        s = next;
    }
}

void SetEventCallback(EventCallback callback, void *user)
{
    g_event = callback;
    g_eventUser = user;
}

BOOL AddDataSource(int pid, int type, const uint16_t *setting)
{
    char *json = utf16_to_utf8(setting), *path;
    Source *s;
    if (!json)
        return 0;
    path = json_string(json, "source");
    free(json);
    if (!path || !*path) {
        free(path);
        return 0;
    }
    pthread_mutex_lock(&g_lock);
    if (find_source(pid)) {
        pthread_mutex_unlock(&g_lock);
        free(path);
        return 0;
    }
    s = calloc(1, sizeof *s);
    s->pid = pid;
    s->type = type;
    s->path = path;
    s->volume = 100;
    s->paused = 1;
    s->seekTo = -1;
    pthread_mutex_init(&s->lock, NULL);
    pthread_cond_init(&s->cond, NULL);
    s->next = g_sources;
    g_sources = s;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

void RemoveDataSource(int pid)
{
    Source **p, *s = NULL;
    pthread_mutex_lock(&g_lock);
    for (p = &g_sources; *p; p = &(*p)->next) {
        if ((*p)->pid == pid) {
            s = *p;
            *p = s->next;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    if (s)
        free_source(s);
}

void SetFrameCallback(int pid, VideoFrameCallback vcb, void *vUserData, AudioFrameCallback acb, void *aUserData)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->vcb = vcb;
    s->varg = vUserData;
    s->acb = acb;
    s->aarg = aUserData;
    pthread_mutex_unlock(&s->lock);
}

/* Opens the source on its own thread; it announces NewStream, then plays unless pauseWhenReady,
 * in which case it shows the first picture and waits for Resume. */
void StartDataSource(int pid, int pauseWhenReady)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    if (!s->started) {
        s->paused = pauseWhenReady != 0;
        s->preview = s->paused;
        s->started = pthread_create(&s->thread, NULL, run_source, s) == 0;
    }
    pthread_mutex_unlock(&s->lock);
}

void Resume(int pid)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->paused = 0;
    s->preview = 0;
    s->clockValid = 0;
    pthread_cond_broadcast(&s->cond);
    pthread_mutex_unlock(&s->lock);
    send_state(pid, MediaStreamPlaying);
}

void Pause(int pid)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->paused = 1;
    pthread_cond_broadcast(&s->cond);
    pthread_mutex_unlock(&s->lock);
    send_state(pid, MediaStreamPaused);
}

void Seek(int pid, int64_t seekToUs)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->seekTo = seekToUs < 0 ? 0 : seekToUs;
    pthread_cond_broadcast(&s->cond);
    pthread_mutex_unlock(&s->lock);
}

/* back to the start, keeping play or pause as it is */
void Reset(int pid)
{
    Seek(pid, 0);
}

void EnableAuidoRender(int pid, BOOL enable)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->audioRender = enable != 0;
    pthread_mutex_unlock(&s->lock);
}

void SetVolume(int pid, int volume)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->volume = volume < 0 ? 0 : volume > 100 ? 100 : volume;
    pthread_mutex_unlock(&s->lock);
}

void Mutex(int pid, BOOL enable)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->muted = enable != 0;
    pthread_mutex_unlock(&s->lock);
}

/* at the end of the stream, start over instead of reporting its end */
void EnableLoop(int pid, BOOL enable)
{
    Source *s = lock_source(pid);
    if (!s)
        return;
    s->loop = enable != 0;
    pthread_mutex_unlock(&s->lock);
}
