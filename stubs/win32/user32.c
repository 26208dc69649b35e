/* Stand-in for user32 and MFC's window classes (mapped as user32.dll and mfc.dll): a plain table of
   windows with their class, text, parent, child ID, state, font, menu and list items, on which the
   messages the library sends do their work; menus, icons and a posted-message queue. Nothing is
   drawn. MFC objects (CWnd: m_hWnd at +28) live in the low arena. */
#include "win32stub.h"
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAXOBJ 4096
static obj *objs[MAXOBJ];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

char *str_dup(const char *s) { return strcpy(malloc(strlen(s ? s : "") + 1), s ? s : ""); }

obj *obj_new(int kind)
{
    static int next; /* handles go round the table, so a freed one is not handed out again soon */
    obj *o = NULL;
    pthread_mutex_lock(&lock);
    for (int k = 0, i; k < MAXOBJ && !o; k++)
        if (!objs[i = (next + k) % MAXOBJ]) {
            next = i + 1;
            o = objs[i] = calloc(1, sizeof *o);
            o->kind = kind; o->h = 0x10000 + (uint32_t)i; o->enabled = 1; o->cur = -1; o->limit = 30000;
            o->thread = (unsigned long)pthread_self();
        }
    pthread_mutex_unlock(&lock);
    return o;
}

obj *obj_get(uintptr_t h, int kind)
{
    obj *o = h >= 0x10000 && h < 0x10000 + MAXOBJ ? objs[h - 0x10000] : NULL;
    return o && (!kind || o->kind == kind) ? o : NULL;
}

void obj_free(obj *o)
{
    for (int i = 0; i < o->n; i++) free(o->items[i].text);
    if (o->perm && o->kind == K_WND) ((uint32_t *)P(o->perm))[7] = 0; /* MFC detaches at WM_NCDESTROY */
    w32_free(P(o->temp));
    objs[o->h - 0x10000] = NULL;
    free(o->items); free(o->text); free(o);
}

void *obj_from_handle(uintptr_t h, int kind, unsigned size, unsigned off)
{
    obj *o = obj_get(h, kind);
    if (!o) return NULL;
    if (o->perm) return P(o->perm);
    if (!o->temp) {
        char *t = w32_malloc(size);
        *(uint32_t *)(t + off) = o->h;
        o->temp = I(t);
    }
    return P(o->temp);
}

static int add_item(obj *o, int at, uint32_t id, uint32_t flags, const char *text)
{
    if (at < 0 || at > o->n) at = o->n;
    o->items = realloc(o->items, (size_t)(o->n + 1) * sizeof *o->items);
    memmove(o->items + at + 1, o->items + at, (size_t)(o->n - at) * sizeof *o->items);
    o->items[at] = (item){ id, flags, flags & 0x10 ? id : 0, str_dup(text) };
    o->n++;
    return at;
}

/* ---- windows ---- */
void *CreateWindowExA(uint32_t ex, const char *cls, const char *title, uint32_t style, int x, int y, int cx, int cy,
                      void *parent, void *menu, void *inst, void *param)
{
    obj *p = obj_get((uintptr_t)parent, K_WND), *o;
    if ((parent && !p) || !(o = obj_new(K_WND))) return NULL;
    strncpy(o->cls, cls ? cls : "", sizeof o->cls - 1);
    o->text = str_dup(title);
    o->parent = p ? p->h : 0;
    if (style & 0x40000000) o->id = (uint32_t)(uintptr_t)menu; else o->menu = (uint32_t)(uintptr_t)menu;
    o->enabled = !(style & 0x08000000); o->visible = !!(style & 0x10000000);
    o->cx = cx; o->cy = cy;
    if (param) { o->perm = I(param); ((uint32_t *)param)[7] = o->h; } /* the CWnd being created */
    return P(o->h);
}

int DestroyWindow(void *hwnd)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    for (int i = 0; i < MAXOBJ; i++)
        if (objs[i] && objs[i]->kind == K_WND && objs[i]->parent == o->h) DestroyWindow(P(objs[i]->h));
    obj_free(o);
    return 1;
}

int IsWindowEnabled(void *hwnd) { obj *o = obj_get((uintptr_t)hwnd, K_WND); return o && o->enabled; }

int EnableWindow(void *hwnd, int enable)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    int wasDisabled = !o->enabled;
    o->enabled = enable != 0;
    return wasDisabled;
}

int SetWindowTextA(void *hwnd, const char *s)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    free(o->text);
    o->text = str_dup(s);
    return 1;
}

int GetWindowTextA(void *hwnd, char *buf, int max)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o || max <= 0) return 0;
    int n = (int)strlen(o->text) < max - 1 ? (int)strlen(o->text) : max - 1;
    memcpy(buf, o->text, (size_t)n);
    buf[n] = 0;
    return n;
}

