/* Stand-in for the Microsoft C runtime functions whose Windows behaviour differs from glibc's:
   clock in wall-clock milliseconds, _time64/_localtime64 (result in the low arena), the _mbs
   functions for a single-byte code page, and vsprintf/_vscprintf over a Windows va_list (a plain
   pointer to 32-bit argument slots). Prefixed names are mapped by <dllentry>. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

void *w32_malloc(size_t n);

int32_t w32_clock(void)
{
    static struct timespec start;
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    if (!start.tv_sec && !start.tv_nsec) start = now;
    return (int32_t)((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000);
}

int64_t _time64(int64_t *t)
{
    int64_t now = (int64_t)time(NULL);
    if (t) *t = now;
    return now;
}

/* The Windows struct tm: nine ints, returned in a per-thread buffer of the low arena. */
int32_t *_localtime64(const int64_t *t)
{
    static __thread int32_t *buf;
    struct tm tm;
    time_t v;
    if (!t || *t < 0) return NULL;
    v = (time_t)*t;
    if (!localtime_r(&v, &tm)) return NULL;
    if (!buf && !(buf = w32_malloc(9 * sizeof(int32_t)))) return NULL;
    int32_t f[9] = { tm.tm_sec, tm.tm_min, tm.tm_hour, tm.tm_mday, tm.tm_mon, tm.tm_year, tm.tm_wday, tm.tm_yday, tm.tm_isdst };
    memcpy(buf, f, sizeof f);
    return buf;
}

static unsigned fold(unsigned char c)
{
    return (c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7) ? c + 32 : c;
}

int _mbscmp(const unsigned char *a, const unsigned char *b)
{
    while (*a && *a == *b) a++, b++;
    return *a < *b ? -1 : *a > *b;
}

int _mbsicmp(const unsigned char *a, const unsigned char *b)
{
    while (*a && fold(*a) == fold(*b)) a++, b++;
    return fold(*a) < fold(*b) ? -1 : fold(*a) > fold(*b);
}

unsigned char *_mbsinc(const unsigned char *p) { return (unsigned char *)p + 1; }

unsigned char *_mbsrchr(const unsigned char *s, unsigned c)
{
    const unsigned char *r = NULL;
    do if (*s == (unsigned char)c) r = s; while (*s++);
    return (unsigned char *)r;
}

int _ismbcspace(unsigned c) { return c == ' ' || (c >= 9 && c <= 13); }

/* Formats over a Windows va_list: ints, chars and pointers take 4 bytes, doubles and I64/ll 8. */
#define EMIT(...) do { \
        int len_ = snprintf(n < cap ? out + n : NULL, n < cap ? cap - n : 0, __VA_ARGS__); \
        if (len_ > 0) n += (size_t)len_; \
    } while (0)
#define EMITV(v) do { \
        if (ns == 2) EMIT(spec, star[0], star[1], v); else if (ns) EMIT(spec, star[0], v); else EMIT(spec, v); \
    } while (0)

static int wformat(char *out, size_t cap, const char *fmt, const unsigned char *args)
{
    size_t n = 0;
    char spec[64];
    while (*fmt) {
        if (*fmt != '%' || fmt[1] == '%') {
            if (n + 1 < cap) out[n] = *fmt;
            n++;
            fmt += *fmt == '%' ? 2 : 1;
            continue;
        }
        size_t k = 0;
        int star[2], ns = 0, wide = 0;
        spec[k++] = *fmt++;
        while (*fmt && strchr("-+ #0123456789.*", *fmt)) {
            if (*fmt == '*' && ns < 2) { star[ns++] = *(const int32_t *)args; args += 4; }
            if (k < 40) spec[k++] = *fmt;
            fmt++;
        }
        if (!strncmp(fmt, "I64", 3)) { wide = 1; fmt += 3; }
        else if (!strncmp(fmt, "ll", 2)) { wide = 1; fmt += 2; }
        else while (*fmt == 'l' || *fmt == 'h') fmt++;
        char conv = *fmt ? *fmt++ : 0;
        if (!conv) break;
        if (wide) { spec[k++] = 'l'; spec[k++] = 'l'; }
        spec[k++] = conv; spec[k] = 0;
        if (strchr("eEfgGaA", conv)) {
            double d; memcpy(&d, args, 8); args += 8;
            EMITV(d);
        } else if (wide) {
            int64_t v; memcpy(&v, args, 8); args += 8;
            EMITV(v);
        } else if (conv == 's') {
            const char *v = (const char *)(uintptr_t)*(const uint32_t *)args; args += 4;
            EMITV(v ? v : "(null)");
        } else if (conv == 'p') {
            EMIT("%08X", *(const uint32_t *)args); args += 4;
        } else {
            int32_t v = *(const int32_t *)args; args += 4;
            EMITV(v);
        }
    }
    if (cap) out[n < cap ? n : cap - 1] = 0;
    return (int)n;
}

int w32_vsprintf(char *buf, const char *fmt, const unsigned char *args) { return wformat(buf, (size_t)-1 >> 1, fmt, args); }
int _vscprintf(const char *fmt, const unsigned char *args) { return wformat(NULL, 0, fmt, args); }
