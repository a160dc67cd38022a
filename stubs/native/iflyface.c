/*
 * Stand-in for the vendor face recognition engine IflyFaceEngine.dll.
 * It is NOT part of the RALLAREN product: it only lets the managed code that
 * P/Invokes IflyFaceEngine.dll load and run on Linux for development and tests.
 * The "feature" is a normalised byte histogram of the image file (128 bins)
 * and the comparison is the cosine similarity, so identical files score 1.0;
 * it recognises no faces.
 */
#include <math.h>
#include <stdio.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif
#define EXPORT __attribute__((visibility("default")))

/* Must match RALLAREN.Core.Widgets.IflyFaceEngine.ErrorCode */
#define MOK 0
#define MERR_INVALID_PARAM 2
#define MERR_FILE_READ 3

#define FEA_DIM 128

static int dummy_rd_inst;
static int dummy_rv_inst;

EXPORT int WINAPI IIFRDInit(const char *resPath, void *reserved) { (void)resPath; (void)reserved; return MOK; }
EXPORT int WINAPI IIFRVInit(const char *resPath, void *reserved) { (void)resPath; (void)reserved; return MOK; }
EXPORT int WINAPI IIFRAInit(const char *resPath, void *reserved) { (void)resPath; (void)reserved; return MOK; }
EXPORT int WINAPI IIFRDUnInit(void) { return MOK; }
EXPORT int WINAPI IIFRVUnInit(void) { return MOK; }
EXPORT int WINAPI IIFRAUnInit(void) { return MOK; }

EXPORT int WINAPI IIFRDCreateInst(void **inst)
{
    if (inst == NULL)
        return MERR_INVALID_PARAM;
    *inst = &dummy_rd_inst;
    return MOK;
}

EXPORT int WINAPI IIFRVCreateInst(void **inst)
{
    if (inst == NULL)
        return MERR_INVALID_PARAM;
    *inst = &dummy_rv_inst;
    return MOK;
}

EXPORT int WINAPI IIFRDDestroyInst(void *inst) { (void)inst; return MOK; }
EXPORT int WINAPI IIFRVDestroyInst(void *inst) { (void)inst; return MOK; }

/*
 * Reads imageFile and returns a vector of FEA_DIM floats in *fea
 * (*feaSize = size in bytes). The memory is owned by the engine (the callers
 * never free it): it stays valid until the next call on the same thread.
 */
static __thread float fea_buf[FEA_DIM];

EXPORT int WINAPI IIFRVGetFea(void *rd, void *rv, const char *imageFile, float **fea, int *feaSize)
{
    double hist[FEA_DIM] = {0};
    unsigned char buf[65536];
    size_t n, i, total = 0;
    double norm = 0.0;
    float *out = fea_buf;
    FILE *fp;

    (void)rd;
    (void)rv;
    if (imageFile == NULL || fea == NULL || feaSize == NULL)
        return MERR_INVALID_PARAM;

    fp = fopen(imageFile, "rb");
    if (fp == NULL)
        return MERR_FILE_READ;
    while ((n = fread(buf, 1, sizeof buf, fp)) > 0) {
        for (i = 0; i < n; i++)
            hist[buf[i] >> 1] += 1.0; /* 256 byte values folded into 128 bins */
        total += n;
    }
    if (ferror(fp) || total == 0) {
        fclose(fp);
        return MERR_FILE_READ;
    }
    fclose(fp);

    for (i = 0; i < FEA_DIM; i++)
        norm += hist[i] * hist[i];
    norm = sqrt(norm);

    for (i = 0; i < FEA_DIM; i++)
        out[i] = (float)(hist[i] / norm);

    *fea = out;
    *feaSize = (int)(FEA_DIM * sizeof(float));
    return MOK;
}

/* Cosine similarity of two FEA_DIM-float vectors. */
EXPORT int WINAPI IIFRComp(void *rv, const float *fea1, const float *fea2, float *score)
{
    double dot = 0.0, n1 = 0.0, n2 = 0.0;
    int i;

    (void)rv;
    if (fea1 == NULL || fea2 == NULL || score == NULL)
        return MERR_INVALID_PARAM;
    for (i = 0; i < FEA_DIM; i++) {
        dot += (double)fea1[i] * fea2[i];
        n1 += (double)fea1[i] * fea1[i];
        n2 += (double)fea2[i] * fea2[i];
    }
    if (n1 <= 0.0 || n2 <= 0.0) {
        *score = 0.0f;
        return MOK;
    }
    *score = (float)(dot / (sqrt(n1) * sqrt(n2)));
    return MOK;
}
