/* Stand-in for Windows' kernel32.dll under Mono: the CreateFile and GetFileAttributes
   that CisOfflineFileOverlayExt imports, on this machine's files. Not part of the product. */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define INVALID_FILE_ATTRIBUTES 0xFFFFFFFFu
#define FILE_ATTRIBUTE_DIRECTORY 0x10u
#define FILE_ATTRIBUTE_NORMAL 0x80u
#define FILE_ATTRIBUTE_OFFLINE 0x1000u

/* Any number but 0 and -1 is a valid handle. This one is no descriptor Mono can own. */
#define PSEUDO_HANDLE ((intptr_t)0x7FFFFFFF)

/* "\\?\C:\x" -> "C:/x", "\\?\UNC\srv\share\f" -> "//srv/share/f"; the caller frees it. */
static char *to_posix_path(const char *path)
{
    char *result;
    char *c;

    if (strncmp(path, "\\\\?\\", 4) == 0)
    {
        path += 4;
    }
    if (strncmp(path, "UNC\\", 4) == 0)
    {
        result = malloc(strlen(path) - 1);
        strcpy(result, "\\\\");
        strcat(result, path + 4);
    }
    else
    {
        result = strdup(path);
    }
    for (c = result; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return result;
}

intptr_t CreateFile(const char *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode,
    void *securityAttributes, uint32_t dwCreationDisposition, uint32_t dwFlagsAndAttributes,
    void *hTemplateFile)
{
    char *path = to_posix_path(lpFileName);
    int fd = open(path, O_RDONLY);
    free(path);
    if (fd < 0)
    {
        return INVALID_HANDLE_VALUE;
    }
    close(fd);
    return PSEUDO_HANDLE;
}

uint32_t GetFileAttributes(const char *lpFileName)
{
    struct stat st;
    char *path = to_posix_path(lpFileName);
    int found = stat(path, &st) == 0;
    free(path);
    if (!found)
    {
        return INVALID_FILE_ATTRIBUTES;
    }
    if (S_ISDIR(st.st_mode))
    {
        return FILE_ATTRIBUTE_DIRECTORY;
    }
    /* A tiered file's placeholder: it has a size, but no blocks on this machine. */
    if (S_ISREG(st.st_mode) && st.st_size > 0 && st.st_blocks == 0)
    {
        return FILE_ATTRIBUTE_OFFLINE;
    }
    return FILE_ATTRIBUTE_NORMAL;
}
