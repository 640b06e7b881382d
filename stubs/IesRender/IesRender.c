/* Stand-in for the product's native IES renderer (IesRender.dll), which is not rebuilt: it renders
   nothing. Every render answers NULL, which IesRender takes as "no preview". */
#include <stddef.h>

void *RenderIes(const char *filename, int size, int cx, int cy, double rx, double ry, double rz,
                double mult, double dist, double zoom, int exposive, int kelvin)
{
    return NULL;
}

void *RenderIesDiagram(const char *filename, int size, int simple)
{
    return NULL;
}

int deleteIESBitmap(void *handle)
{
    return handle != NULL;
}
