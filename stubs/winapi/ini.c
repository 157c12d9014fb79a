/* Stands in for kernel32 GetPrivateProfileString / WritePrivateProfileString (INI files such as DELFIN.INI, read
   and written by Pacific.FunctionStatic and PS_ArchivosTexto.ArchivosTexto) and user32 WinHelp (does nothing).
   Paths may use '\'; the file name is matched without regard to case, as are section and key names.
   A missing file, section or key gives the caller's default; writing creates the file, section and key. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <dirent.h>
#include <sys/stat.h>

/* The Windows path as a Linux path: '\' becomes '/', and a file that does not exist with that case is looked up
   in its folder without regard to case. */
static void ini_path(const char *in, char *out, size_t size)
{
    struct stat st;
    snprintf(out, size, "%s", in ? in : "");
    for (char *c = out; *c; c++) if (*c == '\\') *c = '/';
    if (stat(out, &st) == 0) return;
    char *slash = strrchr(out, '/');
    const char *name = slash ? slash + 1 : out;
    char dir[4096];
    snprintf(dir, sizeof dir, "%.*s", slash ? (int)(slash - out) : 1, slash ? out : ".");
    if (slash && slash == out) strcpy(dir, "/");
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
        if (strcasecmp(e->d_name, name) == 0) {
            snprintf(out, size, "%s%s%s", slash ? dir : "", slash && strcmp(dir, "/") ? "/" : "", e->d_name);
            break;
        }
    closedir(d);
}

static char *read_all(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(*len + 1);
    if (buf) buf[fread(buf, 1, *len, f)] = 0;
    fclose(f);
    return buf;
}

/* Bounds of the text of [s, e) without surrounding blanks. */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* One line of the file: [s, e) without its line break; section is set for a "[name]" line, key for "key=value". */
typedef struct { const char *s, *e, *ks, *ke, *vs, *ve; int section; } LINE;

static int next_line(const char **p, LINE *l)
{
    if (!**p) return 0;
    l->s = *p;
    l->e = strchr(*p, '\n');
    if (!l->e) l->e = *p + strlen(*p);
    *p = *l->e ? l->e + 1 : l->e;
    const char *s = l->s, *e = l->e;
    trim(&s, &e);
    l->section = 0;
    l->ks = l->ke = NULL;
    if (s < e && *s == '[') {
        const char *close = memchr(s, ']', e - s);
        if (close) { l->section = 1; l->ks = s + 1; l->ke = close; trim(&l->ks, &l->ke); }
    } else if (s < e && *s != ';') {
        const char *eq = memchr(s, '=', e - s);
        if (eq) { l->ks = s; l->ke = eq; l->vs = eq + 1; l->ve = e; trim(&l->ks, &l->ke); trim(&l->vs, &l->ve); }
    }
    return 1;
}

static int copy_out(const char *s, size_t n, char *ret, int size)
{
    if (!ret || size <= 0) return 0;
    if (n > (size_t)size - 1) n = size - 1;
    memcpy(ret, s, n);
    ret[n] = 0;
    return (int)n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *file)
{
    char path[4096];
    long len;
    ini_path(file, path, sizeof path);
    char *text = read_all(path, &len);
    if (text && section && key) {
        const char *p = text;
        int in = 0;
        LINE l;
        while (next_line(&p, &l)) {
            if (l.section) in = same(l.ks, l.ke, section);
            else if (in && l.ks && same(l.ks, l.ke, key)) {
                const char *vs = l.vs, *ve = l.ve;
                if (ve - vs >= 2 && (*vs == '"' || *vs == '\'') && ve[-1] == *vs) { vs++; ve--; }
                int n = copy_out(vs, ve - vs, ret, size);
                free(text);
                return n;
            }
        }
    }
    free(text);
    if (!def) def = "";
    size_t n = strlen(def);
    while (n > 0 && def[n - 1] == ' ') n--;
    return copy_out(def, n, ret, size);
}

static void put(char **out, size_t *n, size_t *cap, const char *s, size_t len)
{
    if (*n + len + 1 > *cap) {
        *cap = (*n + len + 1) * 2;
        *out = realloc(*out, *cap);
    }
    memcpy(*out + *n, s, len);
    *n += len;
    (*out)[*n] = 0;
}

/* Sets key=val in section (a NULL val removes the key, a NULL key the whole section). */
int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096];
    long len = 0;
    if (!section) return 0;
    ini_path(file, path, sizeof path);
    char *text = read_all(path, &len);
    const char *nl = text && strstr(text, "\r\n") ? "\r\n" : "\n";
    char *out = NULL;
    size_t n = 0, cap = 0;
    put(&out, &n, &cap, "", 0);
    const char *p = text ? text : "";
    int in = 0, found_section = 0, done = 0;
    size_t end_of_section = 0;   /* where a new key of the section goes: after its last non-blank line */
    LINE l;
    while (next_line(&p, &l)) {
        if (l.section) {
            in = same(l.ks, l.ke, section);
            found_section |= in;
        }
        if (in && !key) continue;
        if (in && !l.section && l.ks && same(l.ks, l.ke, key)) {
            if (!done && val) {
                put(&out, &n, &cap, key, strlen(key));
                put(&out, &n, &cap, "=", 1);
                put(&out, &n, &cap, val, strlen(val));
                put(&out, &n, &cap, nl, strlen(nl));
            }
            done = 1;
            continue;
        }
        put(&out, &n, &cap, l.s, l.e - l.s + (*l.e ? 1 : 0));
        if (!*l.e && l.e > l.s) put(&out, &n, &cap, nl, strlen(nl));
        const char *s = l.s, *e = l.e;
        trim(&s, &e);
        if (in && s < e) end_of_section = n;
    }
    if (key && val && !done) {
        size_t klen = strlen(key), vlen = strlen(val), nll = strlen(nl);
        char *line = malloc(strlen(section) + klen + vlen + 3 * nll + 4);
        if (found_section) sprintf(line, "%s=%s%s", key, val, nl);
        else sprintf(line, "[%s]%s%s=%s%s", section, nl, key, val, nl);
        size_t at = found_section ? end_of_section : n, add = strlen(line);
        put(&out, &n, &cap, line, add);                       /* grow, then move the tail behind the new line */
        memmove(out + at + add, out + at, n - add - at);
        memcpy(out + at, line, add);
        free(line);
    }
    free(text);
    FILE *f = fopen(path, "wb");
    int ok = f && fwrite(out, 1, n, f) == n;
    if (f) fclose(f);
    free(out);
    return ok;
}

int WinHelp(int hwnd, const char *file, int command, int data)
{
    return 1;
}
