/* Shared by the window and GDI stand-ins (user32.c, gdi32.c): one table of the handles they hand
   out (windows, menus, icons, fonts, bitmaps, DCs) and the MFC objects attached to each. Handles
   and objects are 32-bit values, as in the 32-bit library; objects live in the low arena. */
#include <stdint.h>
#include <stddef.h>

void *w32_malloc(size_t n);
void w32_free(void *p);
#define P(v) ((void *)(uintptr_t)(v))
#define I(p) ((uint32_t)(uintptr_t)(p))

enum { K_WND = 1, K_MENU, K_ICON, K_FONT, K_BITMAP, K_DC };

/* A list, combo, tab or menu entry: id, flags and popup menu for menus. */
typedef struct { uint32_t id, flags, popup; char *text; } item;

typedef struct obj {
    int kind;
    uint32_t h;                 /* its handle */
    uint32_t perm, temp;        /* the MFC object attached, and the temporary one FromHandle made */
    char cls[32], *text;        /* window: class and text; font: face name */
    uint32_t parent, id, menu, font, bitmap; /* DC: its window, its bitmap; window: its background */
    int enabled, visible, result, limit, cur, cx, cy;
    item *items;
    int n;
    unsigned long thread;       /* window: the thread whose queue gets its posted messages */
} obj;

obj *obj_new(int kind);
obj *obj_get(uintptr_t h, int kind);
void obj_free(obj *o);
char *str_dup(const char *s);
/* MFC's FromHandle: the attached object, else a temporary one of size bytes with the handle at off. */
void *obj_from_handle(uintptr_t h, int kind, unsigned size, unsigned off);
