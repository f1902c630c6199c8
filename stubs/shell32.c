/*
 * Stand-in for the Windows shell's shell32.dll: SHFileOperation as RecycleBin.cs calls it, built
 * as libshell32.so beside Gallery.exe, which Mono loads for DllImport("shell32.dll"). Only
 * FO_DELETE of pFrom is done: with FOF_ALLOWUNDO the file moves into the desktop trash
 * ($XDG_DATA_HOME/Trash/files, else ~/.local/share/Trash/files), without it the file is deleted.
 * Returns 0 on success and non-zero otherwise.
 */
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define FO_DELETE 0x0003
#define FOF_ALLOWUNDO 0x0040

/* The layout of SHFILEOPSTRUCT in RecycleBin.cs; strings arrive as UTF-8. */
typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const char *pFrom;
    const char *pTo;
    uint16_t fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;

/* Makes every missing folder of path. */
static void make_folders(char *path)
{
    for (char *p = path + 1; *p; p++)
    {
        if (*p == '/')
        {
            *p = '\0';
            mkdir(path, 0700);
            *p = '/';
        }
    }
    mkdir(path, 0700);
}

int SHFileOperation(SHFILEOPSTRUCT *op)
{
    char trash[4096], name[4096], target[8192];
    const char *data = getenv("XDG_DATA_HOME");

    if (op->wFunc != FO_DELETE || op->pFrom == NULL)
        return 1;
    if (!(op->fFlags & FOF_ALLOWUNDO))
        return remove(op->pFrom) != 0;

    if (data != NULL && *data != '\0')
        snprintf(trash, sizeof trash, "%s/Trash/files", data);
    else
        snprintf(trash, sizeof trash, "%s/.local/share/Trash/files", getenv("HOME"));
    make_folders(trash);
    snprintf(name, sizeof name, "%s", op->pFrom);
    snprintf(target, sizeof target, "%s/%s", trash, basename(name));
    return rename(op->pFrom, target) != 0;
}
