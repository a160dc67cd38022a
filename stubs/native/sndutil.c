/*
 * Stand-in for the vendor sound engine SndUtil.dll.
 * It is NOT part of the RALLAREN product: it only lets the managed code that
 * P/Invokes SndUtil.dll (SndUtilImport) load and run on Linux for development
 * and tests. It plays no audio and records none: it parses WAV headers,
 * keeps parameters, writes silent recordings and raises the notifications
 * the managed side expects.
 *
 * Strings cross the boundary as UTF-16 (2-byte units, uint16_t here because
 * wchar_t is 4 bytes on Linux). Internally they are kept as UTF-8.
 */
#define _FILE_OFFSET_BITS 64
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif
#define EXPORT __attribute__((visibility("default")))

typedef uint16_t u16char;

/* Must match RALLAREN.Core.Widgets.SndUtil.SndUtilNotifyTypes */
enum SndUtilNotifyTypes {
    kNID_SndWaveform = 1,
    kNID_SndCurPlayPos = 2,
    kNID_SndPlayBegin = 3,
    kNID_SndPlayEnd = 4,
    kNID_SndRecordBegin = 5,
    kNID_SndRecordEnd = 6,
    kNID_SndScanfileBegin = 7,
    kNID_SndScanfileEnd = 8,
    kNID_SndAutogainEnd = 9,
    kNID_SndGainfileEnd = 10,
    kNID_SndAudiocheckBegin = 11,
    kNID_SndAudiocheckEnd = 12
};

/* SndUtilImport.NotifyDel */
typedef void (WINAPI *notify_fn)(int key, const u16char *value, void *user);

/* Capacity (in UTF-16 units) assumed for GetParam buffers when *len is 0 on
 * entry: the managed caller passes a byte[8192]. */
#define DEFAULT_GETPARAM_CHARS 4096
#define MAX_PARAMS 64
#define MAX_WAVE_POINTS 1000

static const u16char EMPTY_U16[1] = {0};

/* ---------- UTF-16 <-> UTF-8 ---------- */

static size_t u16len(const u16char *s)
{
    size_t n = 0;
    while (s[n] != 0)
        n++;
    return n;
}

/* Returns a malloc'ed UTF-8 copy of a NUL-terminated UTF-16 string. */
static char *u16_to_utf8(const u16char *s)
{
    size_t n, i, o = 0;
    char *out;

    if (s == NULL)
        return NULL;
    n = u16len(s);
    out = (char *)malloc(n * 3 + 1);
    if (out == NULL)
        return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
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
    out[o] = '\0';
    return out;
}

/* Converts UTF-8 to UTF-16 into out (capacity cap units, NUL included when
 * room is left). Returns the number of units written, excluding the NUL.
 * With out == NULL only counts. */
