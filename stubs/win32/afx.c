/* Stand-in for the MFC library functions the native helpers import (mapped as mfc.dll): the module
   state, the main window, the string manager that serves CString data blocks, and
   CWordArray::SetAtGrow. All objects live in the low arena and hold 32-bit pointers, as in the 32-bit library. */
#include <stdint.h>
#include <string.h>

void *w32_malloc(size_t n);
void w32_free(void *p);
void *w32_realloc(void *p, size_t n);
#define P(v) ((void *)(uintptr_t)(v))
#define I(p) ((uint32_t)(uintptr_t)(p))

/* The first caller's block wins, so every thread sees the same object. */
static void *once(void **slot, size_t n, void (*init)(void *))
{
    void *p = __atomic_load_n(slot, __ATOMIC_ACQUIRE), *fresh;
    if (p) return p;
    fresh = w32_malloc(n);
    if (init) init(fresh);
    if (__atomic_compare_exchange_n(slot, &p, fresh, 0, __ATOMIC_ACQ_REL, __ATOMIC_ACQUIRE)) return fresh;
    w32_free(fresh);
    return p;
}

/* AFX_MODULE_STATE: +4 current app, +8 instance handle, +12 resource handle. */
uint32_t *AfxGetModuleState(void)
{
    static void *state;
    return once(&state, 64, NULL);
}

/* CWinThread::m_pMainWnd is at +28 of the app. */
void *AfxGetMainWnd(void)
{
    uint32_t app = AfxGetModuleState()[1];
    return app ? P(((uint32_t *)P(app))[7]) : NULL;
}

/* CStringData: +0 manager, +4 length, +8 capacity, +12 reference count, characters from +16. */
typedef struct { uint32_t mgr; int32_t len, alloc, refs; } CStringData;

void *AfxGetStringManager(void)
{
    static void *mgr;
    return once(&mgr, 16, NULL);
}

CStringData *AtlStringMgrAllocate(void *mgr, int nChars, int charSize)
{
    CStringData *d = nChars < 0 ? NULL : w32_malloc(sizeof *d + (size_t)(nChars + 1) * charSize);
    if (d) { d->mgr = I(mgr); d->alloc = nChars; d->refs = 1; }
    return d;
}

void AtlStringMgrFree(void *mgr, CStringData *d) { w32_free(d); }

CStringData *AtlStringMgrReallocate(void *mgr, CStringData *d, int nChars, int charSize)
{
    CStringData *n = nChars < 0 ? NULL : w32_realloc(d, sizeof *d + (size_t)(nChars + 1) * charSize);
    if (n) n->alloc = nChars;
    return n;
}

/* The empty string is shared by all: its count starts at 2, so no release frees it. */
static void nil_init(void *p) { ((CStringData *)p)->mgr = I(AfxGetStringManager()); ((CStringData *)p)->refs = 2; }

CStringData *AtlStringMgrGetNilString(void *mgr)
{
    static void *slot;
    CStringData *nil = once(&slot, sizeof *nil + 2, nil_init);
    __atomic_add_fetch(&nil->refs, 1, __ATOMIC_SEQ_CST);
    return nil;
}

/* CWordArray: +4 data, +8 size, +12 capacity, +16 grow-by. */
void WordArraySetAtGrow(uint32_t *a, int index, uint16_t value)
{
    if (index < 0) return;
    if (index >= (int)a[2]) {
        if (index >= (int)a[3]) {
            int grow = a[4] ? (int)a[4] : ((int)a[2] / 8 < 4 ? 4 : (int)a[2] / 8 > 1024 ? 1024 : (int)a[2] / 8);
            int cap = index + 1 > (int)a[3] + grow ? index + 1 : (int)a[3] + grow;
            uint16_t *d = w32_malloc((size_t)cap * 2);
            if (!d) return;
            if (a[1]) memcpy(d, P(a[1]), a[2] * 2), w32_free(P(a[1]));
            a[1] = I(d); a[3] = (uint32_t)cap;
        }
        memset((uint16_t *)P(a[1]) + a[2], 0, (size_t)(index - (int)a[2]) * 2);
        a[2] = (uint32_t)index + 1;
    }
    ((uint16_t *)P(a[1]))[index] = value;
}

/* user32's cursor: the stand-in only keeps the current cursor handle. */
static void *cursor;
void *SetCursor(void *h) { void *old = cursor; cursor = h; return old; }
void *GetCursor(void) { return cursor; }
