/* Stand-in for the Windows heap (msvcrt malloc/free/realloc, MFC's operator new/delete):
   one arena mapped below 2 GB, so the library's 32-bit pointer casts hold under 64-bit Mono.
   C names are prefixed (w32_) and mapped by <dllentry> so the process's own malloc stays. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>
#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

#define ARENA_SIZE (256u << 20)
#define CLASSES 28

static char *arena, *top;
static void *freelist[CLASSES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int arena_map(void)
{
    static const uintptr_t bases[] = { 0x20000000, 0x30000000, 0x40000000, 0x50000000, 0x10000000, 0x60000000 };
    for (unsigned i = 0; i < sizeof bases / sizeof bases[0]; i++) {
        void *p = mmap((void *)bases[i], ARENA_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == (void *)bases[i]) { arena = top = p; return 1; }
        if (p != MAP_FAILED) munmap(p, ARENA_SIZE);
    }
    return 0;
}

/* Blocks are powers of two from 16 bytes, with a 16-byte header holding the class. */
void *w32_malloc(size_t n)
{
    unsigned c = 0;
    while (((size_t)16 << c) < n + 16 && c < CLASSES - 1) c++;
    if (((size_t)16 << c) < n + 16) return NULL;
    pthread_mutex_lock(&lock);
    char *b = NULL;
    if (arena || arena_map()) {
        if (freelist[c]) { b = freelist[c]; freelist[c] = *(void **)b; }
        else if ((size_t)(arena + ARENA_SIZE - top) >= ((size_t)16 << c)) { b = top; top += (size_t)16 << c; }
    }
    pthread_mutex_unlock(&lock);
    if (!b) return NULL;
    memset(b, 0, (size_t)16 << c);
    *(uint32_t *)b = c;
    return b + 16;
}

void w32_free(void *p)
{
    if (!p) return;
    char *b = (char *)p - 16;
    pthread_mutex_lock(&lock);
    unsigned c = *(uint32_t *)b;
    *(void **)b = freelist[c];
    freelist[c] = b;
    pthread_mutex_unlock(&lock);
}

void *w32_realloc(void *p, size_t n)
{
    if (!p) return w32_malloc(n);
    size_t have = ((size_t)16 << *(uint32_t *)((char *)p - 16)) - 16;
    if (n <= have) return p;
    void *q = w32_malloc(n);
    if (q) { memcpy(q, p, have); w32_free(p); }
    return q;
}

void *w32_new(uint32_t n) { return w32_malloc(n ? n : 1); }
void w32_delete(void *p) { w32_free(p); }
