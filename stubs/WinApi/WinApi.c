/*
 * Stand-in for the product's native WinApi libraries (ProjectManager_3.WinApi.dll,
 * FilePathFinderPro_4.WinApi.dll, BatchRenderRelink_2.WinApi.dll, FilePathFinderLight_4.WinApi.dll,
 * ModelsManager_2.WinApi.dll, MaterialsManager_2.WinApi.dll) that DragDropTarget calls.
 * The real libraries are not rebuilt. WinApi.targets compiles this file once per library name
 * (lib<Name>.WinApi.so, which Mono finds for "<Name>.WinApi.dll").
 *
 * No 3ds Max window exists here, so every window probe answers "not that window". The licence
 * answers never report a licence: GetLicenseInfo is false and GetWindowInfoEx marks a demo (> 0).
 */
#include <stddef.h>
#include <wchar.h>

typedef struct { int x; int y; } POINT;
typedef struct {
    void *filename; int useMetaData; void *guids; void *types;
    void *oldPathArray; void *newPathArray; int type; int arraySize;
} ArraysData;
typedef void (*UpdateData)(void *data);

static UpdateData callback;

int IsMaterialParameterEditor_1(void *hwnd, void *list, int open, int basic) { return 0; }
int IsMaterialQTeditor_1(void *root, void *hwnd, void *list, int open, int basic) { return 0; }
int IsSlateMaterialEditorView_1(void *hwnd, void *list, const wchar_t *view, int open, int basic) { return 0; }
int IsBitmapTextureSlot_1(void *root, void *hwnd, void *list) { return 0; }
int IsMaterialEditor_1(void *hwnd, void *list, int open, int advanced) { return 0; }
int IsEnvironmentDialog_1(void *hwnd, void *list, int subWindows) { return 0; }
int IsRenderDialog_1(void *hwnd, void *list, int subWindows) { return 0; }
int IsCommandPanel_1(void *hwnd, void *list) { return 0; }
int IsViewport_1(void *hwnd, void *list, int cursor) { return 0; }
int IsAcceptFiles_1(void *hwnd, void *list) { return 0; }
void *GetWindowFromPoint_1(POINT point, int toplevel, int enabledOnly) { return NULL; }
void *AllChildWindows(void *parent) { return NULL; }

int GetWindowInfoEx_1(int x, int y, int toplevel) { return 1; }
int GetLicenseInfo(void) { return 0; }

/* A scene's relinked paths go straight back to the callback the plug-in registered, which writes them. */
void BeginData(UpdateData data) { callback = data; }
void RemoveData(void) { callback = NULL; }
void DataProcess(ArraysData data) { if (callback) callback(&data); }
