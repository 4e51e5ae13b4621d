/*
 * Stand-in for the Windows system DLLs that the project's DllImports call (user32, kernel32,
 * psapi, shell32, winhttp), for running on Mono under Linux. Only the called entry points.
 * The build compiles it with gcc into the install folder as libwin32stub.so; the <dllmap>
 * entries in each assembly's .config point the DLL names at it.
 * CharSet.Auto/Ansi strings arrive as UTF-8, CharSet.Unicode strings as UTF-16; strings handed
 * back are malloc'ed, which is what Mono's FreeCoTaskMem frees. Errors go through errno, which
 * Mono hands to Marshal.GetLastWin32Error for SetLastError imports.
 */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_ALREADY_EXISTS 183
#define ERROR_INVALID_PARAMETER 87
#define ERROR_WINHTTP_AUTODETECTION_FAILED 12180
#define MOVEFILE_REPLACE_EXISTING 0x1
#define MOVEFILE_DELAY_UNTIL_REBOOT 0x4
#define E_INVALIDARG ((int)0x80070057)

/* UTF-8 -> malloc'ed UTF-16 (NULL for NULL) */
static uint16_t *ToUtf16(const char *str)
{
    if (str == NULL)
        return NULL;
    size_t len = strlen(str), n = 0;
    uint16_t *result = malloc((len + 1) * sizeof(uint16_t));
    const unsigned char *p = (const unsigned char *)str;
    while (*p)
    {
        uint32_t c = *p++;
        int more = (c >= 0xF0) ? 3 : (c >= 0xE0) ? 2 : (c >= 0xC0) ? 1 : 0;
        c &= (more == 3) ? 0x07 : (more == 2) ? 0x0F : (more == 1) ? 0x1F : 0x7F;
        for (; more > 0 && (*p & 0xC0) == 0x80; more--)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            result[n++] = (uint16_t)(0xD800 | (c >> 10));
            c = 0xDC00 | (c & 0x3FF);
        }
        result[n++] = (uint16_t)c;
    }
    result[n] = 0;
    return result;
}

