/* Shared by the native stand-ins: where their files land.
 * <dir>/<last part of name><ext>, dir = $WELTATOR_SPOOL_DIR or else the working directory.
 * Only the last path part is kept (after '\' or '/'), so a Windows path never leads outside dir. */
#include <stdio.h>
#include <stdlib.h>

static void spool_path(char *out, size_t n, const char *name, const char *ext)
{
    const char *dir = getenv("WELTATOR_SPOOL_DIR");
    const char *base = name;
    for (const char *p = name; *p; p++)
        if (*p == '\\' || *p == '/') base = p + 1;
    snprintf(out, n, "%s/%s%s", dir && *dir ? dir : ".", base, ext);
}
