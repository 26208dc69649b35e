/* Stand-in for OLE automation (mapped as oleaut32.dll) and for the automation servers
   the library's wrappers drive (the CRM's and the mail client's): CoCreateInstance hands out an
   IDispatch that counts its references and records the DISPIDs invoked on it. No server logic runs.
   VARIANT and BSTR as the 32-bit library lays them out: vt at +0, value at +8; a BSTR's length
   sits 4 bytes before its characters. */
#include "win32stub.h"

#define MAXLOG 64
typedef struct disp { const void *const *vtbl; int32_t refs, n, ids[MAXLOG]; } disp;

static int32_t QueryInterface(disp *d, const void *iid, void **out);
static uint32_t AddRef(disp *d) { return (uint32_t)__atomic_add_fetch(&d->refs, 1, __ATOMIC_SEQ_CST); }
static uint32_t Release(disp *d)
{
    int32_t r = __atomic_sub_fetch(&d->refs, 1, __ATOMIC_SEQ_CST);
    if (!r) w32_free(d);
    return (uint32_t)r;
}
static int32_t QueryInterface(disp *d, const void *iid, void **out) { *out = d; AddRef(d); return 0; }
static int32_t GetTypeInfoCount(disp *d, uint32_t *n) { *n = 0; return 0; }
static int32_t GetTypeInfo(disp *d, uint32_t i, uint32_t lcid, void **out) { *out = NULL; return (int32_t)0x80004001; }
static int32_t GetIDsOfNames(disp *d, const void *iid, void *names, uint32_t n, uint32_t lcid, int32_t *ids) { return (int32_t)0x80020006; }

static int32_t Invoke(disp *d, int32_t id, const void *iid, uint32_t lcid, uint16_t flags, void *params,
                      uint16_t *result, void *excep, uint32_t *argErr)
{
    if (d->n < MAXLOG) d->ids[d->n++] = id;
    if (result) *result = 0; /* VT_EMPTY */
    return 0;
}

static const void *const vtbl[] = { QueryInterface, AddRef, Release, GetTypeInfoCount, GetTypeInfo, GetIDsOfNames, Invoke };

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t ctx, const void *iid, void **out)
{
    disp *d = w32_malloc(sizeof *d);
    if (!d) return (int32_t)0x8007000E;
    d->vtbl = vtbl; d->refs = 1;
    *out = d;
    return 0;
}

void SysFreeString(uint32_t bstr) { if (bstr) w32_free(P(bstr - 4)); }

/* VT_BSTR (8) frees the string; VT_DISPATCH (9) and VT_UNKNOWN (13) release the object. */
int32_t VariantClear(uint16_t *v)
{
    uint32_t val = *(uint32_t *)(v + 4);
    if (*v == 8) SysFreeString(val);
    else if ((*v == 9 || *v == 13) && val) ((uint32_t (*)(void *))(*(void *const **)P(val))[2])(P(val));
    *v = 0;
    return 0;
}

/* The stand-in's own record, for tests: the DISPIDs invoked on d so far. */
int stub_dispatch_log(disp *d, int32_t *ids, int max)
{
    for (int i = 0; i < d->n && i < max; i++) ids[i] = d->ids[i];
    return d->n;
}
