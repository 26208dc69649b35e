/* Stand-in for the kernel32 (and oleaut32 date) functions the native helpers call: Sleep, file copy
   and attributes, file times, ini files, and modules whose string table comes from a resource script
   (lines `<id> "text"`, as in an .rc STRINGTABLE). Handles live in the low arena. */
#define _GNU_SOURCE
#include <ctype.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

void *w32_malloc(size_t n);
void w32_free(void *p);

void Sleep(uint32_t ms) { usleep((useconds_t)ms * 1000); }

/* ---- files ---- */
typedef struct { uint32_t lo, hi; } FILETIME;
#define EPOCH_DIFF 116444736000000000LL /* 1601-01-01 to 1970-01-01 in 100 ns */

static void to_filetime(const struct timespec *t, FILETIME *ft)
{
    uint64_t v = (uint64_t)t->tv_sec * 10000000ULL + (uint64_t)t->tv_nsec / 100 + EPOCH_DIFF;
    ft->lo = (uint32_t)v; ft->hi = (uint32_t)(v >> 32);
}

int CopyFileA(const char *src, const char *dst, int failIfExists)
{
    struct stat st;
    char buf[65536];
    ssize_t r;
    int in = open(src, O_RDONLY), out, ok = 1;
    if (in < 0) return 0;
    fstat(in, &st);
    out = open(dst, O_WRONLY | O_CREAT | O_TRUNC | (failIfExists ? O_EXCL : 0), st.st_mode & 0777);
    if (out < 0) { close(in); return 0; }
    while (ok && (r = read(in, buf, sizeof buf)) > 0) ok = write(out, buf, (size_t)r) == r;
    if (r < 0) ok = 0;
    struct timespec times[2] = { st.st_atim, st.st_mtim }; /* the copy keeps the source's write time */
    futimens(out, times);
    close(in);
    return close(out) == 0 && ok;
}

uint32_t GetFileAttributesA(const char *path)
{
    struct stat st;
    if (!path || stat(path, &st)) return 0xFFFFFFFF;
    return (S_ISDIR(st.st_mode) ? 0x10 : 0x20) | (access(path, W_OK) ? 0x1 : 0);
}

int GetFileAttributesExA(const char *path, int level, uint32_t *data)
{
    struct stat st;
    if (level != 0 || !path || stat(path, &st)) return 0;
    data[0] = GetFileAttributesA(path);
    to_filetime(&st.st_ctim, (FILETIME *)(data + 1));
    to_filetime(&st.st_atim, (FILETIME *)(data + 3));
    to_filetime(&st.st_mtim, (FILETIME *)(data + 5));
    data[7] = (uint32_t)((uint64_t)st.st_size >> 32);
    data[8] = (uint32_t)st.st_size;
    return 1;
}

static int64_t ft64(const FILETIME *f) { return (int64_t)(((uint64_t)f->hi << 32) | f->lo); }

int CompareFileTime(const FILETIME *a, const FILETIME *b)
{
    return ft64(a) < ft64(b) ? -1 : ft64(a) > ft64(b);
}

int FileTimeToLocalFileTime(const FILETIME *ft, FILETIME *local)
{
    struct tm tm;
    time_t t = (time_t)((ft64(ft) - EPOCH_DIFF) / 10000000);
    if (!localtime_r(&t, &tm)) return 0;
    uint64_t v = (uint64_t)(ft64(ft) + (int64_t)tm.tm_gmtoff * 10000000);
    local->lo = (uint32_t)v; local->hi = (uint32_t)(v >> 32);
    return 1;
}

/* SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds (16-bit each). */
int FileTimeToSystemTime(const FILETIME *ft, uint16_t *st)
{
    struct tm tm;
    int64_t v = ft64(ft);
    if (v < 0) return 0;
    time_t t = (time_t)((v - EPOCH_DIFF) / 10000000 - ((v - EPOCH_DIFF) % 10000000 < 0));
    if (!gmtime_r(&t, &tm)) return 0;
    uint16_t f[8] = { (uint16_t)(tm.tm_year + 1900), (uint16_t)(tm.tm_mon + 1), (uint16_t)tm.tm_wday, (uint16_t)tm.tm_mday,
                      (uint16_t)tm.tm_hour, (uint16_t)tm.tm_min, (uint16_t)tm.tm_sec, (uint16_t)(((v - EPOCH_DIFF) % 10000000 + 10000000) % 10000000 / 10000) };
    memcpy(st, f, sizeof f);
    return 1;
}