/* UTF-16 -> malloc'ed UTF-8 (NULL for NULL) */
static char *FromUtf16(const uint16_t *str)
{
    if (str == NULL)
        return NULL;
    size_t len = 0, n = 0;
    while (str[len])
        len++;
    char *result = malloc(len * 3 + 1);
    for (size_t i = 0; i < len; i++)
    {
        uint32_t c = str[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && str[i + 1] >= 0xDC00 && str[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (str[++i] - 0xDC00);
        if (c < 0x80)
            result[n++] = (char)c;
        else
        {
            int more = (c >= 0x10000) ? 3 : (c >= 0x800) ? 2 : 1;
            result[n++] = (char)((more == 3 ? 0xF0 : more == 2 ? 0xE0 : 0xC0) | (c >> (6 * more)));
            for (more--; more >= 0; more--)
                result[n++] = (char)(0x80 | ((c >> (6 * more)) & 0x3F));
        }
    }
    result[n] = 0;
    return result;
}

/* ------------------------------------------------------------------ user32 */

static pthread_mutex_t s_messagesLock = PTHREAD_MUTEX_INITIALIZER;
static char **s_messageNames = NULL;
static unsigned int s_messageCount = 0;

/* Ids from 0xC000 on; the same name (ignoring case) gets the same id within the process. */
unsigned int RegisterWindowMessage(const char *name)
{
    unsigned int id = 0, i;
    if (name == NULL || *name == 0)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    pthread_mutex_lock(&s_messagesLock);
    for (i = 0; i < s_messageCount && id == 0; i++)
        if (strcasecmp(s_messageNames[i], name) == 0)
            id = 0xC000 + i;
    if (id == 0 && s_messageCount < 0x4000)
    {
        s_messageNames = realloc(s_messageNames, (s_messageCount + 1) * sizeof(char *));
        s_messageNames[s_messageCount] = strdup(name);
        id = 0xC000 + s_messageCount++;
    }
    pthread_mutex_unlock(&s_messagesLock);
    return id;
}

typedef int (*EnumWindowsProc)(intptr_t hWnd, int lParam);

/* One top-level window per running process of this user, read from /proc; handle = pid. */
int EnumWindows(EnumWindowsProc proc, int lParam)
{
    DIR *dir = opendir("/proc");
    struct dirent *entry;
    struct stat st;
    char path[64];
    if (dir == NULL)
        return 0;
    while ((entry = readdir(dir)) != NULL)
    {
        if (!isdigit((unsigned char)entry->d_name[0]))
            continue;
        snprintf(path, sizeof(path), "/proc/%s", entry->d_name);
        if (stat(path, &st) == 0 && st.st_uid == getuid() && !proc((intptr_t)atol(entry->d_name), lParam))
            break;
    }
    closedir(dir);
    return 1;
}

/* The window's process is the handle itself while that process runs; returns its main thread. */
unsigned int GetWindowThreadProcessId(intptr_t hWnd, unsigned int *processId)
{
    char path[64];
    snprintf(path, sizeof(path), "/proc/%ld", (long)hWnd);
    unsigned int pid = (hWnd > 0 && access(path, F_OK) == 0) ? (unsigned int)hWnd : 0;
    if (processId != NULL)
        *processId = pid;
    if (pid == 0)
        errno = ERROR_INVALID_HANDLE;
    return pid;
}

/* No window messages cross processes here: the send fails. */
intptr_t SendMessageTimeout(intptr_t hWnd, unsigned int msg, uintptr_t wParam, intptr_t lParam,
                            unsigned int flags, unsigned int timeout, uintptr_t *result)
{
    if (result != NULL)
        *result = 0;
    errno = ERROR_INVALID_HANDLE;
    return 0;
}

/* ------------------------------------------------------------------ kernel32 */

/* Rename; a null target with MOVEFILE_DELAY_UNTIL_REBOOT appends the path to
   $HOME/.mono/PendingFileRenameOperations, one path a line (UTF-8), for deletion at the next restart. */
static int MoveFileUtf8(const char *existingFileName, const char *newFileName, int flags)
{
    if (existingFileName == NULL || (newFileName == NULL && !(flags & MOVEFILE_DELAY_UNTIL_REBOOT)))
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (newFileName == NULL)
    {
        const char *home = getenv("HOME");
        char path[4096];
        snprintf(path, sizeof(path), "%s/.mono", home ? home : ".");
        mkdir(path, 0700);
        strncat(path, "/PendingFileRenameOperations", sizeof(path) - strlen(path) - 1);
        FILE *file = fopen(path, "a");
        if (file == NULL)
            return 0;
        fprintf(file, "%s\n", existingFileName);
        return fclose(file) == 0;
    }
    if (!(flags & MOVEFILE_REPLACE_EXISTING) && access(newFileName, F_OK) == 0)
    {
        errno = ERROR_ALREADY_EXISTS;
        return 0;
    }
    return rename(existingFileName, newFileName) == 0;
}

/* The paths arrive as UTF-16 (CharSet.Unicode). */
int MoveFileEx(const uint16_t *existingFileName, const uint16_t *newFileName, int flags)
{
    char *existing = FromUtf16(existingFileName), *target = FromUtf16(newFileName);
    int result = MoveFileUtf8(existing, target, flags);
    free(existing);
    free(target);
    return result;
}

/* ------------------------------------------------------------------ psapi */

/* Only the own process can be trimmed here: hands free heap pages back to the system. */
int EmptyWorkingSet(intptr_t process)
{
    malloc_trim(0);
    return 1;
}

/* ------------------------------------------------------------------ shell32 */

/* FOLDERID_Links {bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968} as laid out in memory */
static const unsigned char s_folderIdLinks[16] = { 0xe0, 0xd5, 0xb9, 0xbf, 0xa9, 0xc6, 0x4c, 0x40,
                                                   0xb2, 0xb2, 0xae, 0x6d, 0xb6, 0xaf, 0x49, 0x68 };

/* Links -> $HOME/Links as a malloc'ed UTF-16 string; any other folder id is not known here. */
int SHGetKnownFolderPath(const unsigned char *folderId, unsigned int flags, intptr_t token, uint16_t **path)
{
    char buffer[4096];
    const char *home = getenv("HOME");
    *path = NULL;
    if (folderId == NULL || memcmp(folderId, s_folderIdLinks, 16) != 0 || home == NULL)
        return E_INVALIDARG;
    snprintf(buffer, sizeof(buffer), "%s/Links", home);
    *path = ToUtf16(buffer);
    return 0;
}

/* ------------------------------------------------------------------ winhttp */

typedef struct
{
    int fAutoDetect;
    uint16_t *lpszAutoConfigUrl;
    uint16_t *lpszProxy;
    uint16_t *lpszProxyBypass;
} WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

intptr_t WinHttpOpen(const uint16_t *agent, int accessType, const uint16_t *proxy, const uint16_t *proxyBypass, int flags)
{
    return (intptr_t)malloc(1);
}

int WinHttpCloseHandle(intptr_t handle)
{
    if (handle == 0)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    free((void *)handle);
    return 1;
}

/* The first of the lower- and upper-case environment variable that is set and not empty */
static const char *GetProxyVariable(const char *name, const char *upperName)
{
    const char *value = getenv(name);
    if (value == NULL || *value == 0)
        value = getenv(upperName);
    return (value != NULL && *value != 0) ? value : NULL;
}

/* "scheme://[user@]host:port/..." -> "host:port" appended to buffer */
static void AppendProxyHost(char *buffer, size_t size, const char *url)
{
    const char *start = strstr(url, "://"), *at;
    size_t length;
    start = start ? start + 3 : url;
    length = strcspn(start, "/");
    at = memchr(start, '@', length);
    if (at != NULL)
    {
        length -= at + 1 - start;
        start = at + 1;
    }
    snprintf(buffer + strlen(buffer), size - strlen(buffer), "%.*s", (int)length, start);
}

/* The proxy from http_proxy/https_proxy ("host:port" when both name the same, else
   "http=host:port;https=host:port"), the bypass list from no_proxy; no auto-detection. */
int WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *config)
{
    const char *http = GetProxyVariable("http_proxy", "HTTP_PROXY");
    const char *https = GetProxyVariable("https_proxy", "HTTPS_PROXY");
    const char *noProxy = GetProxyVariable("no_proxy", "NO_PROXY");
    char proxy[2048] = "", *bypass, *c;
    if (config == NULL)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    memset(config, 0, sizeof(*config));
    if (http != NULL && https != NULL && strcmp(http, https) == 0)
    {
        AppendProxyHost(proxy, sizeof(proxy), http);
    }
    else
    {
        if (http != NULL)
        {
            strcat(proxy, "http=");
            AppendProxyHost(proxy, sizeof(proxy), http);
        }
        if (https != NULL)
        {
            strcat(proxy, *proxy ? ";https=" : "https=");
            AppendProxyHost(proxy, sizeof(proxy), https);
        }
    }
    config->lpszProxy = *proxy ? ToUtf16(proxy) : NULL;
    if (noProxy != NULL)
    {
        bypass = strdup(noProxy);
        for (c = bypass; *c; c++)
            if (*c == ',')
                *c = ';';
        config->lpszProxyBypass = ToUtf16(bypass);
        free(bypass);
    }
    return 1;
}

/* No proxy auto-discovery (WPAD) or script here. */
int WinHttpGetProxyForUrl(intptr_t session, const uint16_t *url, void *options, void *proxyInfo)
{
    errno = ERROR_WINHTTP_AUTODETECTION_FAILED;
    return 0;
}
