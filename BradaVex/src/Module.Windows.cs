using System.Runtime.InteropServices;

// The native helpers' imports and compiled helpers for dialogs, controls, GDI, automation and the
// handheld, and the sync tool's window globals. The imports are served by the native stand-in
// (stubs/win32).
unsafe partial class Module
{
    [DllImport("user32.dll")] public static extern int EnableWindow(HWND__* p0, int p1);
    [DllImport("user32.dll")] public static extern HWND__* GetParent(HWND__* p0);
    [DllImport("user32.dll")] public static extern HWND__* GetWindow(HWND__* p0, uint p1);
    [DllImport("user32.dll")] public static extern HMENU__* GetMenu(HWND__* p0);
    [DllImport("user32.dll")] public static extern HMENU__* GetSubMenu(HMENU__* p0, int p1);
    [DllImport("user32.dll")] public static extern int ModifyMenuA(HMENU__* p0, uint p1, uint p2, uint p3, sbyte* p4);
    [DllImport("user32.dll")] public static extern HWND__* FindWindowA(sbyte* p0, sbyte* p1);
    [DllImport("user32.dll")] public static extern int PeekMessageA(tagMSG* p0, HWND__* p1, uint p2, uint p3, uint p4);
    [DllImport("user32.dll")] public static extern int DispatchMessageA(tagMSG* p0);
    [DllImport("user32.dll")] public static extern int EndDialog(HWND__* p0, int p1);
    [DllImport("user32.dll")] public static extern HDC__* GetDC(HWND__* p0);
    [DllImport("user32.dll")] public static extern int ReleaseDC(HWND__* p0, HDC__* p1);
    [DllImport("user32.dll")] public static extern int GetClientRect(HWND__* p0, tagRECT* p1);
    [DllImport("user32.dll")] public static extern HGDIOBJ__* LoadBitmapA(HINSTANCE__* p0, sbyte* p1);
    [DllImport("gdi32.dll")] public static extern int BitBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, uint p8);
    [DllImport("gdi32.dll")] public static extern int StretchBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, int p8, int p9, uint p10);
    [DllImport("gdi32.dll")] public static extern HDC__* CreateCompatibleDC(HDC__* p0);
    [DllImport("gdi32.dll")] public static extern int DeleteDC(HDC__* p0);
    [DllImport("gdi32.dll")] public static extern HGDIOBJ__* SelectObject(HDC__* p0, HGDIOBJ__* p1);
    [DllImport("gdi32.dll")] public static extern int DeleteObject(HGDIOBJ__* p0);
    [DllImport("oleaut32.dll")] public static extern int VariantClear(tagVARIANT* p0);
    [DllImport("oleaut32.dll")] public static extern void SysFreeString(int p0);
    [DllImport("rapi.dll")] public static extern int CeCreateProcess(ushort* p0, ushort* p1, _SECURITY_ATTRIBUTES* p2, _SECURITY_ATTRIBUTES* p3, int p4, uint p5, void* p6, ushort* p7, _STARTUPINFOW* p8, _PROCESS_INFORMATION* p9);
    [DllImport("rapi.dll")] public static extern int CeRapiInitEx(_RAPIINIT* p0);
    [DllImport("rapi.dll")] public static extern int CeRapiUninit();
    [DllImport("kernel32.dll")] public static extern uint WaitForSingleObject(void* p0, uint p1);
    [DllImport("mfc.dll")] public static extern CWnd* WindowFromHandle(HWND__* p0);
    [DllImport("mfc.dll")] public static extern CMenu* MenuFromHandle(HMENU__* p0);
    [DllImport("mfc.dll")] public static extern CGdiObject* GdiObjectFromHandle(void* p0);
    [DllImport("mfc.dll")] public static extern void* GdiObjectDetach(CGdiObject* p0);

    public static int SellazaFocusWindow;
    public static int SellazaAbortProcess;
    public static int bSellazaLogViewEnabled;
    public static int bSellazaSilentMode;
    /// <summary>Dialogs draw their bitmap background (SellazaDialog, offset 112) when set.</summary>
    public static bool ckn;

    /// <summary>
    /// Pumps every waiting message, so windows keep working and a cancel is seen during waits.
    /// </summary>
    public static void SellazaPeek() {
        tagMSG msg;
        while (PeekMessageA(&msg, (HWND__*)0, 0U, 0U, 1U) != 0) {
            DispatchMessageA(&msg);
        }
    }
    /// <summary>
    /// Finds a top-level window by its title. While it is missing, it is looked for nRetries more
    /// times, nHundredths of a second apart; the one-argument form looks once.
    /// </summary>
    public static HWND__* SellazaWndFind(sbyte* lpszWndTitle, uint nRetries, uint nHundredths) {
        HWND__* hWnd = FindWindowA((sbyte*)0, lpszWndTitle);
        while (hWnd == null && nRetries-- > 0) {
            SellazaMicroPause((ushort)nHundredths);
            hWnd = FindWindowA((sbyte*)0, lpszWndTitle);
        }
        return hWnd;
    }
    public static CWnd* gmz(HWND__* hWnd) {
        return WindowFromHandle(hWnd);
    }
    public static CWnd* gmz(int hWnd) {
        return gmz((HWND__*)hWnd);
    }
    public static CWnd* hjb(CWnd* c, uint nID) {
        return GetDlgItem(c, (int)nID);
    }
    public static CFont* hjc(int hFont) {
        return (CFont*)GdiObjectFromHandle((void*)hFont);
    }
    public static CMenu* hkj(HMENU__* hMenu) {
        return MenuFromHandle(hMenu);
    }
    public static int hib(CGdiObject* c, HGDIOBJ__* hObject) {
        return GdiObjectAttach(c, (void*)hObject);
    }
    /// <summary>
    /// The output and attribute DCs are the same handle. A null handle attaches nothing.
    /// </summary>
    public static int hic(CDC* c, HDC__* hDC) {
        if (hDC == null) {
            return 0;
        }
        *(int*)((int)c + 4) = (int)hDC;
        *(int*)((int)c + 8) = (int)hDC;
        return 1;
    }
    public static CGdiObject* hit(HDC__* hDC, void* hObject) {
        return GdiObjectFromHandle((void*)SelectObject(hDC, (HGDIOBJ__*)hObject));
    }
    /// <summary>
    /// The handle is detached before it is deleted; an empty object deletes nothing.
    /// </summary>
    public static int gmp(CGdiObject* c) {
        if (*(int*)((int)c + 4) == 0) {
            return 0;
        }
        return DeleteObject((HGDIOBJ__*)GdiObjectDetach(c));
    }
    /// <summary>
    /// The dialog's data exchange runs in its own handler, so the base initialization only returns
    /// TRUE, which lets the focus go to the first control.
    /// </summary>
    public static int hiw(CDialog* c) {
        return 1;
    }
    public static void his(CDialog* c) {
        DefaultWindowProc((CWnd*)c);
    }
    /// <summary>
    /// The bitmap is selected into a memory DC and copied over the window's client area; the memory
    /// DC's own bitmap goes back before both DCs are released.
    /// </summary>
    public static void fum(CWnd* c, CBitmap* pBitmap) {
        HWND__* hWnd = (HWND__*)(*(int*)((int)c + 28));
        CDC* dc = (CDC*)@new(16U);
        CDC* memDC = (CDC*)@new(16U);
        tagRECT rc;
        hic(dc, GetDC(hWnd));
        ftl(memDC, dc);
        CBitmap* pOld = fue(memDC, pBitmap);
        GetClientRect(hWnd, &rc);
        fti(dc, 0, 0, rc.right, rc.bottom, memDC, 0, 0, 13369376U);
        fue(memDC, pOld);
        DeleteDC((HDC__*)(*(int*)((int)memDC + 4)));
        ReleaseDC(hWnd, (HDC__*)(*(int*)((int)dc + 4)));
        delete((void*)memDC);
        delete((void*)dc);
    }
    public static void hjs(CDialog* c, int nResult) {
        EndDialog((HWND__*)(*(int*)((int)c + 28)), nResult);
    }
    /// <summary>
    /// The string is sized to the entry's length, filled, then recounted up to its terminator.
    /// </summary>
    public static void hjt(CListBox* c, int nIndex, ATL.CStringT* rString) {
        HWND__* hWnd = (HWND__*)(*(int*)((int)c + 28));
        SendMessageA(hWnd, (uint)393, (uint)nIndex, (int)fak((ATL.CSimpleStringT*)rString, SendMessageA(hWnd, (uint)394, (uint)nIndex, (int)0)));
        fal((ATL.CSimpleStringT*)rString, -1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static COleDispatchDriver* gmr(COleDispatchDriver* c) {
        *(int*)c = 0;
        *(int*)((int)c + 4) = 1;
        return c;
    }
    /// <summary>
    /// The IDispatch is released only when the driver owns it (offset 4), and forgotten either way.
    /// </summary>
    public static void gmk(COleDispatchDriver* c) {
        void* lpDispatch = (void*)(*(int*)c);
        if (lpDispatch != null) {
            if (*(int*)((int)c + 4) != 0) {
                ((delegate* unmanaged[Stdcall]<void*, uint>)(*(void***)lpDispatch)[2])(lpDispatch);
            }
            *(int*)c = 0;
        }
    }
    /// <summary>
    /// The wrappers invoke without arguments and without a result (VT_EMPTY). With no IDispatch
    /// nothing is called; a failed call raises its OLE error.
    /// </summary>
    public static void gmj(COleDispatchDriver* c, int dwDispID, ushort wFlags, ushort vtRet, int pvRet, int pbParamInfo) {
        void* lpDispatch = (void*)(*(int*)c);
        if (lpDispatch == null) {
            return;
        }
        tagDISPPARAMS dispparams = default;
        tagEXCEPINFO excepInfo = default;
        _GUID iid = default;
        uint nArgErr = uint.MaxValue;
        int sc = ((delegate* unmanaged[Stdcall]<void*, int, _GUID*, uint, ushort, tagDISPPARAMS*, tagVARIANT*, tagEXCEPINFO*, uint*, int>)(*(void***)lpDispatch)[6])(lpDispatch, dwDispID, &iid, 0U, wFlags, &dispparams, (tagVARIANT*)0, &excepInfo, &nArgErr);
        if (sc < 0) {
            etf(sc);
        }
    }
    /// <summary>
    /// Starts a remote API session and waits up to nSeconds for the device to answer. Returns 1
    /// when it did; the caller ends the session either way.
    /// </summary>
    public static int geu(uint nSeconds) {
        _RAPIINIT ri = default;
        ri.cbSize = 12U;
        if (CeRapiInitEx(&ri) < 0 || WaitForSingleObject((void*)ri.heRapiInit, nSeconds * 1000U) != 0U) {
            return 0;
        }
        return (ri.hrRapiInit >= 0) ? 1 : 0;
    }
}