void *GetParent(void *hwnd) { obj *o = obj_get((uintptr_t)hwnd, K_WND); return o ? P(o->parent) : NULL; }

static obj *child(uint32_t parent, uint32_t id, const char *cls)
{
    for (int i = 0; i < MAXOBJ; i++) {
        obj *o = objs[i];
        if (o && o->kind == K_WND && o->parent == parent && (cls ? !strcasecmp(o->cls, cls) : o->id == id)) return o;
    }
    return NULL;
}

/* GW_HWNDFIRST 0, GW_HWNDLAST 1, GW_HWNDNEXT 2, GW_HWNDPREV 3, GW_CHILD 5; siblings in creation order. */
void *GetWindow(void *hwnd, unsigned cmd)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND), *r = NULL;
    if (!o || cmd == 4 || cmd > 5) return NULL;
    uint32_t parent = cmd == 5 ? o->h : o->parent;
    for (int i = 0; i < MAXOBJ; i++) {
        obj *s = objs[i];
        if (!s || s->kind != K_WND || s->parent != parent) continue;
        if (cmd == 2 && s->h <= o->h) continue;
        if (cmd == 3 && s->h >= o->h) break;
        r = s;
        if (cmd == 0 || cmd == 2 || cmd == 5) break;
    }
    return r ? P(r->h) : NULL;
}

void *FindWindowA(const char *cls, const char *title)
{
    for (int i = 0; i < MAXOBJ; i++) {
        obj *o = objs[i];
        if (o && o->kind == K_WND && !o->parent && (!cls || !strcasecmp(o->cls, cls)) && (!title || !strcasecmp(o->text, title)))
            return P(o->h);
    }
    return NULL;
}

int GetClientRect(void *hwnd, int32_t *rc)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    rc[0] = rc[1] = 0; rc[2] = o->cx; rc[3] = o->cy;
    return 1;
}

int EndDialog(void *hwnd, int result)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    o->result = result; o->visible = 0;
    return 1;
}

/* ---- messages ---- */
static struct { uint32_t hwnd, msg, wp; int32_t lp; } last; /* MFC's current message, for Default() */

int DefWindowProcA(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    if (!o) return 0;
    switch (msg) {
    case 0x0C: return SetWindowTextA(hwnd, P(lp));                       /* WM_SETTEXT */
    case 0x0D: return GetWindowTextA(hwnd, P(lp), (int)wp);              /* WM_GETTEXT */
    case 0x0E: return (int)strlen(o->text);                              /* WM_GETTEXTLENGTH */
    case 0x10: return DestroyWindow(hwnd), 0;                            /* WM_CLOSE */
    case 0x18: o->visible = wp != 0; return 0;                           /* WM_SHOWWINDOW */
    }
    return 0;
}

/* The list box, combo box and tab messages share their work: add, delete, select, text, count. */
int SendMessageA(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND), *t;
    int i = (int)wp, valid = o && i >= 0 && i < o->n;
    if (!o) return 0;
    last.hwnd = o->h; last.msg = msg; last.wp = wp; last.lp = lp;
    switch (msg) {
    case 0x30: o->font = wp; return 0;                                   /* WM_SETFONT */
    case 0x31: return (int)o->font;                                      /* WM_GETFONT */
    case 0xBA: i = 1;                                                    /* EM_GETLINECOUNT */
        for (const char *p = o->text; *p; p++) i += *p == '\n';
        return i;
    case 0xC5: o->limit = wp ? (int)wp : 0x7FFFFFFE; return 0;           /* EM_LIMITTEXT */
    case 0xD5: return o->limit;                                          /* EM_GETLIMITTEXT */
    case 0x180: case 0x143: return add_item(o, -1, 0, 0, P(lp));          /* LB_, CB_ADDSTRING */
    case 0x1307: return add_item(o, i, 0, 0, lp && (*(uint32_t *)P(lp) & 1) ? P(((uint32_t *)P(lp))[3]) : ""); /* TCM_INSERTITEMA */
    case 0x182: case 0x144:                                              /* LB_, CB_DELETESTRING */
        if (!valid) return -1;
        free(o->items[i].text);
        memmove(o->items + i, o->items + i + 1, (size_t)(--o->n - i) * sizeof *o->items);
        o->cur = o->cur == i ? -1 : o->cur > i ? o->cur - 1 : o->cur;
        return o->n;
    case 0x186: case 0x14E: o->cur = valid ? i : -1; return valid ? i : -1; /* LB_, CB_SETCURSEL */
    case 0x188: case 0x147: return o->cur;                               /* LB_, CB_GETCURSEL */
    case 0x189: case 0x148: return valid ? (int)strlen(strcpy(P(lp), o->items[i].text)) : -1; /* LB_GETTEXT, CB_GETLBTEXT */
    case 0x18A: case 0x149: return valid ? (int)strlen(o->items[i].text) : -1; /* LB_, CB_GETLBTEXTLEN */
    case 0x18B: case 0x146: case 0x1304: return o->n;                    /* LB_, CB_, TCM_GETITEMCOUNT */
    case 0x150: return valid ? (int)o->items[i].id : -1;                 /* CB_GETITEMDATA */
    case 0x474: return (t = child(o->h, 0, "SysTabControl32")) ? (int)t->h : 0; /* PSM_GETTABCONTROL */
    }
    return DefWindowProcA(hwnd, msg, wp, lp);
}

