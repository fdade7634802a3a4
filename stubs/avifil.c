/*
 * Stand-in for avifil32 (Video for Windows' AVIFile library), with only the functions colga's
 * AVI window calls. It is not the Windows implementation. It reads and writes RIFF AVI files
 * ('AVI ' form, hdrl/avih/strl/strh/strf, movi with NNdb/NNdc chunks, idx1) holding one
 * uncompressed (BI_RGB, 8/16/24/32-bit DIB) video stream; other streams are skipped. A
 * compressed video stream opens and reads raw, but AVIStreamGetFrameOpen returns NULL for it
 * as Windows does without a decompressor. The handles are plain reference-counted structs;
 * struct layouts follow the Windows ones (64-bit pointers), as src/NativeTypes.cs declares.
 */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define AVIERR_OK 0
#define AVIERR_BADFORMAT ((int32_t)0x80044066)
#define AVIERR_MEMORY ((int32_t)0x80044067)
#define AVIERR_BADPARAM ((int32_t)0x8004406A)
#define AVIERR_FILEWRITE ((int32_t)0x8004406E)
#define AVIERR_FILEOPEN ((int32_t)0x8004406F)
#define AVIERR_NOCOMPRESSOR ((int32_t)0x80044071)
#define AVIERR_READONLY ((int32_t)0x80044072)
#define AVIERR_NODATA ((int32_t)0x80044073)
#define AVIERR_BUFFERTOOSMALL ((int32_t)0x80044074)
#define FCC(a, b, c, d) ((uint32_t)(a) | (uint32_t)(b) << 8 | (uint32_t)(c) << 16 | (uint32_t)(d) << 24)
#define OF_CREATE 0x1000
#define AVIIF_KEYFRAME 0x10

typedef struct {
    uint32_t fccType, fccHandler, dwFlags, dwCaps;
    uint16_t wPriority, wLanguage;
    uint32_t dwScale, dwRate, dwStart, dwLength, dwInitialFrames, dwSuggestedBufferSize;
    uint32_t dwQuality, dwSampleSize;
    int32_t rcFrame[4];
    uint32_t dwEditCount, dwFormatChangeCount;
    uint16_t szName[64];
} AVISTREAMINFOW;

typedef struct {
    uint32_t fccType, fccHandler, dwKeyFrameEvery, dwQuality, dwBytesPerSecond, dwFlags;
    void *lpFormat;
    uint32_t cbFormat;
    void *lpParms;
    uint32_t cbParms, dwInterleaveEvery;
} AVICOMPRESSOPTIONS;

