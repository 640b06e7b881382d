/*
 * Stand-in for the Windows API functions (user32.dll, kernel32.dll, uxtheme.dll) that the AI indexer, its tray
 * and Prinotix.dll call. Windows is not rebuilt: Mono maps those DLL names to this library (the
 * dllmap entries in Prinotix.dll.config and the programs' .exe.config files).
 *
 * Linux has no Win32 windows, so window enumeration finds none and window calls do nothing. The
 * answers that have a Linux meaning are real: CPU features from the CPU, a process's image from
 * /proc (for a program run by Mono, the .exe it runs), and the sleep-prevention state is kept.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <wchar.h>
#include <dlfcn.h>
#include <unistd.h>

typedef int (*EnumWindowsProc)(void *hwnd, void *lparam);

/* user32 */
int EnumWindows(EnumWindowsProc proc, void *lparam) { return 1; }
unsigned GetWindowThreadProcessId(void *hwnd, unsigned *pid) { if (pid) *pid = 0; return 0; }
int GetClassName(void *hwnd, void *name, int max) { return 0; }
int GetClassNameW(void *hwnd, void *name, int max) { return 0; }
int SetForegroundWindow(void *hwnd) { return 0; }
int PostMessage(void *hwnd, unsigned msg, void *wparam, void *lparam) { return 1; }
int PostMessageW(void *hwnd, unsigned msg, void *wparam, void *lparam) { return 1; }
int GetSystemMetrics(int index) { return 0; }
/* No other window watches the clipboard, so the new viewer has no next one in the chain, and leaving the chain
 * or passing a message on reaches no window. */
int SetClipboardViewer(int hwnd) { return 0; }
int ChangeClipboardChain(void *hwnd, void *next) { return 0; }
void *SendMessage(void *hwnd, unsigned msg, void *wparam, void *lparam) { return NULL; }
/* The windows the library asks about by handle are not Win32 windows: none is known, so each call fails
 * (the callers then leave the window as it is) and no window is in the foreground. */
void *GetForegroundWindow(void) { return NULL; }
void *GetParent(void *hwnd) { return NULL; }
int IsWindow(void *hwnd) { return 0; }
int IsWindowVisible(void *hwnd) { return 0; }
int ShowWindow(void *hwnd, int command) { return 0; }
int GetWindowPlacement(void *hwnd, void *placement) { return 0; }
int GetWindowRect(void *hwnd, void *rect) { return 0; }
int MoveWindow(void *hwnd, int x, int y, int width, int height, int repaint) { return 0; }
int GetWindowLong(void *hwnd, int index) { return 0; }
void *GetWindowDC(void *hwnd) { return NULL; }
int ReleaseDC(void *hwnd, void *dc) { return 0; }
int BringWindowToTop(void *hwnd) { return 0; }
int AttachThreadInput(unsigned attach, unsigned attach_to, int do_attach) { return 0; }
/* Mono's own windows keep the mouse capture; there is no Win32 capture to release. */
int ReleaseCapture(void) { return 1; }
/* The key state comes from Windows messages, and none arrive here, so no key reads as held. */
short GetAsyncKeyState(int key) { return 0; }

/* uxtheme: no visual styles here, so a window keeps the look it has. */
int SetWindowTheme(void *hwnd, const uint16_t *app, const uint16_t *ids) { return 0; }

/* kernel32 */
int IsProcessorFeaturePresent(unsigned feature)
{
    __builtin_cpu_init();
    switch (feature)
    {
    case 39: return __builtin_cpu_supports("avx") != 0;   /* PF_AVX_INSTRUCTIONS_AVAILABLE */
    case 40: return __builtin_cpu_supports("avx2") != 0;  /* PF_AVX2_INSTRUCTIONS_AVAILABLE */
    default: return 0;
    }
}

static unsigned execution_state;

unsigned SetThreadExecutionState(unsigned flags)
{
    unsigned previous = execution_state;
    execution_state = flags;
    return previous;
}

/* A process "handle" is its id plus one, so 0 stays the failure value. */
void *OpenProcess(unsigned access, int inherit, int pid) { return pid > 0 ? (void *)(intptr_t)(pid + 1) : NULL; }
int CloseHandle(void *handle) { return 1; }

unsigned GetCurrentThreadId(void) { return (unsigned)gettid(); }

/* A module is loaded when the dynamic loader already holds a library of that name. */
void *GetModuleHandle(const uint16_t *name)
{
    char path[1024];
    size_t i = 0;
    if (!name)
        return dlopen(NULL, RTLD_LAZY);
    for (; name[i] && i < sizeof path - 1; i++)
        path[i] = (char)name[i];
    path[i] = 0;
    void *module = dlopen(path, RTLD_LAZY | RTLD_NOLOAD);
    if (module)
        dlclose(module);   /* RTLD_NOLOAD counted one more reference */
    return module;
}
void *GetModuleHandleW(const uint16_t *name) { return GetModuleHandle(name); }

