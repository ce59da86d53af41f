/* Stand-in for winspool.Drv, the Windows print spooler, as hardware/printer/util/RawPrinterHelper.cs
 * calls it (built as libwinspool.Drv.so, the name Mono probes for "winspool.Drv").
 * A printer queue is the file <spool dir>/<queue name>.prn (see spool.h); each RAW job's bytes
 * are appended to it. The handle is the open file. */
#include "spool.h"

int OpenPrinterA(const char *name, FILE **printer, void *defaults)
{
    char path[4096];
    spool_path(path, sizeof path, name, ".prn");
    *printer = fopen(path, "ab");
    return *printer != NULL;
}

int StartDocPrinterA(FILE *printer, int level, void *docInfo) { return 1; }

int StartPagePrinter(FILE *printer) { return 1; }

int WritePrinter(FILE *printer, const void *bytes, int count, int *written)
{
    *written = (int)fwrite(bytes, 1, count, printer);
    return *written == count;
}

int EndPagePrinter(FILE *printer) { return 1; }

int EndDocPrinter(FILE *printer) { return fflush(printer) == 0; }

int ClosePrinter(FILE *printer) { return fclose(printer) == 0; }