typedef struct {
    uint32_t biSize;
    int32_t biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    uint32_t biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

typedef struct AviFile AviFile;
typedef struct {
    long pos;       /* file offset of the chunk's data */
    uint32_t size, flags;
} Frame;
typedef struct {
    int refs;
    AviFile *file;
    AVISTREAMINFOW info;
    unsigned char *format;
    int format_size;
    Frame *frames;
    int count, cap;
    uint32_t max_size;
} AviStream;
struct AviFile {
    int refs, writing;
    FILE *fp;
    char *path;     /* writing: the final name; the data goes to path + ".tmp" until release */
    AviStream *stream;
    long movi;      /* writing: offset of the 'movi' form type */
};
typedef struct {
    AviStream *stream;
    unsigned char *dib;
} GetFrame;

static uint32_t rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static void wr32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static void wr16(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; }

static void add_frame(AviStream *s, Frame fr)
{
    if (s->count == s->cap) {
        s->cap = s->cap ? s->cap * 2 : 64;
        s->frames = realloc(s->frames, s->cap * sizeof(Frame));
    }
    s->frames[s->count++] = fr;
}

/* The path comes from C# as UTF-16; fopen wants UTF-8. */
static char *utf8_path(const uint16_t *w)
{
    size_t n = 0, o = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = c;
        else if (c < 0x800) { s[o++] = 0xC0 | c >> 6; s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | c >> 12; s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | c >> 18; s[o++] = 0x80 | (c >> 12 & 0x3F); s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

void AVIFileInit(void)
{
}

void AVIFileExit(void)
{
}

/* Walks the chunks in [pos, end): lists are entered, the first video stream's strh and strf
 * are kept, and its NNdb/NNdc chunks inside movi become the frames. */
static void walk(AviFile *f, long pos, long end, int in_movi, int *nstreams, int *video)
{
    unsigned char h[12];
    while (pos + 8 <= end && fseek(f->fp, pos, SEEK_SET) == 0 && fread(h, 1, 8, f->fp) == 8) {
        uint32_t id = rd32(h), size = rd32(h + 4);
        long data = pos + 8, next = data + size + (size & 1);
        AviStream *s = f->stream;
        if ((id == FCC('L', 'I', 'S', 'T') || id == FCC('R', 'I', 'F', 'F')) && fread(h + 8, 1, 4, f->fp) == 4) {
            uint32_t type = rd32(h + 8);
            if (type == FCC('s', 't', 'r', 'l'))
                ++*nstreams;
            walk(f, data + 4, next < end ? next : end, in_movi || type == FCC('m', 'o', 'v', 'i'), nstreams, video);
        } else if (id == FCC('s', 't', 'r', 'h') && *video < 0 && size >= 48) {
            unsigned char b[56] = { 0 };
            if (fread(b, 1, size < 56 ? size : 56, f->fp) >= 48 && rd32(b) == FCC('v', 'i', 'd', 's')) {
                *video = *nstreams - 1;
                AVISTREAMINFOW *i = &s->info;
                i->fccType = rd32(b);
                i->fccHandler = rd32(b + 4);
                i->dwFlags = rd32(b + 8);
                i->wPriority = b[12] | b[13] << 8;
                i->wLanguage = b[14] | b[15] << 8;
                i->dwInitialFrames = rd32(b + 16);
                i->dwScale = rd32(b + 20);
                i->dwRate = rd32(b + 24);
                i->dwStart = rd32(b + 28);
                i->dwSuggestedBufferSize = rd32(b + 36);
                i->dwQuality = rd32(b + 40);
                i->dwSampleSize = rd32(b + 44);
                for (int k = 0; k < 4; k++)
                    i->rcFrame[k] = (int16_t)(b[48 + k * 2] | b[49 + k * 2] << 8);
            }
        } else if (id == FCC('s', 't', 'r', 'f') && *video >= 0 && *video == *nstreams - 1 && !s->format && size >= 40) {
            s->format = calloc(1, size);
            s->format_size = fread(s->format, 1, size, f->fp);
        } else if (in_movi && *video >= 0 && h[0] >= '0' && h[0] <= '9' && h[1] >= '0' && h[1] <= '9'
                   && (h[0] - '0') * 10 + (h[1] - '0') == *video && h[2] == 'd'
                   && (h[3] == 'b' || h[3] == 'c')) {
            add_frame(s, (Frame){ data, size, AVIIF_KEYFRAME });
        }
        pos = next;
    }
}

static void stream_free(AviStream *s);
uint32_t AVIStreamRelease(AviStream *s);

int32_t AVIFileOpenW(AviFile **ppfile, const uint16_t *szFile, uint32_t mode, void *handler)
{
    char *path = utf8_path(szFile);
    AviFile *f = calloc(1, sizeof(AviFile));
    f->refs = 1;
    *ppfile = NULL;
    if (mode & OF_CREATE) {
        char *tmp = malloc(strlen(path) + 5);
        sprintf(tmp, "%s.tmp", path);
        f->fp = fopen(tmp, "wb");
        free(tmp);
        f->writing = 1;
        f->path = path;
        if (!f->fp) { free(path); free(f); return AVIERR_FILEOPEN; }
        *ppfile = f;
        return AVIERR_OK;
    }
    f->fp = fopen(path, "rb");
    free(path);
    if (!f->fp) { free(f); return AVIERR_FILEOPEN; }
    unsigned char h[12];
    if (fread(h, 1, 12, f->fp) != 12 || rd32(h) != FCC('R', 'I', 'F', 'F') || rd32(h + 8) != FCC('A', 'V', 'I', ' ')) {
        fclose(f->fp);
        free(f);
        return AVIERR_BADFORMAT;
    }
    fseek(f->fp, 0, SEEK_END);
    long len = ftell(f->fp);
    int nstreams = 0, video = -1;
    AviStream *s = f->stream = calloc(1, sizeof(AviStream));
    s->refs = 1;
    s->file = f;
    walk(f, 0, len, 0, &nstreams, &video);
    if (video < 0 || !s->format) {
        /* No video stream: the file opens, AVIFileGetStream finds nothing. */
        stream_free(s);
        f->stream = NULL;
    } else {
        s->info.dwLength = s->count;
        BITMAPINFOHEADER *bi = (BITMAPINFOHEADER *)s->format;
        if (!s->info.rcFrame[2] && !s->info.rcFrame[3]) {
            s->info.rcFrame[2] = bi->biWidth;
            s->info.rcFrame[3] = abs(bi->biHeight);
        }
    }
    *ppfile = f;
    return AVIERR_OK;
}

int32_t AVIFileGetStream(AviFile *f, AviStream **ppavi, uint32_t fccType, int32_t lParam)
{
    *ppavi = NULL;
    if (!f->stream || f->writing || lParam != 0 || (fccType != 0 && fccType != FCC('v', 'i', 'd', 's')))
        return AVIERR_NODATA;
    /* The file holds its video stream; each handle given out adds a reference. */
    f->stream->refs++;
    f->refs++;
    *ppavi = f->stream;
    return AVIERR_OK;
}

int32_t AVIFileCreateStreamW(AviFile *f, AviStream **ppavi, const AVISTREAMINFOW *psi)
{
    *ppavi = NULL;
    if (!f->writing)
        return AVIERR_READONLY;
    if (f->stream)
        return AVIERR_BADPARAM;
    AviStream *s = f->stream = calloc(1, sizeof(AviStream));
    s->refs = 2;
    s->file = f;
    s->info = *psi;
    s->info.dwLength = 0;
    f->refs++;
    *ppavi = s;
    return AVIERR_OK;
}

int32_t AVIStreamInfoW(AviStream *s, AVISTREAMINFOW *psi, int32_t lSize)
{
    memcpy(psi, &s->info, lSize < (int32_t)sizeof(AVISTREAMINFOW) ? lSize : (int32_t)sizeof(AVISTREAMINFOW));
    return AVIERR_OK;
}

int32_t AVIStreamLength(AviStream *s) { return s->count; }

int32_t AVIStreamStart(AviStream *s) { return s->info.dwStart; }

int32_t AVIStreamReadFormat(AviStream *s, int32_t lPos, void *lpFormat, int32_t *lpcbFormat)
{
    if (lpFormat)
        memcpy(lpFormat, s->format, *lpcbFormat < s->format_size ? *lpcbFormat : s->format_size);
    *lpcbFormat = s->format_size;
    return AVIERR_OK;
}

/* Reads one frame's stored bytes; with no buffer it only tells their size. */
int32_t AVIStreamRead(AviStream *s, int32_t lStart, int32_t lSamples, void *lpBuffer, int32_t cbBuffer,
                      int32_t *plBytes, int32_t *plSamples)
{
    int32_t i = lStart - (int32_t)s->info.dwStart;
    if (s->file->writing || i < 0 || i >= s->count)
        return AVIERR_NODATA;
    Frame *fr = &s->frames[i];
    if (plBytes) *plBytes = fr->size;
    if (plSamples) *plSamples = 1;
    if (!lpBuffer)
        return AVIERR_OK;
    if ((uint32_t)cbBuffer < fr->size)
        return AVIERR_BUFFERTOOSMALL;
    fseek(s->file->fp, fr->pos, SEEK_SET);
    return fread(lpBuffer, 1, fr->size, s->file->fp) == fr->size ? AVIERR_OK : AVIERR_NODATA;
}

GetFrame *AVIStreamGetFrameOpen(AviStream *s, BITMAPINFOHEADER *lpbiWanted)
{
    BITMAPINFOHEADER *bi = (BITMAPINFOHEADER *)s->format;
    /* Only uncompressed DIBs are "decompressed"; a compressed stream has no decoder here. */
    if (s->file->writing || bi->biCompression != 0 || (bi->biBitCount != 8 && bi->biBitCount != 16
        && bi->biBitCount != 24 && bi->biBitCount != 32) || bi->biWidth <= 0 || bi->biHeight == 0)
        return NULL;
    GetFrame *g = calloc(1, sizeof(GetFrame));
    g->stream = s;
    s->refs++;
    s->file->refs++;
    return g;
}

/* Returns the frame as a packed DIB: header, palette (biClrUsed entries), then the rows. */
void *AVIStreamGetFrame(GetFrame *g, int32_t lPos)
{
    AviStream *s = g->stream;
    BITMAPINFOHEADER *src = (BITMAPINFOHEADER *)s->format;
    int32_t i = lPos - (int32_t)s->info.dwStart;
    if (i < 0 || i >= s->count)
        return NULL;
    uint32_t colors = src->biClrUsed;
    if (src->biBitCount == 8 && colors == 0)
        colors = 256;
    uint32_t stride = (src->biWidth * src->biBitCount + 31) / 32 * 4;
    uint32_t bits = stride * (uint32_t)abs(src->biHeight);
    free(g->dib);
    g->dib = calloc(1, 40 + colors * 4 + bits);
    BITMAPINFOHEADER *bi = (BITMAPINFOHEADER *)g->dib;
    memcpy(bi, src, 40);
    bi->biSize = 40;
    bi->biClrUsed = colors;
    bi->biSizeImage = bits;
    long avail = s->format_size - (long)src->biSize;
    memcpy(g->dib + 40, s->format + src->biSize, avail < 0 ? 0 : avail < colors * 4 ? avail : colors * 4);
    Frame *fr = &s->frames[i];
    fseek(s->file->fp, fr->pos, SEEK_SET);
    if (fread(g->dib + 40 + colors * 4, 1, fr->size < bits ? fr->size : bits, s->file->fp) == 0 && fr->size)
        return NULL;
    return g->dib;
}

int32_t AVIStreamGetFrameClose(GetFrame *g)
{
    AviStream *s = g->stream;
    free(g->dib);
    free(g);
    AVIStreamRelease(s);
    return AVIERR_OK;
}

int32_t AVIStreamSetFormat(AviStream *s, int32_t lPos, void *lpFormat, int32_t cbFormat)
{
    if (!s->file->writing)
        return AVIERR_READONLY;
    if (s->count || cbFormat < 40)
        return AVIERR_BADFORMAT;
    free(s->format);
    s->format = malloc(cbFormat);
    memcpy(s->format, lpFormat, cbFormat);
    s->format_size = cbFormat;
    return AVIERR_OK;
}

/* Builds RIFF/hdrl and the movi list header for the counts so far; the same size every time,
 * so it is written before the first frame and again over itself when the file is finished. */
static long write_headers(AviFile *f, long riff_end, long movi_end)
{
    AviStream *s = f->stream;
    BITMAPINFOHEADER *bi = (BITMAPINFOHEADER *)s->format;
    AVISTREAMINFOW *i = &s->info;
    int fs = (s->format_size + 1) & ~1;
    long n = 12 + 12 + 64 + 12 + 64 + 8 + fs + 12;
    unsigned char *h = calloc(1, n), *p = h;
    uint32_t scale = i->dwScale ? i->dwScale : 1, rate = i->dwRate ? i->dwRate : 1;
    wr32(p, FCC('R', 'I', 'F', 'F')); wr32(p + 4, riff_end - 8); wr32(p + 8, FCC('A', 'V', 'I', ' '));
    wr32(p + 12, FCC('L', 'I', 'S', 'T')); wr32(p + 16, n - 12 - 20); wr32(p + 20, FCC('h', 'd', 'r', 'l'));
    p += 24;
    wr32(p, FCC('a', 'v', 'i', 'h')); wr32(p + 4, 56);
    wr32(p + 8, (uint32_t)(1000000.0 * scale / rate));
    wr32(p + 12, (uint32_t)((double)s->max_size * rate / scale));
    wr32(p + 20, 0x10);     /* AVIF_HASINDEX */
    wr32(p + 24, s->count);
    wr32(p + 32, 1);
    wr32(p + 36, s->max_size);
    wr32(p + 40, bi->biWidth);
    wr32(p + 44, abs(bi->biHeight));
    p += 64;
    wr32(p, FCC('L', 'I', 'S', 'T')); wr32(p + 4, 4 + 64 + 8 + fs); wr32(p + 8, FCC('s', 't', 'r', 'l'));
    p += 12;
    wr32(p, FCC('s', 't', 'r', 'h')); wr32(p + 4, 56);
    wr32(p + 8, FCC('v', 'i', 'd', 's'));
    wr32(p + 12, i->fccHandler);
    wr32(p + 16, i->dwFlags);
    wr16(p + 20, i->wPriority); wr16(p + 22, i->wLanguage);
    wr32(p + 28, scale);
    wr32(p + 32, rate);
    wr32(p + 36, i->dwStart);
    wr32(p + 40, s->count);
    wr32(p + 44, s->max_size);
    wr32(p + 48, i->dwQuality);
    for (int k = 0; k < 4; k++)
        wr16(p + 56 + k * 2, k < 2 ? i->rcFrame[k] : k == 2 ? bi->biWidth : abs(bi->biHeight));
    p += 64;
    wr32(p, FCC('s', 't', 'r', 'f')); wr32(p + 4, s->format_size);
    memcpy(p + 8, s->format, s->format_size);
    p += 8 + fs;
    wr32(p, FCC('L', 'I', 'S', 'T')); wr32(p + 4, movi_end - (n - 4)); wr32(p + 8, FCC('m', 'o', 'v', 'i'));
    fseek(f->fp, 0, SEEK_SET);
    fwrite(h, 1, n, f->fp);
    free(h);
    return n;
}

/* Appends frames as 00db chunks (00dc when the format is compressed). */
int32_t AVIStreamWrite(AviStream *s, int32_t lStart, int32_t lSamples, void *lpBuffer, int32_t cbBuffer,
                       uint32_t dwFlags, int32_t *plSampWritten, int32_t *plBytesWritten)
{
    AviFile *f = s->file;
    if (!f->writing)
        return AVIERR_READONLY;
    if (!s->format)
        return AVIERR_BADFORMAT;
    if (!f->movi)
        f->movi = write_headers(f, 0, 0) - 4;
    fseek(f->fp, 0, SEEK_END);
    long pos = ftell(f->fp);
    unsigned char h[8];
    wr32(h, FCC('0', '0', 'd', ((BITMAPINFOHEADER *)s->format)->biCompression ? 'c' : 'b'));
    wr32(h + 4, cbBuffer);
    if (fwrite(h, 1, 8, f->fp) != 8 || fwrite(lpBuffer, 1, cbBuffer, f->fp) != (size_t)cbBuffer
        || ((cbBuffer & 1) && fputc(0, f->fp) == EOF))
        return AVIERR_FILEWRITE;
    add_frame(s, (Frame){ pos, cbBuffer, dwFlags & AVIIF_KEYFRAME });
    if ((uint32_t)cbBuffer > s->max_size)
        s->max_size = cbBuffer;
    if (plSampWritten) *plSampWritten = lSamples;
    if (plBytesWritten) *plBytesWritten = cbBuffer;
    return AVIERR_OK;
}

/* A written file is finished when its last reference goes: idx1 (offsets from 'movi'), the
 * headers again with the final counts, then the temporary file takes the asked name. */
static void finish(AviFile *f)
{
    AviStream *s = f->stream;
    if (s && s->format) {
        if (!f->movi)
            f->movi = write_headers(f, 0, 0) - 4;
        fseek(f->fp, 0, SEEK_END);
        long movi_end = ftell(f->fp);
        unsigned char e[16];
        wr32(e, FCC('i', 'd', 'x', '1'));
        wr32(e + 4, s->count * 16);
        fwrite(e, 1, 8, f->fp);
        for (int i = 0; i < s->count; i++) {
            wr32(e, FCC('0', '0', 'd', ((BITMAPINFOHEADER *)s->format)->biCompression ? 'c' : 'b'));
            wr32(e + 4, s->frames[i].flags);
            wr32(e + 8, s->frames[i].pos - f->movi);
            wr32(e + 12, s->frames[i].size);
            fwrite(e, 1, 16, f->fp);
        }
        write_headers(f, movi_end + 8 + s->count * 16, movi_end);
    }
    fclose(f->fp);
    f->fp = NULL;
    char *tmp = malloc(strlen(f->path) + 5);
    sprintf(tmp, "%s.tmp", f->path);
    if (s && s->format)
        rename(tmp, f->path);
    else
        remove(tmp);
    free(tmp);
    free(f->path);
}

static void stream_free(AviStream *s)
{
    AviFile *f = s->file;
    free(s->format);
    free(s->frames);
    free(s);
    if (f->stream == s)
        f->stream = NULL;
}

static int file_release(AviFile *f)
{
    if (--f->refs > 0)
        return f->refs;
    if (f->writing)
        finish(f);
    else if (f->fp)
        fclose(f->fp);
    if (f->stream)
        stream_free(f->stream);
    free(f);
    return 0;
}

/* Every stream and frame handle also holds a reference to its file; the file holds its stream
 * until its own last reference goes. */
uint32_t AVIStreamRelease(AviStream *s)
{
    AviFile *f = s->file;
    int left = --s->refs;
    file_release(f);
    return left;
}

uint32_t AVIFileRelease(AviFile *f) { return file_release(f); }

/* Asks nothing: every stream gets "full frames (uncompressed)". Returns TRUE as for OK. */
int32_t AVISaveOptions(void *hwnd, uint32_t uiFlags, int32_t nStreams, AviStream **ppavi, AVICOMPRESSOPTIONS **plpOptions)
{
    for (int i = 0; i < nStreams; i++) {
        memset(plpOptions[i], 0, sizeof(AVICOMPRESSOPTIONS));
        plpOptions[i]->fccType = FCC('v', 'i', 'd', 's');
        plpOptions[i]->fccHandler = FCC('D', 'I', 'B', ' ');
    }
    return 1;
}

int32_t AVISaveOptionsFree(int32_t nStreams, AVICOMPRESSOPTIONS **plpOptions)
{
    for (int i = 0; i < nStreams; i++) {
        free(plpOptions[i]->lpFormat);
        free(plpOptions[i]->lpParms);
        plpOptions[i]->lpFormat = plpOptions[i]->lpParms = NULL;
    }
    return AVIERR_OK;
}

/* Only "no compression" exists here, so the compressed stream is the source itself, with one
 * more reference that the caller releases. */
int32_t AVIMakeCompressedStream(AviStream **ppsCompressed, AviStream *psSource, AVICOMPRESSOPTIONS *lpOptions, void *pclsid)
{
    *ppsCompressed = NULL;
    if (lpOptions && lpOptions->fccHandler != 0 && lpOptions->fccHandler != FCC('D', 'I', 'B', ' '))
        return AVIERR_NOCOMPRESSOR;
    psSource->refs++;
    psSource->file->refs++;
    *ppsCompressed = psSource;
    return AVIERR_OK;
}
