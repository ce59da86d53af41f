/* Stand-in for djosd.dll, the DJ OSD customer display SDK (hardware/osd/DjOsdDll.cs, which loads
 * "extend/osd/djosd.dll": Mono finds this library under that name beside the program's assembly).
 * Every call is appended to <spool dir>/djosd.log (see spool.h); "set" writes the text shown.
 * Content arrives as UTF-8 under Mono, so len (the GB2312 byte count) is not used.
 * Each call returns 1, the SDK's success status. */
#include "spool.h"

static FILE *osd_log(void)
{
    char path[4096];
    spool_path(path, sizeof path, "djosd", ".log");
    return fopen(path, "ab");
}

short initWfSDK(const char *ip, int port)
{
    FILE *f = osd_log();
    if (!f) return 0;
    fprintf(f, "init %s:%d\n", ip, port);
    return fclose(f) == 0;
}

short WFOSD_setOsdDisplayLineNum(int num)
{
    FILE *f = osd_log();
    if (!f) return 0;
    fprintf(f, "lines %d\n", num);
    return fclose(f) == 0;
}

short WFOSD_set(const char *ip, int port, const char *content, int len, int x, int y)
{
    FILE *f = osd_log();
    if (!f) return 0;
    fprintf(f, "set %s:%d at %d,%d\n%s\n", ip, port, x, y, content);
    return fclose(f) == 0;
}

short WFOSD_clear(const char *ip, int port, const char *code)
{
    FILE *f = osd_log();
    if (!f) return 0;
    fprintf(f, "clear %s:%d %s\n", ip, port, code);
    return fclose(f) == 0;
}

short exitWfSDK(const char *ip, int port)
{
    FILE *f = osd_log();
    if (!f) return 0;
    fprintf(f, "exit %s:%d\n", ip, port);
    return fclose(f) == 0;
}
