/*
 * STAND-IN for the Windows DLLs kernel32, shell32 and user32, which do not exist off Windows.
 * Mono maps those DLL names here (JobManager.dll.config). Only the functions the C# declares,
 * with its signatures and character sets:
 *  - LoadLibrary / GetProcAddress / FreeLibrary: dlopen / dlsym / dlclose.
 *  - OutputDebugString: the text on stderr.
 *  - SHGetFileInfo: type name "EXT File" from the extension ("File" with none); icon: a blank
 *    16x16 GDI+ bitmap, which is what an HICON is to Mono's System.Drawing. DestroyIcon frees it.
 *  - SHBrowseForFolder / SendMessage / SHGetPathFromIDList: no dialog is drawn. The callback gets
 *    BFFM_INITIALIZED; the stand-in user accepts the folder preselected with BFFM_SETSELECTION, and
 *    cancels when there is none. The id list is that path in UTF-16, malloc'd (freed by the caller).
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* kernel32 */

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return module ? dlsym(module, procName) : NULL;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

void OutputDebugString(const char *text)
{
    fprintf(stderr, "%s\n", text ? text : "");
    fflush(stderr);
}

/* shell32: SHGetFileInfo (ANSI) */

#define SHGFI_ICON 0x100
#define SHGFI_TYPENAME 0x400

typedef struct
{
    void *hIcon;
    int iIcon;
    uint32_t dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFOA;

static void *BlankIcon(void)
{
    static void *gdiplus;
    static uintptr_t token;
    struct { uint32_t version; void *callback; int suppressThread; int suppressCodecs; } input = {1, NULL, 0, 0};
    void *output[2];
    void *bitmap = NULL;
    if (!gdiplus && !(gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW)))
        return NULL;
    int (*startup)(uintptr_t *, void *, void *) = (int (*)(uintptr_t *, void *, void *))dlsym(gdiplus, "GdiplusStartup");
    int (*create)(int, int, int, int, void *, void **) =
        (int (*)(int, int, int, int, void *, void **))dlsym(gdiplus, "GdipCreateBitmapFromScan0");
    if (!startup || !create || (!token && startup(&token, &input, output) != 0))
        return NULL;
    create(16, 16, 0, 0x26200A /* PixelFormat32bppARGB */, NULL, &bitmap);
    return bitmap;
}

void *SHGetFileInfo(const char *path, uint32_t fileAttributes, SHFILEINFOA *info, uint32_t size, uint32_t flags)
{
    if (!path || !info)
        return NULL;
    if (flags & SHGFI_TYPENAME)
    {
        const char *name = path;
        for (const char *p = path; *p; p++)
            if (*p == '/' || *p == '\\')
                name = p + 1;
        const char *dot = strrchr(name, '.');
        if (dot && dot[1])
        {
            int n = snprintf(info->szTypeName, sizeof info->szTypeName, "%s File", dot + 1);
            for (int i = 0; i < n && info->szTypeName[i] != ' '; i++)
                info->szTypeName[i] = (char)toupper((unsigned char)info->szTypeName[i]);
        }
        else
            strcpy(info->szTypeName, "File");
    }
    if (flags & SHGFI_ICON)
    {
        info->hIcon = BlankIcon();
        if (!info->hIcon)
            return NULL;
    }
    return (void *)1;
}

/* user32 */

int DestroyIcon(void *icon)
{
    void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
    int (*dispose)(void *) = gdiplus ? (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage") : NULL;
    int ok = icon && dispose && dispose(icon) == 0;
    if (gdiplus)
        dlclose(gdiplus);
    return ok;
}

/* shell32 / user32: the folder picker */

#define BFFM_INITIALIZED 1
#define BFFM_SETSELECTION (0x0400 + 103)

typedef int32_t (*BrowseCallback)(void *hwnd, uint32_t msg, uint32_t lParam, uint32_t data);

typedef struct
{
    void *hwndOwner;
    void *pidlRoot;
    void *pszDisplayName;
    const char *lpszTitle;
    uint32_t ulFlags;
    BrowseCallback lpfn;
    int32_t lParam;
    void *iImage;
} BROWSEINFOA;

typedef struct
{
    uint16_t *selection;
} Dialog;

static __thread Dialog *openDialog;

void *SHBrowseForFolder(BROWSEINFOA *info)
{
    Dialog dialog = {NULL};
    openDialog = &dialog;
    if (info && info->lpfn)
        info->lpfn(&dialog, BFFM_INITIALIZED, 0, (uint32_t)info->lParam);
    openDialog = NULL;
    return dialog.selection;
}

uint32_t SendMessage(void *hwnd, uint32_t msg, int32_t wParam, const uint16_t *lParam)
{
    Dialog *dialog = (Dialog *)hwnd;
    if (dialog != openDialog || !dialog || msg != BFFM_SETSELECTION || wParam != 1 || !lParam)
        return 0;
    size_t n = 0;
    while (lParam[n])
        n++;
    free(dialog->selection);
    dialog->selection = malloc((n + 1) * sizeof(uint16_t));
    memcpy(dialog->selection, lParam, (n + 1) * sizeof(uint16_t));
    return 1;
}

uint32_t SHGetPathFromIDList(const uint16_t *idList, uint16_t *path)
{
    if (!idList || !path)
        return 0;
    size_t n = 0;
    while (idList[n])
        n++;
    if (n >= 260) /* the caller's buffer holds MAX_PATH (260) characters */
        return 0;
    memcpy(path, idList, (n + 1) * sizeof(uint16_t));
    return 1;
}
