/* Stand-in for gdi32 and MFC's CGdiObject (mapped as gdi32.dll and mfc.dll): fonts, bitmaps and
   device contexts are handles in the table of user32.c, handed out and released. Nothing is drawn:
   a DC records the bitmap selected into it, and a blit onto a window's DC records the source
   bitmap as that window's background. CGdiObject: m_hObject at +4. */
#include "win32stub.h"
#include <string.h>

void *CreateFontA(int height, int width, int esc, int orient, int weight, uint32_t italic, uint32_t underline,
                  uint32_t strike, uint32_t charset, uint32_t outPrec, uint32_t clipPrec, uint32_t quality,
                  uint32_t pitch, const char *face)
{
    obj *o = obj_new(K_FONT);
    if (!o) return NULL;
    o->text = str_dup(face);
    o->cy = height; o->cx = width;
    return P(o->h);
}

/* Only integer resource IDs name a bitmap here. */
void *LoadBitmapA(void *inst, const char *name)
{
    obj *o = !name || (uintptr_t)name >> 16 ? NULL : obj_new(K_BITMAP);
    return o ? (o->id = (uint32_t)(uintptr_t)name, P(o->h)) : NULL;
}

/* A new memory DC holds a 1x1 stock bitmap, as in Windows. */
static uint32_t stock_bitmap(void)
{
    static obj *stock;
    if (!stock) stock = obj_new(K_BITMAP);
    return stock->h;
}

void *CreateCompatibleDC(void *hdc)
{
    obj *o = hdc && !obj_get((uintptr_t)hdc, K_DC) ? NULL : obj_new(K_DC);
    return o ? (o->bitmap = stock_bitmap(), P(o->h)) : NULL;
}

void *GetDC(void *hwnd)
{
    obj *w = obj_get((uintptr_t)hwnd, K_WND), *o = w ? obj_new(K_DC) : NULL;
    return o ? (o->parent = w->h, P(o->h)) : NULL;
}

int DeleteDC(void *hdc) { obj *o = obj_get((uintptr_t)hdc, K_DC); return o ? (obj_free(o), 1) : 0; }
int ReleaseDC(void *hwnd, void *hdc) { obj *o = obj_get((uintptr_t)hdc, K_DC); return o && o->parent == I(hwnd) ? (obj_free(o), 1) : 0; }

void *SelectObject(void *hdc, void *h)
{
    obj *dc = obj_get((uintptr_t)hdc, K_DC), *o = obj_get((uintptr_t)h, 0);
    uint32_t old;
    if (!dc || !o) return NULL;
    if (o->kind == K_BITMAP && !dc->parent) { old = dc->bitmap; dc->bitmap = o->h; return P(old); }
    if (o->kind == K_FONT) { old = dc->font; dc->font = o->h; return P(old); }
    return NULL;
}

int DeleteObject(void *h)
{
    obj *o = obj_get((uintptr_t)h, 0);
    if (!o || (o->kind != K_FONT && o->kind != K_BITMAP)) return 0;
    if (o->h != stock_bitmap()) obj_free(o);
    return 1;
}

/* OBJ_FONT 6, OBJ_BITMAP 7, OBJ_DC 3, OBJ_MEMDC 10; 0 for a handle that is gone. */
uint32_t GetObjectType(void *h)
{
    obj *o = obj_get((uintptr_t)h, 0);
    return !o ? 0 : o->kind == K_FONT ? 6 : o->kind == K_BITMAP ? 7 : o->kind == K_DC ? (o->parent ? 3 : 10) : 0;
}

static int blit(void *dst, void *src, uint32_t rop)
{
    obj *d = obj_get((uintptr_t)dst, K_DC), *s = obj_get((uintptr_t)src, K_DC), *w;
    if (!d || (!s && ((rop >> 2) ^ rop) & 0x330000)) return 0; /* a rop that reads the source needs one */
    if (s && (w = obj_get(d->parent, K_WND))) w->bitmap = s->bitmap;
    return 1;
}

int BitBlt(void *dst, int x, int y, int w, int h, void *src, int xs, int ys, uint32_t rop) { return blit(dst, src, rop); }
int StretchBlt(void *dst, int x, int y, int w, int h, void *src, int xs, int ys, int ws, int hs, uint32_t rop) { return blit(dst, src, rop); }

/* ---- MFC ---- */
int GdiObjectAttach(uint32_t *gdi, void *h)
{
    obj *o = obj_get((uintptr_t)h, 0);
    if (!h) return 0;
    gdi[1] = I(h);
    if (o) o->perm = I(gdi);
    return 1;
}

void *GdiObjectDetach(uint32_t *gdi)
{
    obj *o = obj_get(gdi[1], 0);
    void *h = P(gdi[1]);
    if (o && o->perm == I(gdi)) o->perm = 0;
    gdi[1] = 0;
    return h;
}

void *GdiObjectFromHandle(void *h) { return obj_get((uintptr_t)h, 0) ? obj_from_handle((uintptr_t)h, 0, 8, 4) : NULL; }
