/* Stands in for winspool.drv (Windows print spooler): the raw-printing calls of DaldaDor's RawPrinterHelper
   (OpenPrinterA, StartDocPrinterA, StartPagePrinter, WritePrinter, EndPagePrinter, EndDocPrinter, ClosePrinter).
   A printer is a file in the spool folder named by the environment variable WINSPOOL_DIR: each document
   is appended to <WINSPOOL_DIR>/<printer name>.prn ('/' and '\' in the name become '_').
   With WINSPOOL_DIR unset or not a folder there is no printer and OpenPrinterA fails. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <sys/stat.h>

typedef struct { char *pDocName; char *pOutputFile; char *pDatatype; } DOC_INFO_1A;
typedef struct { char path[4096]; FILE *doc; } PRINTER;

int OpenPrinterA(const char *name, PRINTER **handle, void *defaults)
{
    const char *dir = getenv("WINSPOOL_DIR");
    struct stat st;
    *handle = NULL;
    if (!name || !*name || !dir || stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) { errno = ENOENT; return 0; }
    PRINTER *p = calloc(1, sizeof(PRINTER));
    if (!p) return 0;
    snprintf(p->path, sizeof p->path, "%s/%s.prn", dir, name);
    for (char *c = p->path + strlen(dir) + 1; *c; c++) if (*c == '/' || *c == '\\') *c = '_';
    *handle = p;
    return 1;
}

int StartDocPrinterA(PRINTER *p, int level, DOC_INFO_1A *info)
{
    if (!p || level != 1 || p->doc) return 0;
    p->doc = fopen(p->path, "ab");
    return p->doc != NULL;
}

int StartPagePrinter(PRINTER *p) { return p && p->doc; }

int WritePrinter(PRINTER *p, const void *data, int count, int *written)
{
    *written = 0;
    if (!p || !p->doc || count < 0) return 0;
    *written = (int)fwrite(data, 1, (size_t)count, p->doc);
    return *written == count;
}

int EndPagePrinter(PRINTER *p) { return p && p->doc; }

int EndDocPrinter(PRINTER *p)
{
    if (!p || !p->doc) return 0;
    int ok = fclose(p->doc) == 0;
    p->doc = NULL;
    return ok;
}

int ClosePrinter(PRINTER *p)
{
    if (!p) return 0;
    if (p->doc) fclose(p->doc);
    free(p);
    return 1;
}