/* MSG as the 32-bit library lays it out: hwnd, message, wParam, lParam, time, pt. A posted
   message waits for the thread that made its window (or that posted it with no window). */
typedef struct { uint32_t hwnd, msg, wp; int32_t lp; uint32_t time; int32_t x, y; } MSG32;
static struct { MSG32 m; unsigned long thread; } queue[256];
static int queued;

int PostMessageA(void *hwnd, uint32_t msg, uint32_t wp, int32_t lp)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    int ok;
    pthread_mutex_lock(&lock);
    if ((ok = (!hwnd || o) && queued < 256)) {
        queue[queued].m = (MSG32){ I(hwnd), msg, wp, lp, 0, 0, 0 };
        queue[queued++].thread = o ? o->thread : (unsigned long)pthread_self();
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int PeekMessageA(MSG32 *m, void *hwnd, uint32_t min, uint32_t max, uint32_t remove)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < queued && !found; i++)
        if (queue[i].thread == (unsigned long)pthread_self() && (!hwnd || queue[i].m.hwnd == I(hwnd))
            && ((!min && !max) || (queue[i].m.msg >= min && queue[i].m.msg <= max))) {
            *m = queue[i].m;
            found = 1;
            if (remove & 1) memmove(queue + i, queue + i + 1, (size_t)(--queued - i) * sizeof *queue);
        }
    pthread_mutex_unlock(&lock);
    return found;
}

int DispatchMessageA(const MSG32 *m) { return m->hwnd ? SendMessageA(P(m->hwnd), m->msg, m->wp, m->lp) : 0; }

/* ---- menus ---- */
void *CreateMenu(void) { obj *o = obj_new(K_MENU); return o ? P(o->h) : NULL; }
int SetMenu(void *hwnd, void *menu) { obj *o = obj_get((uintptr_t)hwnd, K_WND); return o ? (o->menu = I(menu), 1) : 0; }
void *GetMenu(void *hwnd) { obj *o = obj_get((uintptr_t)hwnd, K_WND); return o ? P(o->menu) : NULL; }

int AppendMenuA(void *menu, uint32_t flags, uintptr_t id, const char *text)
{
    obj *o = obj_get((uintptr_t)menu, K_MENU);
    return o ? (add_item(o, -1, (uint32_t)id, flags, text), 1) : 0;
}

void *GetSubMenu(void *menu, int pos)
{
    obj *o = obj_get((uintptr_t)menu, K_MENU);
    return o && pos >= 0 && pos < o->n ? P(o->items[pos].popup) : NULL;
}

/* MF_BYPOSITION (0x400) picks the item by position, else by command ID in the menu or its popups. */
static item *menu_item(uint32_t menu, uint32_t pos, uint32_t flags)
{
    obj *o = obj_get(menu, K_MENU);
    if (!o) return NULL;
    if (flags & 0x400) return pos < (uint32_t)o->n ? &o->items[pos] : NULL;
    for (int i = 0; i < o->n; i++) {
        item *it = o->items[i].popup ? menu_item(o->items[i].popup, pos, flags) : NULL;
        if (it || (!o->items[i].popup && o->items[i].id == pos)) return it ? it : &o->items[i];
    }
    return NULL;
}

int ModifyMenuA(void *menu, uint32_t pos, uint32_t flags, uintptr_t id, const char *text)
{
    item *it = menu_item(I(menu), pos, flags);
    if (!it) return 0;
    it->flags = flags & ~0x400u; it->id = (uint32_t)id; it->popup = flags & 0x10 ? (uint32_t)id : 0;
    free(it->text);
    it->text = str_dup(flags & 0x104 ? "" : text); /* MF_BITMAP, MF_OWNERDRAW carry no text */
    return 1;
}

int GetMenuStringA(void *menu, uint32_t pos, char *buf, int max, uint32_t flags)
{
    item *it = menu_item(I(menu), pos, flags);
    if (!it || max <= 0) return 0;
    strncpy(buf, it->text, (size_t)max - 1);
    buf[max - 1] = 0;
    return (int)strlen(buf);
}