/* oleaut32: days since 1899-12-30; before that day the time of day still counts forwards. */
int SystemTimeToVariantTime(const uint16_t *st, double *out)
{
    static const int mdays[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int y = st[0], m = st[1], d = st[3];
    int leap = (y % 4 == 0 && y % 100 != 0) || y % 400 == 0;
    if (y < 100 || y > 9999 || m < 1 || m > 12 || d < 1 || d > mdays[m - 1] + (m == 2 && leap)
        || st[4] > 23 || st[5] > 59 || st[6] > 59)
        return 0;
    /* days from civil date (proleptic Gregorian) */
    int yy = y - (m <= 2), era = yy / 400, yoe = yy - era * 400;
    int doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    long days = era * 146097L + yoe * 365L + yoe / 4 - yoe / 100 + doy - 693899L;
    double frac = (st[4] * 3600 + st[5] * 60 + st[6]) / 86400.0;
    *out = days < 0 ? days - frac : days + frac;
    return 1;
}

/* ---- ini files ---- */
static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t') s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Finds the line of `key` in `section` (or the section's header when key is NULL). */
static char *ini_find(char *text, const char *section, const char *key, char **sectionEnd)
{
    int in = 0;
    char *line = text, *found = NULL;
    *sectionEnd = NULL;
    while (line && *line) {
        char *next = strchr(line, '\n'), save = 0;
        if (next) { save = *++next; *next = 0; }
        char copy[1024];
        snprintf(copy, sizeof copy, "%s", line);
        char *t = trim(copy);
        if (next) *next = save;
        if (*t == '[') {
            if (in) { *sectionEnd = line; return found; }
            char *e = strchr(t, ']');
            if (e) *e = 0;
            in = !strcasecmp(trim(t + 1), section);
            if (in && !key) found = line;
        } else if (in && key) {
            char *eq = strchr(t, '=');
            if (eq) { *eq = 0; if (!strcasecmp(trim(t), key)) return line; }
        }
        line = next;
    }
    if (in) *sectionEnd = text + strlen(text);
    return found;
}

static char *read_all(const char *file)
{
    FILE *f = fopen(file, "rb");
    char *s;
    long n = 0;
    if (f) { fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET); }
    s = calloc(1, (size_t)n + 1);
    if (f) { n = (long)fread(s, 1, (size_t)n, f); s[n] = 0; fclose(f); }
    return s;
}

uint32_t GetPrivateProfileStringA(const char *section, const char *key, const char *dflt, char *buf, uint32_t size, const char *file)
{
    char *text = read_all(file), *end, *line, *v = NULL;
    char value[1024];
    if (!size) { free(text); return 0; }
    if (section && key && (line = ini_find(text, section, key, &end))) {
        char *nl = strchr(line, '\n');
        snprintf(value, sizeof value, "%.*s", nl ? (int)(nl - line) : (int)strlen(line), line);
        v = trim(strchr(value, '=') + 1);
        size_t n = strlen(v);
        if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = 0; v++; }
    } else {
        snprintf(value, sizeof value, "%s", dflt ? dflt : "");
        v = trim(value);
    }
    free(text);
    snprintf(buf, size, "%s", v);
    return (uint32_t)strlen(buf);
}

int WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
    char *text = read_all(file), *end, *line, *cut = NULL, *rest = NULL;
    FILE *f;
    if (!section) { free(text); return 0; }
    line = ini_find(text, section, key, &end);
    if (line && key) { cut = line; rest = strchr(line, '\n'); rest = rest ? rest + 1 : line + strlen(line); }
    else if (line) { cut = line; rest = end; }          /* key NULL: the whole section goes */
    else if (end) { cut = rest = end; }                 /* new key at the section's end */
    else { cut = rest = text + strlen(text); }
    if (!(f = fopen(file, "wb"))) { free(text); return 0; }
    fwrite(text, 1, (size_t)(cut - text), f);
    if (key && value) {
        if (!end && !line) fprintf(f, "%s[%s]\n", cut > text && cut[-1] != '\n' ? "\n" : "", section);
        else if (cut > text && cut[-1] != '\n') fputc('\n', f);
        fprintf(f, "%s=%s\n", key, value);
    }
    fputs(rest, f);
    free(text);
    return fclose(f) == 0;
}

/* ---- modules and their string tables ---- */
typedef struct module { struct module *next; uint32_t blocks, size[4096]; uint16_t *data[4096]; } module;
static module *modules;

static void add_string(module *m, unsigned id, const uint16_t *s, unsigned len)
{
    unsigned b = id / 16 + 1, i, pos = 0, size = 0;
    if (b >= 4096) return;
    uint16_t *old = m->data[b], *blk;
    uint32_t oldsize = m->size[b];
    blk = w32_malloc(oldsize + 34 + len * 2);
    /* a block is 16 entries, each a 16-bit count followed by that many UTF-16 characters */
    for (i = 0; i < 16; i++) {
        unsigned n = old && pos < oldsize / 2 ? old[pos] : 0;
        const uint16_t *src = old ? old + pos + 1 : NULL;
        pos += old ? n + 1 : 0;
        if (i == id % 16) { n = len; src = s; }
        blk[size / 2] = (uint16_t)n;
        if (n) memcpy(blk + size / 2 + 1, src, n * 2);
        size += 2 + n * 2;
    }
    w32_free(old);
    m->data[b] = blk;
    m->size[b] = size;
}

void *LoadLibraryA(const char *file)
{
    FILE *f = fopen(file, "rb");
    char line[2048];
    uint16_t w[2048];
    if (!f) return NULL;
    module *m = w32_malloc(sizeof *m);
    while (fgets(line, sizeof line, f)) {
        char *p = line, *q;
        while (isspace((unsigned char)*p)) p++;
        if (!isdigit((unsigned char)*p)) continue;
        unsigned id = (unsigned)strtoul(p, &q, 0), n = 0;
        while (*q == ',' || isspace((unsigned char)*q)) q++;
        if (*q++ != '"') continue;
        for (; *q && n < 2047; q++) {
            if (*q == '"' && q[1] != '"') break;
            if (*q == '"') q++;
            else if (*q == '\\' && q[1]) { q++; *q = *q == 'n' ? '\n' : *q == 't' ? '\t' : *q == 'r' ? '\r' : *q; }
            w[n++] = (unsigned char)*q;
        }
        add_string(m, id, w, n);
    }
    fclose(f);
    m->next = modules;
    modules = m;
    return m;
}

int FreeLibrary(module *m)
{
    for (module **p = &modules; *p; p = &(*p)->next)
        if (*p == m) {
            *p = m->next;
            for (int b = 0; b < 4096; b++) w32_free(m->data[b]);
            w32_free(m);
            return 1;
        }
    return 0;
}

/* HRSRC: the address of the block's slot; only the string table (type 6) is served. */
void *FindResourceA(module *m, const char *name, uintptr_t type)
{
    uintptr_t b = (uintptr_t)name;
    if (type != 6 || b >= 4096) return NULL;
    for (module *p = modules; p; p = p->next)
        if (p == m) return m->data[b] ? &m->data[b] : NULL;
    return NULL;
}

void *LoadResource(module *m, uint16_t **res) { return res ? *res : NULL; }
void *LockResource(void *h) { return h; }
uint32_t SizeofResource(module *m, uint16_t **res) { return res ? m->size[res - m->data] : 0; }

/* MFC: the first loaded module whose string table holds the string's block. */
void *AfxFindStringResourceHandle(unsigned id)
{
    for (module *p = modules; p; p = p->next)
        if (id / 16 + 1 < 4096 && p->data[id / 16 + 1]) return p;
    return NULL;
}
