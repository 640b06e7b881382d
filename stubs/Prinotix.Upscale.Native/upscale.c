/* Stand-in for the product's native upscaler Prinotix.Upscale.Native.dll (an ONNX Runtime image
 * upscaler), which is not rebuilt here. It exports the functions the upscale service calls; no
 * model runs, so every session reports that no GPU engine is available and nothing is upscaled. */
#include <string.h>

typedef struct { int DeviceId; int ThreadPriority; int ExecutionMode; } UpscaleLoadParams;
typedef struct { void *BgraData; int Width; int Height; int Stride; } UpscaleImage;

enum { Ok = 0, NotInitialized = 1, GpuUnavailable = 3 };

static const char *last_error = "";

int UpscaleInit(const char *model, const char *cache, UpscaleLoadParams params, int inputSize, int scale)
{
    last_error = "No upscale engine in this build";
    return GpuUnavailable;
}

int UpscaleProbeOrtApi(void) { return 0; }
int UpscaleIsReady(void) { return 0; }
int UpscaleGetDeviceId(void) { return -1; }
int UpscaleWarmUp(int batchSize) { return NotInitialized; }

int UpscaleRun(const UpscaleImage *images, int count, UpscaleImage *outImages)
{
    last_error = "The upscaler is not initialized";
    return NotInitialized;
}

void UpscaleFreeResults(UpscaleImage *outImages, int count) {}
void UpscaleSetAntiRing(int tolerance) {}
void UpscaleSetOutputSize(int size) {}
void UpscaleCancel(void) {}
void UpscaleResetCancel(void) {}
void UpscaleShutdown(void) {}

int UpscaleGetLastError(char *buffer, int bufferLen)
{
    int len = (int)strlen(last_error);
    if (len > bufferLen) len = bufferLen;
    memcpy(buffer, last_error, (size_t)len);
    return len;
}