/* Writes the image path as UTF-16 (the caller marshals a Unicode StringBuilder). */
int QueryFullProcessImageNameW(void *handle, unsigned flags, uint16_t *name, int *size)
{
    char path[64], cmdline[4096], *image = NULL;
    snprintf(path, sizeof path, "/proc/%d/cmdline", (int)(intptr_t)handle - 1);
    FILE *file = fopen(path, "rb");
    if (!file)
        return 0;
    size_t length = fread(cmdline, 1, sizeof cmdline - 1, file);
    fclose(file);
    cmdline[length] = 0;
    /* The first argument naming a .exe is the program Mono runs; otherwise the executable itself. */
    for (char *arg = cmdline; arg < cmdline + length; arg += strlen(arg) + 1)
    {
        size_t n = strlen(arg);
        if (n > 4 && strcasecmp(arg + n - 4, ".exe") == 0) { image = arg; break; }
    }
    if (!image)
        image = cmdline;
    int n = (int)strlen(image);
    if (n + 1 > *size)
        return 0;
    for (int i = 0; i <= n; i++)
        name[i] = (unsigned char)image[i];
    *size = n;
    return 1;
}

int QueryFullProcessImageName(void *handle, unsigned flags, uint16_t *name, int *size)
{
    return QueryFullProcessImageNameW(handle, flags, name, size);
}

/* The folder that a bare library name is looked for in first (SetDllDirectory; NULL or "" clears it). */
static char dll_directory[1024];
int SetDllDirectory(const char *path) { snprintf(dll_directory, sizeof dll_directory, "%s", path ? path : ""); return 1; }
int SetDllDirectoryA(const char *path) { return SetDllDirectory(path); }
int SetDllDirectoryW(const uint16_t *path)
{
    size_t i = 0;
    for (; path && path[i] && i < sizeof dll_directory - 1; i++)
        dll_directory[i] = (char)path[i];
    dll_directory[i] = 0;
    return 1;
}

/* A library is found when the dynamic loader finds it under that name (a Windows DLL name never is),
 * a bare name first in the SetDllDirectory folder. */
void *LoadLibraryExW(const uint16_t *name, void *file, unsigned flags)
{
    char path[1024], full[2048];
    size_t i = 0;
    for (; name[i] && i < sizeof path - 1; i++)
        path[i] = (char)name[i];
    path[i] = 0;
    if (dll_directory[0] && !strchr(path, '/')) {
        snprintf(full, sizeof full, "%s/%s", dll_directory, path);
        void *module = dlopen(full, RTLD_LAZY);
        if (module)
            return module;
    }
    return dlopen(path, RTLD_LAZY);
}
void *LoadLibraryEx(const uint16_t *name, void *file, unsigned flags) { return LoadLibraryExW(name, file, flags); }
int FreeLibrary(void *module) { return module && dlclose(module) == 0; }

/* No Windows messages exist here, so MsgWaitForMultipleObjectsEx waits for the handles or the timeout
 * alone. The handles are the running Mono's own wait handles; its WaitHandle.Wait_internal waits on them
 * and answers as Windows does (index of the signalled handle, 0x102 on timeout, 0xFFFFFFFF on failure). */
#define WAIT_FAILED 0xFFFFFFFFu
typedef void *(*MonoFunction)();

static void *mono(const char *name) { return dlsym(RTLD_DEFAULT, name); }

unsigned MsgWaitForMultipleObjectsEx(unsigned count, void **handles, unsigned milliseconds, unsigned wake_mask, unsigned flags)
{
    static void *wait_method;
    if (!wait_method) {
        MonoFunction get_corlib = (MonoFunction)mono("mono_get_corlib"),
            class_from_name = (MonoFunction)mono("mono_class_from_name"),
            get_method = (MonoFunction)mono("mono_class_get_method_from_name");
        if (!get_corlib || !class_from_name || !get_method)
            return WAIT_FAILED;
        void *wait_handle = class_from_name(get_corlib(), "System.Threading", "WaitHandle");
        wait_method = wait_handle ? get_method(wait_handle, "Wait_internal", 4) : NULL;
        if (!wait_method)
            return WAIT_FAILED;
    }
    MonoFunction invoke = (MonoFunction)mono("mono_runtime_invoke"), unbox = (MonoFunction)mono("mono_object_unbox");
    int number = (int)count, timeout = (int)milliseconds;   /* INFINITE becomes -1, Mono's infinite */
    uint8_t wait_all = 0;
    void *exception = NULL, *args[] = { handles, &number, &wait_all, &timeout };
    void *result = invoke(wait_method, NULL, args, &exception);
    return exception || !result ? WAIT_FAILED : *(unsigned *)unbox(result);
}
