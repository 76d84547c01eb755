/*
 * スタンドイン: サウンドカード (winmm.dll の waveOut)。
 * CSoundPlayCmp が呼ぶ waveOut 関数だけを持つ。音は出さず、キューに入ったバッファを
 * フォーマットのバイトレートで消費し、再生位置を報告し、ヘッダを完了にして
 * コールバックに WOM_OPEN / WOM_DONE / WOM_CLOSE を送る。libwinmm.so としてビルドする。
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define WAVERR_BADFORMAT 32
#define WOM_OPEN 0x3BB
#define WOM_CLOSE 0x3BC
#define WOM_DONE 0x3BD
#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10
#define CALLBACK_FUNCTION 0x30000
#define TIME_MS 1
#define TIME_BYTES 4

/* WaveInterop.cs の WAVEHDR と同じ並び */
typedef struct wavehdr {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct wavehdr *lpNext;
    uintptr_t reserved;
} WAVEHDR;

/* CWaveHeader.WAVEFORMATEX (Pack = 1) */
#pragma pack(push, 1)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
    uint32_t wType;
    uint32_t value;
    uint32_t pad;
} MMTIME;

typedef void (*WaveOutProc)(void *hwo, uint32_t msg, uintptr_t instance, uintptr_t p1, uintptr_t p2);

typedef struct {
    pthread_t thread;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    WAVEHDR *queue;         /* 再生待ちの先頭 */
    uint32_t bytesPerSec;
    uint64_t position;      /* 消費したバイト数 */
    int closing;
    WaveOutProc proc;
    uintptr_t instance;
} Device;

static void notify(Device *d, uint32_t msg, WAVEHDR *hdr)
{
    if (d->proc) d->proc(d, msg, d->instance, (uintptr_t)hdr, 0);
}

/* 先頭のバッファを取り出して完了にする(ロック中に呼ぶ) */
static WAVEHDR *finish_head(Device *d)
{
    WAVEHDR *h = d->queue;
    d->queue = h->lpNext;
    h->lpNext = NULL;
    h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    return h;
}

static void *player(void *arg)
{
    Device *d = arg;
    uint32_t consumed = 0;  /* 先頭バッファのうち消費した分 */
    pthread_mutex_lock(&d->lock);
    while (!d->closing) {
        if (!d->queue) {
            consumed = 0;
            pthread_cond_wait(&d->cond, &d->lock);
            continue;
        }
        /* 10ms 分ずつ消費する */
        uint32_t step = d->bytesPerSec / 100;
        if (step == 0) step = 1;
        uint32_t left = d->queue->dwBufferLength - consumed;
        if (step > left) step = left;
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        uint64_t ns = (uint64_t)step * 1000000000ULL / d->bytesPerSec;
        ts.tv_sec += (ts.tv_nsec + ns) / 1000000000ULL;
        ts.tv_nsec = (ts.tv_nsec + ns) % 1000000000ULL;
        WAVEHDR *head = d->queue;
        pthread_cond_timedwait(&d->cond, &d->lock, &ts);
        if (d->queue != head) { consumed = 0; continue; }   /* リセットされた */
        consumed += step;
        d->position += step;
        if (consumed >= head->dwBufferLength) {
            WAVEHDR *h = finish_head(d);
            consumed = 0;
            pthread_mutex_unlock(&d->lock);
            notify(d, WOM_DONE, h);
            pthread_mutex_lock(&d->lock);
        }
    }
    pthread_mutex_unlock(&d->lock);
    return NULL;
}

uint32_t waveOutOpen(void **phwo, uint32_t device, const WAVEFORMATEX *fmt, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    (void)device;
    if (!fmt || fmt->nAvgBytesPerSec == 0) return WAVERR_BADFORMAT;
    Device *d = calloc(1, sizeof(Device));
    pthread_mutex_init(&d->lock, NULL);
    pthread_cond_init(&d->cond, NULL);
    d->bytesPerSec = fmt->nAvgBytesPerSec;
    if ((flags & 0x70000) == CALLBACK_FUNCTION) d->proc = (WaveOutProc)callback;
    d->instance = instance;
    pthread_create(&d->thread, NULL, player, d);
    *phwo = d;
    notify(d, WOM_OPEN, NULL);
    return MMSYSERR_NOERROR;
}

uint32_t waveOutPrepareHeader(void *hwo, WAVEHDR *hdr, uint32_t size)
{
    (void)size;
    if (!hwo) return MMSYSERR_INVALHANDLE;
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_DONE) | WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

uint32_t waveOutUnprepareHeader(void *hwo, WAVEHDR *hdr, uint32_t size)
{
    (void)size;
    if (!hwo) return MMSYSERR_INVALHANDLE;
    hdr->dwFlags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

uint32_t waveOutWrite(void *hwo, WAVEHDR *hdr, uint32_t size)
{
    (void)size;
    Device *d = hwo;
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    hdr->lpNext = NULL;
    WAVEHDR **tail = &d->queue;
    while (*tail) tail = &(*tail)->lpNext;
    *tail = hdr;
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    return MMSYSERR_NOERROR;
}

/* 再生待ちをすべて完了にして位置を 0 に戻す */
uint32_t waveOutReset(void *hwo)
{
    Device *d = hwo;
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    WAVEHDR *done = NULL, **tail = &done;
    while (d->queue) {
        *tail = finish_head(d);
        tail = &(*tail)->lpNext;
    }
    d->position = 0;
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    while (done) {
        WAVEHDR *next = done->lpNext;
        done->lpNext = NULL;
        notify(d, WOM_DONE, done);
        done = next;
    }
    return MMSYSERR_NOERROR;
}

uint32_t waveOutGetPosition(void *hwo, MMTIME *mmt, uint32_t size)
{
    (void)size;
    Device *d = hwo;
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    uint64_t pos = d->position;
    pthread_mutex_unlock(&d->lock);
    if (mmt->wType == TIME_MS) {
        mmt->value = (uint32_t)(pos * 1000 / d->bytesPerSec);
    } else {
        mmt->wType = TIME_BYTES;
        mmt->value = (uint32_t)pos;
    }
    return MMSYSERR_NOERROR;
}

uint32_t waveOutClose(void *hwo)
{
    Device *d = hwo;
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    d->closing = 1;
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    pthread_join(d->thread, NULL);
    notify(d, WOM_CLOSE, NULL);
    pthread_mutex_destroy(&d->lock);
    pthread_cond_destroy(&d->cond);
    free(d);
    return MMSYSERR_NOERROR;
}