static size_t utf8_to_u16(const char *s, u16char *out, size_t cap)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t o = 0;

    while (*p) {
        uint32_t c;
        int extra;
        if (*p < 0x80) { c = *p; extra = 0; }
        else if ((*p & 0xE0) == 0xC0) { c = *p & 0x1F; extra = 1; }
        else if ((*p & 0xF0) == 0xE0) { c = *p & 0x0F; extra = 2; }
        else if ((*p & 0xF8) == 0xF0) { c = *p & 0x07; extra = 3; }
        else { c = 0xFFFD; extra = 0; }
        p++;
        while (extra-- > 0) {
            if ((*p & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = (c << 6) | (*p & 0x3F);
            p++;
        }
        if (c >= 0x10000) {
            if (out != NULL && o + 2 > cap)
                break;
            if (out != NULL) {
                out[o] = (u16char)(0xD800 + ((c - 0x10000) >> 10));
                out[o + 1] = (u16char)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            o += 2;
        } else {
            if (out != NULL && o + 1 > cap)
                break;
            if (out != NULL)
                out[o] = (u16char)c;
            o++;
        }
    }
    if (out != NULL && o < cap)
        out[o] = 0;
    return o;
}

/* ---------- parameter table ---------- */

struct param {
    char *key;
    char *value;
};

static struct param g_params[MAX_PARAMS];
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static notify_fn g_notify;

/* Caller holds g_lock. */
static struct param *find_param(const char *key)
{
    int i;
    for (i = 0; i < MAX_PARAMS; i++)
        if (g_params[i].key != NULL && strcmp(g_params[i].key, key) == 0)
            return &g_params[i];
    return NULL;
}

static int store_param(char *key, char *value)
{
    struct param *p;
    int i, ok = 0;

    pthread_mutex_lock(&g_lock);
    p = find_param(key);
    if (p != NULL) {
        free(p->value);
        p->value = value;
        free(key);
        ok = 1;
    } else {
        for (i = 0; i < MAX_PARAMS; i++) {
            if (g_params[i].key == NULL) {
                g_params[i].key = key;
                g_params[i].value = value;
                ok = 1;
                break;
            }
        }
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}

/* Returns a malloc'ed copy of the stored value, or NULL. */
static char *lookup_param(const char *key)
{
    struct param *p;
    char *v = NULL;

    pthread_mutex_lock(&g_lock);
    p = find_param(key);
    if (p != NULL && p->value != NULL)
        v = strdup(p->value);
    pthread_mutex_unlock(&g_lock);
    return v;
}

static int param_is_one(const char *key)
{
    char *v = lookup_param(key);
    int r = v != NULL && strcmp(v, "1") == 0;
    free(v);
    return r;
}

/* Calls the registered callback (never with g_lock held, the managed handler
 * may call back into SetParam). */
static void notify(int key, const char *text, void *user)
{
    notify_fn fn;
    u16char *w = NULL;
    size_t n;

    pthread_mutex_lock(&g_lock);
    fn = g_notify;
    pthread_mutex_unlock(&g_lock);
    if (fn == NULL)
        return;
    if (text != NULL && text[0] != '\0') {
        n = utf8_to_u16(text, NULL, 0);
        w = (u16char *)malloc((n + 1) * sizeof(u16char));
        if (w != NULL)
            utf8_to_u16(text, w, n + 1);
    }
    fn(key, w != NULL ? w : EMPTY_U16, user);
    free(w);
}

/* ---------- WAV ---------- */

struct wav_info {
    unsigned format;      /* 1 = PCM, 0xFFFE = extensible */
    unsigned channels;
    unsigned sample_rate;
    unsigned byte_rate;
    unsigned block_align;
    unsigned bits;
    off_t data_offset;
    uint32_t data_size;   /* clamped to the bytes present in the file */
};

static uint32_t rd32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24); }
static unsigned rd16(const unsigned char *p) { return p[0] | (p[1] << 8); }

/* Opens a RIFF/WAVE file; returns the open FILE* (positioned anywhere) and
 * fills info, or NULL when the file is missing or not a usable WAV. */
static FILE *wav_open(const char *path, struct wav_info *info)
{
    unsigned char hdr[12], ch[8], fmt[16];
    int have_fmt = 0;
    off_t file_size, pos;
    FILE *fp;

    if (path == NULL)
        return NULL;
    fp = fopen(path, "rb");
    if (fp == NULL)
        return NULL;
    memset(info, 0, sizeof *info);
    if (fseeko(fp, 0, SEEK_END) != 0 || (file_size = ftello(fp)) < 0 || fseeko(fp, 0, SEEK_SET) != 0)
        goto bad;
    if (fread(hdr, 1, 12, fp) != 12 || memcmp(hdr, "RIFF", 4) != 0 || memcmp(hdr + 8, "WAVE", 4) != 0)
        goto bad;
    pos = 12;
    while (pos + 8 <= file_size) {
        uint32_t size;
        if (fseeko(fp, pos, SEEK_SET) != 0 || fread(ch, 1, 8, fp) != 8)
            goto bad;
        size = rd32(ch + 4);
        if (memcmp(ch, "fmt ", 4) == 0) {
            if (size < 16 || fread(fmt, 1, 16, fp) != 16)
                goto bad;
            info->format = rd16(fmt);
            info->channels = rd16(fmt + 2);
            info->sample_rate = rd32(fmt + 4);
            info->byte_rate = rd32(fmt + 8);
            info->block_align = rd16(fmt + 12);
            info->bits = rd16(fmt + 14);
            have_fmt = 1;
        } else if (memcmp(ch, "data", 4) == 0) {
            off_t avail = file_size - (pos + 8);
            if (!have_fmt || info->byte_rate == 0)
                goto bad;
            info->data_offset = pos + 8;
            info->data_size = ((off_t)size > avail) ? (uint32_t)avail : size;
            if (info->data_size == 0)
                goto bad;
            return fp;
        }
        pos += 8 + (off_t)size + (size & 1);
    }
bad:
    fclose(fp);
    return NULL;
}

/* wav_open for a UTF-16 path handed in by the caller; *fileLen starts at 0. */
static FILE *wav_open_u16(const u16char *file, int *fileLen, struct wav_info *info)
{
    char *path;
    FILE *fp;

    if (fileLen != NULL)
        *fileLen = 0;
    if (file == NULL || fileLen == NULL)
        return NULL;
    path = u16_to_utf8(file);
    fp = wav_open(path, info);
    free(path);
    return fp;
}

/* Duration in milliseconds, rounded up, at least 1 for non-empty data. */
static int wav_duration_ms(const struct wav_info *info)
{
    uint64_t ms = ((uint64_t)info->data_size * 1000u + info->byte_rate - 1) / info->byte_rate;
    return ms > INT_MAX ? INT_MAX : (int)ms;
}

static int write_silent_wav(const char *path, unsigned ms)
{
    const unsigned rate = 16000, bits = 16, channels = 1;
    const unsigned byte_rate = rate * channels * bits / 8;
    uint32_t data_size = (uint32_t)((uint64_t)byte_rate * ms / 1000u) & ~1u;
    unsigned char h[44];
    char zeros[4096];
    uint32_t left;
    FILE *fp = fopen(path, "wb");

    if (fp == NULL)
        return 0;
    memcpy(h, "RIFF", 4);
    h[4] = (unsigned char)(36 + data_size); h[5] = (unsigned char)((36 + data_size) >> 8);
    h[6] = (unsigned char)((36 + data_size) >> 16); h[7] = (unsigned char)((36 + data_size) >> 24);
    memcpy(h + 8, "WAVEfmt ", 8);
    h[16] = 16; h[17] = h[18] = h[19] = 0;
    h[20] = 1; h[21] = 0;                         /* PCM */
    h[22] = (unsigned char)channels; h[23] = 0;
    h[24] = (unsigned char)rate; h[25] = (unsigned char)(rate >> 8); h[26] = (unsigned char)(rate >> 16); h[27] = 0;
    h[28] = (unsigned char)byte_rate; h[29] = (unsigned char)(byte_rate >> 8); h[30] = (unsigned char)(byte_rate >> 16); h[31] = 0;
    h[32] = (unsigned char)(channels * bits / 8); h[33] = 0;
    h[34] = (unsigned char)bits; h[35] = 0;
    memcpy(h + 36, "data", 4);
    h[40] = (unsigned char)data_size; h[41] = (unsigned char)(data_size >> 8);
    h[42] = (unsigned char)(data_size >> 16); h[43] = (unsigned char)(data_size >> 24);
    memset(zeros, 0, sizeof zeros);
    if (fwrite(h, 1, 44, fp) != 44) {
        fclose(fp);
        return 0;
    }
    for (left = data_size; left > 0;) {
        size_t chunk = left > sizeof zeros ? sizeof zeros : left;
        if (fwrite(zeros, 1, chunk, fp) != chunk) {
            fclose(fp);
            return 0;
        }
        left -= (uint32_t)chunk;
    }
    return fclose(fp) == 0;
}

/* Builds "p1|p2|..." of up to MAX_WAVE_POINTS peak samples (first channel of
 * 16-bit PCM). Returns a malloc'ed string or NULL for other formats. */
static char *wav_waveform(FILE *fp, const struct wav_info *info)
{
    uint32_t frames, per_point, points, i, j;
    char *text, *t;
    unsigned char s[2];

    if (info->bits != 16 || info->block_align < 2 || (info->format != 1 && info->format != 0xFFFE))
        return NULL;
    frames = info->data_size / info->block_align;
    if (frames == 0)
        return NULL;
    points = frames < MAX_WAVE_POINTS ? frames : MAX_WAVE_POINTS;
    per_point = frames / points;
    text = (char *)malloc((size_t)points * 8 + 1);
    if (text == NULL)
        return NULL;
    t = text;
    *t = '\0';
    for (i = 0; i < points; i++) {
        int peak = 0;
        for (j = 0; j < per_point; j++) {
            int v;
            off_t off = info->data_offset + ((off_t)i * per_point + j) * info->block_align;
            if (fseeko(fp, off, SEEK_SET) != 0 || fread(s, 1, 2, fp) != 2)
                break;
            v = (int16_t)(s[0] | (s[1] << 8));
            if ((v < 0 ? -v : v) > (peak < 0 ? -peak : peak))
                peak = v;
        }
        if (peak > 32767)
            peak = 32767;
        t += sprintf(t, i == 0 ? "%d" : "|%d", peak);
    }
    return text;
}

/* ---------- exports ---------- */

EXPORT int WINAPI SetParam(const u16char *key, const u16char *value)
{
    char *k, *v;

    if (key == NULL)
        return 0;
    k = u16_to_utf8(key);
    v = value != NULL ? u16_to_utf8(value) : strdup("");
    if (k == NULL || v == NULL || k[0] == '\0') {
        free(k);
        free(v);
        return 0;
    }
    if (strcmp(k, "notify") == 0) {
        /* decimal text of the callback pointer (IntPtr.ToString()) */
        char *end;
        long long addr = strtoll(v, &end, 10);
        if (end == v) {
            free(k);
            free(v);
            return 0;
        }
        pthread_mutex_lock(&g_lock);
        g_notify = (notify_fn)(uintptr_t)(intptr_t)addr;
        pthread_mutex_unlock(&g_lock);
    }
    return store_param(k, v);
}

/*
 * "play_param": the buffer holds a JSON request such as {"pause":"1"}; the
 * stand-in accepts it and leaves the buffer untouched, so the caller reads its
 * request back (= acknowledged). Other keys: the stored value is written as
 * UTF-16 into value, *len = number of chars. "get_playvol"/"get_recvol" return
 * what was set with "set_playvol"/"set_recvol" (default 100).
 * *len on entry is the buffer capacity in chars; 0 means DEFAULT_GETPARAM_CHARS.
 */
EXPORT int WINAPI GetParam(const u16char *key, u16char *value, int *len)
{
    char *k, *v;
    size_t cap, n;

    if (key == NULL || len == NULL)
        return -1;
    k = u16_to_utf8(key);
    if (k == NULL)
        return -1;
    if (strcmp(k, "play_param") == 0) {
        free(k);
        return 0;
    }
    if (strcmp(k, "get_playvol") == 0)
        v = lookup_param("set_playvol");
    else if (strcmp(k, "get_recvol") == 0)
        v = lookup_param("set_recvol");
    else
        v = lookup_param(k);
    if (v == NULL)
        v = strdup(strncmp(k, "get_", 4) == 0 && strstr(k, "vol") != NULL ? "100" : "");
    free(k);
    if (v == NULL)
        return -1;

    cap = *len > 0 ? (size_t)*len : DEFAULT_GETPARAM_CHARS;
    if (value == NULL) {
        *len = (int)utf8_to_u16(v, NULL, 0);
    } else {
        n = utf8_to_u16(v, value, cap);
        *len = (int)n;
    }
    free(v);
    return 0;
}

/* Validates the WAV, reports its duration (ms) in *fileLen and raises
 * kNID_SndPlayBegin. No audio is produced. */
EXPORT int WINAPI Play(const u16char *file, int *fileLen, void *pUserData)
{
    struct wav_info info;
    FILE *fp;

    fp = wav_open_u16(file, fileLen, &info);
    if (fp == NULL)
        return 0;
    fclose(fp);
    *fileLen = wav_duration_ms(&info);
    notify(kNID_SndPlayBegin, "", pUserData);
    return 1;
}

EXPORT int WINAPI Stop(void)
{
    return 1;
}

/* Scans the WAV: kNID_SndScanfileBegin, kNID_SndWaveform (16-bit PCM only,
 * when "notify_waveform" is "1"), kNID_SndScanfileEnd. *fileLen receives the
 * duration in units of 100 ms (the managed caller divides by 10 for seconds). */
EXPORT int WINAPI Scanfile(const u16char *file, int *fileLen, void *pUserData)
{
    struct wav_info info;
    char *wave;
    FILE *fp;

    fp = wav_open_u16(file, fileLen, &info);
    if (fp == NULL)
        return 0;
    *fileLen = (wav_duration_ms(&info) + 99) / 100;
    notify(kNID_SndScanfileBegin, "", pUserData);
    if (param_is_one("notify_waveform")) {
        wave = wav_waveform(fp, &info);
        if (wave != NULL)
            notify(kNID_SndWaveform, wave, pUserData);
        free(wave);
    }
    fclose(fp);
    notify(kNID_SndScanfileEnd, "", pUserData);
    return 1;
}

/* "Records" length * 100 ms of silence (16 kHz, 16-bit, mono) into file,
 * raising kNID_SndRecordBegin and kNID_SndRecordEnd. */
EXPORT int WINAPI Record(const u16char *file, int length, void *pUserData)
{
    char *path;
    int ok;

    if (file == NULL || length < 0)
        return 0;
    path = u16_to_utf8(file);
    if (path == NULL || path[0] == '\0') {
        free(path);
        return 0;
    }
    notify(kNID_SndRecordBegin, "", pUserData);
    ok = write_silent_wav(path, (unsigned)length * 100u);
    free(path);
    notify(kNID_SndRecordEnd, "", pUserData);
    return ok;
}

/* Gain checks always succeed: the end notification carries agc_code 0. */
EXPORT int WINAPI Autogain(const u16char *file, int *fileLen, void *pUserData)
{
    if (file == NULL || fileLen == NULL)
        return 0;
    notify(kNID_SndAutogainEnd, "{\"agc_code\":0,\"msg\":\"ok\"}", pUserData);
    return 1;
}

EXPORT int WINAPI Gainfile(const u16char *file, int *fileLen, void *pUserData)
{
    if (file == NULL || fileLen == NULL)
        return 0;
    notify(kNID_SndGainfileEnd, "{\"agc_code\":0,\"msg\":\"ok\"}", pUserData);
    return 1;
}

EXPORT int WINAPI Audiocheck(const u16char *file, int *fileLen, void *pUserData)
{
    if (file == NULL || fileLen == NULL)
        return 0;
    notify(kNID_SndAudiocheckBegin, "", pUserData);
    notify(kNID_SndAudiocheckEnd, "", pUserData);
    return 1;
}

/* "Converts" by copying the source file to the destination. */
EXPORT int WINAPI Converter(const u16char *sourceFile, const u16char *destFile)
{
    char *src, *dst;
    FILE *in = NULL, *out = NULL;
    char buf[65536];
    size_t n;
    int ok = 0;

    if (sourceFile == NULL || destFile == NULL)
        return 0;
    src = u16_to_utf8(sourceFile);
    dst = u16_to_utf8(destFile);
    if (src == NULL || dst == NULL || src[0] == '\0' || dst[0] == '\0')
        goto done;
    in = fopen(src, "rb");
    if (in == NULL)
        goto done;
    out = fopen(dst, "wb");
    if (out == NULL)
        goto done;
    ok = 1;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) {
        if (fwrite(buf, 1, n, out) != n) {
            ok = 0;
            break;
        }
    }
    if (ferror(in))
        ok = 0;
done:
    if (in != NULL)
        fclose(in);
    if (out != NULL && fclose(out) != 0)
        ok = 0;
    free(src);
    free(dst);
    return ok;
}
