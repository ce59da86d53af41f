/* Stand-in for the Windows kernel32 functions the program calls (libkernel32.so). Mono finds it
 * for "kernel32" by itself; "kernel32.dll" needs the dllmap in weltator.exe.config, since Mono's
 * own config sends that name to its internal symbols. Strings arrive as UTF-8 under Mono on Linux.
 * - GetPrivateProfileString/WritePrivateProfileString (util/Config.cs): a real INI file,
 *   <spool dir>/weltator_config.ini (the path's last part, see spool.h).
 * - CreateMutex/GetLastError (App.xaml.cs): a named mutex is an flock on <spool dir>/<name>.mutex,
 *   held until the process ends; a second holder gets ERROR_ALREADY_EXISTS (183), also in errno,
 *   where Mono reads the last error of a SetLastError import.
 * - CreateFile/WriteFile/CloseHandle (hardware/LPTControls.cs): the port "lpt1" is the file
 *   <spool dir>/lpt1.prn; bytes are appended. Share mode 0 opens it exclusively.
 * - LoadLibrary/GetProcAddress/FreeLibrary (dorvovik/api/DorvovikNative.cs): dlopen/dlsym/dlclose. */
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>
#include "spool.h"

static __thread int last_error;

int GetLastError(void) { return last_error; }

void *CreateMutex(int attrs, int initialOwner, const char *name)
{
    char path[4096];
    spool_path(path, sizeof path, name, ".mutex");
    int fd = open(path, O_RDWR | O_CREAT, 0644);
    if (fd < 0) { errno = last_error = 5; return NULL; }
    /* The lock is a new open of the file, so it also conflicts within the same process. */
    errno = last_error = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : 183;
    return (void *)(intptr_t)(fd + 1);
}

/* ---- INI ---- */

/* Trims s..e in place; returns the start. */
static char *trim(char *s, char *e)
{
    while (s < e && isspace((unsigned char)*s)) s++;
    while (e > s && isspace((unsigned char)e[-1])) e--;
    *e = 0;
    return s;
}

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = calloc(n + 1, 1);
    fread(buf, 1, n, f);
    fclose(f);
    return buf;
}

/* Walks the INI text line by line. Returns 1 when key is in sect: at..end is then its line and
 * val its value. Otherwise at is sect's header (NULL if none) and end follows sect's last line. */
static int find(char *text, const char *sect, const char *key, char **at, char **end, char **val)
{
    int in = 0;
    *at = NULL;
    for (char *line = text; *line; ) {
        char *nl = strchr(line, '\n');
        char *next = nl ? nl + 1 : line + strlen(line);
        char buf[4096];
        size_t len = next - line < (long)sizeof buf ? (size_t)(next - line) : sizeof buf - 1;
        memcpy(buf, line, len);
        char *s = trim(buf, buf + len);
        if (*s == '[') {
            char *close = strchr(s, ']');
            in = close && strcasecmp(trim(s + 1, close), sect) == 0;
            if (in) { *at = line; *end = next; }
        } else if (in) {
            char *eq = strchr(s, '=');
            if (eq) {
                char *v = eq + 1;
                if (strcasecmp(trim(s, eq), key) == 0) {
                    *at = line; *end = next;
                    if (val) *val = strdup(trim(v, v + strlen(v)));
                    return 1;
                }
            }
            if (*s) *end = next;
        }
        line = next;
    }
    return 0;
}

int64_t GetPrivateProfileString(const char *sect, const char *key, const char *def,
                                char *ret, int size, const char *file)
{
    char path[4096], *at, *end, *val = NULL;
    spool_path(path, sizeof path, file, "");
    char *text = read_all(path);
    const char *src = find(text, sect, key, &at, &end, &val) ? val : (def ? def : "");
    snprintf(ret, size, "%s", src);
    free(val);
    free(text);
    return strlen(ret);
}

int64_t WritePrivateProfileString(const char *sect, const char *key, const char *val,
                                  const char *file)
{
    char path[4096], *at, *end;
    spool_path(path, sizeof path, file, "");
    char *text = read_all(path);
    FILE *f = fopen(path, "wb");
    if (!f) { free(text); last_error = 5; return 0; }
    if (find(text, sect, key, &at, &end, NULL)) {           /* replace the key's line */
        fwrite(text, 1, at - text, f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(end, f);
    } else if (at) {                                        /* add it at the section's end */
        fwrite(text, 1, end - text, f);
        if (end > text && end[-1] != '\n') fputc('\n', f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(end, f);
    } else {                                                /* new section at the file's end */
        fputs(text, f);
        if (*text && text[strlen(text) - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n%s=%s\n", sect, key, val);
    }
    fclose(f);
    free(text);
    return 1;
}

/* ---- LPT port ---- */

int CreateFile(const char *name, unsigned access, int share, int sa, int disposition,
               int flags, int tmpl)
{
    char path[4096];
    spool_path(path, sizeof path, name, ".prn");
    int fd = open(path, O_WRONLY | O_CREAT | O_APPEND, 0644);
    if (fd >= 0 && share == 0 && flock(fd, LOCK_EX | LOCK_NB) != 0) {
        close(fd);
        fd = -1;
    }
    last_error = fd < 0 ? 32 : 0;
    return fd;
}

int WriteFile(int h, const void *buf, int n, int *written, void *overlapped)
{
    ssize_t w = write(h, buf, n);
    *written = w < 0 ? 0 : (int)w;
    return w == n;
}

int CloseHandle(int h) { return close(h) == 0; }

/* ---- libraries ---- */

void *LoadLibrary(const char *file) { return dlopen(file, RTLD_NOW); }

void *GetProcAddress(void *lib, const char *name) { return dlsym(lib, name); }

int FreeLibrary(void *lib) { return dlclose(lib) == 0; }