/* ---- icons: handles that record their resource ID ---- */
void *LoadIconA(void *inst, const char *name)
{
    obj *o = (uintptr_t)name >> 16 || !name ? NULL : obj_new(K_ICON);
    return o ? (o->id = (uint32_t)(uintptr_t)name, P(o->h)) : NULL;
}

int DestroyIcon(void *icon) { obj *o = obj_get((uintptr_t)icon, K_ICON); return o ? (obj_free(o), 1) : 0; }

/* ---- MFC: CWnd (m_hWnd at +28, 80 bytes), CDialog, CMenu (m_hMenu at +4), CDataExchange ---- */
#define HWND_OF(w) ((w) ? P(((uint32_t *)(w))[7]) : NULL)

void *WindowFromHandle(void *hwnd) { return obj_from_handle((uintptr_t)hwnd, K_WND, 80, 28); }
void *MenuFromHandle(void *menu) { return obj_from_handle((uintptr_t)menu, K_MENU, 8, 4); }

void *CWnd_GetDlgItem(void *wnd, int id)
{
    obj *o = obj_get((uintptr_t)HWND_OF(wnd), K_WND), *c = o ? child(o->h, (uint32_t)id, NULL) : NULL;
    return c ? WindowFromHandle(P(c->h)) : NULL;
}

int CWnd_DestroyWindow(void *wnd)
{
    int r = DestroyWindow(HWND_OF(wnd));
    ((uint32_t *)wnd)[7] = 0;
    return r;
}

void SetWindowText(void *wnd, const char *s) { SetWindowTextA(HWND_OF(wnd), s); }
int DefaultWindowProc(void *wnd) { return last.hwnd == I(HWND_OF(wnd)) ? DefWindowProcA(P(last.hwnd), last.msg, last.wp, last.lp) : 0; }
void WindowOnDestroy(void *wnd) { DefaultWindowProc(wnd); }
/* CDialog::OnOK and OnCancel end the dialog with IDOK (1) and IDCANCEL (2). */
void DialogOnOk(void *dlg) { EndDialog(HWND_OF(dlg), 1); }
void DialogOnCancel(void *dlg) { EndDialog(HWND_OF(dlg), 2); }

/* CDataExchange: +0 saving, +4 the dialog (CWnd*), +8 last control's ID, +12 it is an edit control. */
static void *prepare(uint32_t *dx, int id, int edit)
{
    dx[2] = (uint32_t)id; dx[3] = (uint32_t)edit;
    obj *o = obj_get((uintptr_t)HWND_OF(P(dx[1])), K_WND), *c = o ? child(o->h, (uint32_t)id, NULL) : NULL;
    return c ? P(c->h) : NULL;
}

void DDX_Control(uint32_t *dx, int id, void *ctl)
{
    obj *c;
    if (HWND_OF(ctl) || !(c = obj_get((uintptr_t)prepare(dx, id, 0), K_WND))) return;
    c->perm = I(ctl); /* SubclassWindow attaches the member control */
    ((uint32_t *)ctl)[7] = c->h;
}

/* CString: the 32-bit address of its characters; the CStringData header (afx.c) sits 16 bytes before. */
void *AtlStringMgrAllocate(void *mgr, int nChars, int charSize);
void AtlStringMgrFree(void *mgr, void *d);

void DDX_Text(uint32_t *dx, int id, uint32_t *str)
{
    obj *c = obj_get((uintptr_t)prepare(dx, id, 1), K_WND);
    if (!c) return;
    if (!dx[0]) { SetWindowTextA(P(c->h), P(*str)); return; }
    int32_t *d = (int32_t *)P(*str - 16), n = (int32_t)strlen(c->text);
    if (d[3] != 1 || d[2] < n) {
        int32_t *nd = AtlStringMgrAllocate(P(d[0]), n, 1);
        if (!nd) return;
        if (__atomic_sub_fetch(&d[3], 1, __ATOMIC_SEQ_CST) <= 0) AtlStringMgrFree(P(d[0]), d);
        *str = I(nd) + 16;
        d = nd;
    }
    memcpy((char *)d + 16, c->text, (size_t)n + 1);
    d[1] = n;
}

/* Loading limits the last edit control to nChars; the saving check can't raise MFC's user exception here. */
void DDV_MaxChars(uint32_t *dx, uint32_t *str, int nChars)
{
    obj *o = obj_get((uintptr_t)HWND_OF(P(dx[1])), K_WND), *c = o && dx[3] ? child(o->h, dx[2], NULL) : NULL;
    if (!dx[0] && c) SendMessageA(P(c->h), 0xC5, (uint32_t)nChars, 0);
}

/* The stand-in's own record, for tests: a window's dialog result, visibility, background bitmap. */
int stub_window_state(void *hwnd, int what)
{
    obj *o = obj_get((uintptr_t)hwnd, K_WND);
    return !o ? -1 : what == 'r' ? o->result : what == 'v' ? o->visible : (int)o->bitmap;
}
