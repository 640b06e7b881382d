/*
 * Stand-in for the product's native image classifier Prinotix.AssetAI.Native.dll, which the AI
 * indexer (Native.cs) calls. The real library is not rebuilt; AssetAI.Native.targets compiles
 * this file into libPrinotix.AssetAI.Native.so, which Mono finds for "Prinotix.AssetAI.Native.dll".
 *
 * What it does: the colour analysis is real (the dominant colours of each image, in CIE L*a*b*,
 * with their share of the pixels). Classification is neutral: the CLIP image model is only checked
 * for presence, every image comes back with no classes and no embedding. No GPU is reported.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 4)
typedef struct { float L, a, b; } LabColor;
typedef struct { LabColor color; int percentage; int color_key; } ColorInfo;
typedef struct { LabColor color[5]; int percentage[5]; int max_color_key, image_color_key, image_color_key_range; } ImageColorInfo;
typedef struct { uint8_t *rgbaData; int width, height, stride; uint8_t hasMask; } ImageData;
typedef struct { int len; int idx[5]; float prob[5]; } Top5;
typedef struct
{
    uint8_t hasMask;
    ColorInfo *result;
    int resultCount;
    ImageColorInfo imageResult;
    uint8_t success;
    Top5 materials, objects, objects_l2, styles, textures;
    int embedding_len;
    float embedding[768];
} ImageAnalysisResult;
typedef struct { int DeviceId, batch_size_, thread_priority_, delay_ms_, execution_mode_, Mode; } GpuLoadParams;
typedef struct { int deviceId; uint64_t budgetMB, currentUsageMB, dedicatedMB; int isIntegrated; } GpuMemoryInfo;
#pragma pack(pop)

static int initialized;

int LoadImageAnalyzer(const char *rootPath) { return 0; }

/* 0 when the model file is there, 1 (model not found) otherwise. */
int InitializeClassifier(const char *modelPath, int imageSize, GpuLoadParams parameters)
{
    FILE *model = fopen(modelPath, "rb");
    if (!model)
        return 1;
    fclose(model);
    initialized = 1;
    return 0;
}

/* Only the CPU exists here: any device is accepted once a model is loaded (6: not initialised). */
int ReconfigureDevice(GpuLoadParams parameters) { return initialized ? 0 : 6; }
int GetGpuMemoryInfo(int deviceId, GpuMemoryInfo *info) { memset(info, 0, sizeof *info); return 0; }
int GetGpuList(void *gpus, int capacity) { return 0; }
int LoadCategoryBoosts(const char *path) { return 0; }
void Shutdown(void) { initialized = 0; }

static float linear(float c) { c /= 255.0f; return c <= 0.04045f ? c / 12.92f : powf((c + 0.055f) / 1.055f, 2.4f); }
static float lab_f(float t) { return t > 0.008856f ? cbrtf(t) : 7.787f * t + 16.0f / 116.0f; }

static LabColor to_lab(float r, float g, float b)
{
    float R = linear(r), G = linear(g), B = linear(b);
    float x = (0.4124f * R + 0.3576f * G + 0.1805f * B) / 0.95047f;
    float y = 0.2126f * R + 0.7152f * G + 0.0722f * B;
    float z = (0.0193f * R + 0.1192f * G + 0.9505f * B) / 1.08883f;
    LabColor lab = { 116.0f * lab_f(y) - 16.0f, 500.0f * (lab_f(x) - lab_f(y)), 200.0f * (lab_f(y) - lab_f(z)) };
    return lab;
}

/* Dominant colours: pixels fall into 4x4x4 RGB bins, the five fullest bins are kept. */
static void analyze(const ImageData *image, ImageAnalysisResult *result)
{
    double sum[64][3] = { { 0 } };
    long count[64] = { 0 }, total = 0;
    for (int y = 0; y < image->height; y++)
    {
        const uint8_t *row = image->rgbaData + (long)y * image->stride;
        for (int x = 0; x < image->width; x++)
        {
            const uint8_t *p = row + x * 4; /* B, G, R, A */
            if (image->hasMask && p[3] < 128)
                continue;
            int bin = (p[2] >> 6) * 16 + (p[1] >> 6) * 4 + (p[0] >> 6);
            sum[bin][0] += p[2]; sum[bin][1] += p[1]; sum[bin][2] += p[0];
            count[bin]++;
            total++;
        }
    }

    int used = 0, order[5];
    for (int k = 0; k < 5; k++)
    {
        int best = -1;
        for (int bin = 0; bin < 64; bin++)
        {
            int taken = 0;
            for (int j = 0; j < k; j++) taken |= order[j] == bin;
            if (!taken && count[bin] > 0 && (best < 0 || count[bin] > count[best]))
                best = bin;
        }
        if (best < 0)
            break;
        order[used++] = best;
    }

    result->resultCount = used;
    result->result = used > 0 ? calloc(used, sizeof(ColorInfo)) : NULL;
    int distinct = 0;
    for (int bin = 0; bin < 64; bin++) distinct += count[bin] > 0;
    for (int k = 0; k < used; k++)
    {
        int bin = order[k];
        LabColor lab = to_lab((float)(sum[bin][0] / count[bin]), (float)(sum[bin][1] / count[bin]), (float)(sum[bin][2] / count[bin]));
        int percentage = (int)(count[bin] * 100 / total);
        result->result[k].color = lab;
        result->result[k].percentage = percentage;
        result->result[k].color_key = bin;
        result->imageResult.color[k] = lab;
        result->imageResult.percentage[k] = percentage;
    }
    result->imageResult.max_color_key = used > 0 ? order[0] : -1;
    result->imageResult.image_color_key = used > 0 ? order[0] : -1;
    result->imageResult.image_color_key_range = distinct;
}

int AnalyzeImages(const ImageData *images, int count, int assetType, int mode, ImageAnalysisResult *results)
{
    for (int i = 0; i < count; i++)
    {
        memset(&results[i], 0, sizeof results[i]);
        results[i].hasMask = images[i].hasMask;
        analyze(&images[i], &results[i]);
        results[i].success = 1;
    }
    return count;
}

void FreeAnalysisResults(ImageAnalysisResult *results, int count)
{
    for (int i = 0; i < count; i++)
        free(results[i].result);
}
