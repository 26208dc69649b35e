/*
 * Drives the module's native helpers through libwin32stub.so, whose extra stub_ exports report
 * window, dispatch and remote-process state back to the test. Each test allocates raw object
 * blocks through the module's allocator and creates windows whose creation parameter is that
 * block. It then writes fields at fixed byte offsets, calls module functions, and checks the
 * results through Win32 calls or the stub_ queries. Pointers and handles are stored in 4-byte int
 * fields throughout, so the layouts assume a 32-bit process. Module globals such as
 * SellazaAbortProcess, SellazaFocusWindow, bSellazaSilentMode and ckn are shared, so tests set
 * them before relying on them and put ckn back to false.
 */
using System.Runtime.InteropServices;
using Xunit;
using M = Module;

// The native helpers' dialogs, controls, GDI, automation and handheld calls, on the
// native stand-in: the test makes the windows and objects the sync tool would make.
public unsafe class WindowTests
{
    const string L = "libwin32stub.so";
    [DllImport(L)] static extern HWND__* CreateWindowExA(uint ex, sbyte* cls, sbyte* title, uint style, int x, int y, int cx, int cy, HWND__* parent, void* menu, void* inst, void* param);
    [DllImport(L)] static extern int GetWindowTextA(HWND__* h, sbyte* buf, int max);
    [DllImport(L)] static extern int IsWindowEnabled(HWND__* h);
    [DllImport(L)] static extern int PostMessageA(HWND__* h, uint msg, uint wp, int lp);
    [DllImport(L)] static extern void* CreateMenu();
    [DllImport(L)] static extern int AppendMenuA(void* menu, uint flags, void* id, sbyte* text);
    [DllImport(L)] static extern int SetMenu(HWND__* h, void* menu);
    [DllImport(L)] static extern int GetMenuStringA(void* menu, uint id, sbyte* buf, int max, uint flags);
    [DllImport(L)] static extern uint GetObjectType(void* h);
    [DllImport(L)] static extern int stub_window_state(HWND__* h, int what);
    [DllImport(L)] static extern int CoCreateInstance(void* clsid, void* outer, uint ctx, void* iid, void** disp);
    [DllImport(L)] static extern int stub_dispatch_log(void* disp, int* ids, int max);
    [DllImport(L)] static extern int CeRapiInit();
    [DllImport(L)] static extern int stub_rapi_last(char* file, char* cmd);

    static byte* New(int n) => (byte*)M.@new((uint)n);
    /// <summary>
    /// Copies each char's low byte, so only ASCII survives intact. The terminator is the last byte
    /// of the Length + 1 allocation, which this loop never writes.
    /// </summary>
    static sbyte* S(string s) { var p = (sbyte*)New(s.Length + 1); for (int i = 0; i < s.Length; i++) p[i] = (sbyte)s[i]; return p; }
    /// <summary>
    /// Same scheme in UTF-16: two bytes per char, plus a two-byte terminator slot left unwritten.
    /// </summary>
    static ushort* W(string s) { var p = (ushort*)New(2 * s.Length + 2); for (int i = 0; i < s.Length; i++) p[i] = s[i]; return p; }
    /// <summary>
    /// Runs etb and then eur on the bytes at the given address, with s as an ANSI string, and hands
    /// back that address typed as a CStringT. This lets tests embed strings at object offsets.
    /// </summary>
    static ATL.CStringT* Str(byte* at, string s) { M.etb((ATL.CStringT*)at); M.eur((ATL.CStringT*)at, S(s)); return (ATL.CStringT*)at; }
    /// <summary>
    /// Treats the CStringT's first 4 bytes as a pointer to its ANSI characters and copies them up
    /// to the zero byte.
    /// </summary>
    static string Text(ATL.CStringT* s) => new string((sbyte*)*(int*)s);
    /// <summary>
    /// One style bit is added only when a parent is given. id rides in the menu argument, which
    /// Win32 takes as a child's control ID. obj is the creation parameter that ties the window to
    /// its object block.
    /// </summary>
    static HWND__* Win(string cls, string title, HWND__* parent = null, int id = 0, void* obj = null) =>
        CreateWindowExA(0, S(cls), S(title), (parent != null ? 0x40000000u : 0) | 0x10000000u, 0, 0, 300, 200, parent, (void*)id, null, obj);
    /// <summary>
    /// Reads at most 255 characters of the window's text.
    /// </summary>
    static string Text(HWND__* h) { var b = stackalloc sbyte[256]; GetWindowTextA(h, b, 256); return new string(b); }
    /// <summary>
    /// Builds a 16-byte exchange record: the save flag in the first 4 bytes, the dialog pointer at
    /// offset 4. In these tests save 0 pushes members into controls, and save 1 pulls control text
    /// into members.
    /// </summary>
    static CDataExchange* Dx(void* dlg, int save) { var dx = New(16); *(int*)dx = save; *(int*)(dx + 4) = (int)dlg; return (CDataExchange*)dx; }

    [Fact]
    public void StatBoxExchangesDataAndTracksFocusAbortAndSilentMode()
    {
        // 208 bytes, enough to reach the CStringT placed at offset 204.
        var sb = New(208);
        var h = Win("#32770", "Status", null, 0, sb);
        var progress = Win("msctls_progress32", "", h, 1049);
        var edit = Win("Edit", "", h, 1048);
        Str(sb + 204, "Copying contacts");
        M.StatBoxDoDataExchange((StatBox*)sb, Dx(sb, 0));
        // Offset 152 is 124 + 28: the control object embedded at 124 keeps its window handle at
        // its own offset 28, the same slot filled by hand for a list box further down.
        Assert.Equal((int)progress, *(int*)(sb + 124 + 28));
        Assert.Equal("Copying contacts", Text(edit));
        Assert.Equal(80, M.SendMessageA(edit, 0xD5, 0, 0));

        // With silent mode on, showing the window must leave SellazaFocusWindow at 0, which relies
        // on it being 0 beforehand. With silent mode off the same call records the dialog handle,
        // and destroy clears it again.
        M.bSellazaSilentMode = 1;
        M.StatBoxOnShowWindow((StatBox*)sb, 1, 0);
        Assert.Equal(0, M.SellazaFocusWindow);
        M.bSellazaSilentMode = 0;
        M.StatBoxOnShowWindow((StatBox*)sb, 1, 0);
        Assert.Equal((int)h, M.SellazaFocusWindow);
        M.StatBoxOnDestroy((StatBox*)sb);
        Assert.Equal(0, M.SellazaFocusWindow);
        // Reset first, so the 1 seen after cancel can only come from the call.
        M.SellazaAbortProcess = 0;
        M.StatBoxOnCancel((StatBox*)sb);
        Assert.Equal(1, M.SellazaAbortProcess);
    }

    [Fact]
    public void DownloadBoxSavesTextsCancelsAndReleasesIconsOnce()
    {
        // 152 bytes: strings at 124 and 128, icon handles at 144 and 148.
        var d = New(152);
        var h = Win("#32770", "Download", null, 0, d);
        Win("Static", "3 of 10", h, 1313);
        Win("Static", "Contacts", h, 1312);
        // 'old' at 128 is expected to be replaced outright by the static's text.
        Str(d + 124, ""); Str(d + 128, "old");
        M.DownloadStatBoxDoDataExchange((DlgDLStatBox*)d, Dx(d, 1));
        Assert.Equal("3 of 10", Text((ATL.CStringT*)(d + 124)));
        Assert.Equal("Contacts", Text((ATL.CStringT*)(d + 128)));

        M.SellazaAbortProcess = 0;
        M.DownloadStatBoxOnCancel((DlgDLStatBox*)d);
        Assert.Equal(1, M.SellazaAbortProcess);
        Assert.Equal(2, stub_window_state(h, 'r'));

        var icon = M.AppLoadIcon(null, 0x10065);
        Assert.True(icon != null);
        *(int*)(d + 144) = (int)icon;
        *(int*)(d + 148) = (int)M.LoadIconA(null, (sbyte*)102);
        // After DestroyWindow returns 1, destroying the first icon again fails with 0. The single
        // 8-byte read at 144 then finds both icon slots zeroed, so each icon was released once.
        Assert.Equal(1, M.DownloadStatBoxDestroyWindow((DlgDLStatBox*)d));
        Assert.Equal(-1, stub_window_state(h, 'r'));
        Assert.Equal(0, M.DestroyIcon(icon));
        Assert.Equal(0L, *(long*)(d + 144));
    }

    [Fact]
    public void LogViewAndListDialogHandlers()
    {
        var lv = New(124);
        var h = Win("#32770", "Log", null, 0, lv);
        var edit = Win("Edit", "", h, 1528);
        // Two lines joined by \r\n, which the edit control is expected to count as 2.
        Str(lv + 112, "one\r\ntwo");
        M.LogViewShowText((LogView*)lv);
        Assert.Equal("one\r\ntwo", Text(edit));
        Assert.Equal(2, M.EditGetLineCount((CEdit*)M.GetDlgItem((CWnd*)lv, 1528)));
        // Set to 1 first, so a 0 afterwards can only come from OnOk.
        M.bSellazaLogViewEnabled = 1;
        M.LogViewOnOk((LogView*)lv);
        Assert.Equal(0, M.bSellazaLogViewEnabled);
        Assert.Equal(1, stub_window_state(h, 'r'));

        var cl = New(120);
        var hl = Win("#32770", "Pick", null, 0, cl);
        // A bare 80-byte list object whose window handle is written at offset 28 rather than
        // looked up.
        var list = (CListBox*)New(80);
        *(int*)((byte*)list + 28) = (int)Win("ListBox", "", hl, 1209);
        // With Alpha and Beta added and index 1 passed to fww, fvq is expected to leave 'Beta' in
        // the CStringT at offset 116 and the 'v' state query to read 0.
        M.fwx(list, S("Alpha")); M.fwx(list, S("Beta"));
        M.fww(list, 1);
        Str(cl + 116, "");
        M.fvq((ClistDlg*)cl);
        Assert.Equal("Beta", Text((ATL.CStringT*)(cl + 116)));
        Assert.Equal(0, stub_window_state(hl, 'v'));
    }

    [Fact]
    public void DialogBitmapBackgroundIsLoadedAndDrawn()
    {
        var sd = New(124);
        var h = Win("#32770", "Setup", null, 0, sd);
        // The bitmap is attached to the CGdiObject at offset 112, whose handle then sits at 116;
        // 300 goes into the next field, at 120.
        M.GdiObjectAttach((CGdiObject*)(sd + 112), M.LoadBitmapA(null, (sbyte*)200));
        var old = *(int*)(sd + 116);
        *(int*)(sd + 120) = 300;
        // With ckn false, fua returns 1 and keeps the handle. With ckn true, the old bitmap's
        // GetObjectType drops to 0 and the new handle reports 7.
        M.ckn = false;
        Assert.Equal(1, M.fua((SellazaDialog*)sd));
        Assert.Equal(old, *(int*)(sd + 116));
        M.ckn = true;
        M.fua((SellazaDialog*)sd);
        Assert.Equal(0u, GetObjectType((void*)old));
        Assert.Equal(7u, GetObjectType((void*)*(int*)(sd + 116)));
        // fub is expected to draw with the current handle, which the stub's 'b' query hands back.
        M.fub((SellazaDialog*)sd);
        Assert.Equal(*(int*)(sd + 116), stub_window_state(h, 'b'));
        // ckn is module-wide, so it is restored for other tests.
        M.ckn = false;
    }

    [Fact]
    public void ControlMenuFontAndWindowWrappers()
    {
        var dlg = (CWnd*)New(112);
        var h = Win("#32770", "Options", null, 0, dlg);
        Win("ComboBox", "", h, 10); Win("ListBox", "", h, 11); var he = Win("Edit", "", h, 13);
        var combo = (CComboBox*)M.GetDlgItem(dlg, 10);
        M.fwt(combo, S("a")); M.fwt(combo, S("b"));
        Assert.Equal(1, M.fws(combo, 1));
        Assert.Equal(1, M.fwr(combo));
        // Only two entries exist, so index 5 is out of range and the expected result is -1 read as
        // uint, i.e. uint.MaxValue.
        Assert.Equal(uint.MaxValue, M.fyd(combo, 5));
        Assert.Equal(1, M.fyc(combo, 0));
        var list = (CListBox*)M.GetDlgItem(dlg, 11);
        M.fwx(list, S("x"));
        Assert.Equal(0, M.fya(list, 0));

        var sheet = New(112);
        var hs = Win("#32770", "Sheet", null, 0, sheet);
        var tab = Win("SysTabControl32", "", hs, 12320);
        // Two items are sent to the tab control, so the count read back through ftg and fxz is
        // expected to be 2.
        M.SendMessageA(tab, 0x1307, 0, 0); M.SendMessageA(tab, 0x1307, 1, 0);
        Assert.Equal(2, M.fxz(M.ftg((CPropertySheet*)sheet)));

        // The window's menu holds one popup with command 10. After fyf, GetMenuStringA by command
        // 11 is expected to find 'Close'.
        void* menu = CreateMenu(), popup = CreateMenu();
        AppendMenuA(popup, 0, (void*)10, S("Open"));
        AppendMenuA(menu, 0x10, popup, S("File"));
        SetMenu(h, menu);
        Assert.Equal(1, M.fyf(M.fyg(M.fyi(dlg), 0), 10, 0, 11, S("Close")));
        var buf = stackalloc sbyte[32];
        GetMenuStringA(menu, 11, buf, 32, 0);
        Assert.Equal("Close", new string(buf));

        var edit = M.GetDlgItem(dlg, 13);
        var font = (CFont*)New(8);
        // Height -12, weight 400 and face Arial; the call is expected to return 1.
        Assert.Equal(1, M.FontCreateFont(font, -12, 0, 0, 0, 400, 0, 0, 0, 0, 0, 0, 0, 0, S("Arial")));
        M.fus(edit, font, 1);
        Assert.True(font == M.fut(edit));
        // fte and ftd are checked on the raw handle with IsWindowEnabled: 0 after the first call,
        // 1 after the second.
        M.fte(edit);
        Assert.Equal(0, IsWindowEnabled(he));
        M.ftd(edit);
        Assert.Equal(1, IsWindowEnabled(he));
        Assert.True(dlg == M.fur(edit));
        Assert.True(combo == (CComboBox*)M.fyh(dlg, 5));
    }

    [Fact]
    public void PeekPumpsPostedMessages()
    {
        var h = Win("#32770", "Status");
        // The title text travels as a pointer packed into the int lParam, and it takes effect only
        // when SellazaPeek dispatches the queued message.
        PostMessageA(h, 0x0C, 0, (int)S("Done"));
        M.SellazaPeek();
        Assert.Equal("Done", Text(h));
        // After this second posted message is pumped, no window titled 'Done' is expected to
        // remain.
        PostMessageA(h, 0x10, 0, 0);
        M.SellazaPeek();
        Assert.True(M.SellazaWndFind(S("Done")) == null);
    }

    [Fact]
    public void AutomationWrapperInvokesAndReleases()
    {
        // An 8-byte wrapper whose first 4 bytes hold the dispatch pointer once it is stored below.
        var drv = New(8);
        M.evx((IEmail*)drv);
        void* disp;
        CoCreateInstance(null, null, 4, null, &disp);
        *(int*)drv = (int)disp;
        // Slots 1 and 2 of the vtable are IUnknown's AddRef and Release. The extra AddRef keeps
        // the object alive through ewl, so a final Release returning 0 shows that ewl released
        // exactly one reference.
        var addRef = (delegate* unmanaged[Stdcall]<void*, uint>)(*(void***)disp)[1];
        var release = (delegate* unmanaged[Stdcall]<void*, uint>)(*(void***)disp)[2];
        addRef(disp);
        M.esr((IEmail*)drv); M.ess((IEmail*)drv);
        var ids = stackalloc int[4];
        // The stub logs dispatch IDs in call order: esr then ess are expected to give 806 and 212.
        Assert.Equal(2, stub_dispatch_log(disp, ids, 4));
        Assert.Equal(806, ids[0]); Assert.Equal(212, ids[1]);
        M.ewl((IEmail*)drv);
        Assert.Equal(0, *(int*)drv);
        Assert.Equal(0u, release(disp));
    }

    [Fact]
    public void HandheldStartsProgramAndSessionEnds()
    {
        ushort* file = W("\\Windows\\sync.exe"), cmd = W("-start");
        _PROCESS_INFORMATION pi;
        // Before CeRapiInit, ges is expected to fail with 0. After it, ges should succeed, fill
        // hProcess and leave the file and command recorded.
        Assert.Equal(0, M.ges(file, cmd, &pi));
        CeRapiInit();
        Assert.Equal(1, M.ges(file, cmd, &pi));
        Assert.NotEqual(0u, pi.hProcess);
        // Buffers of 260 and 1024 chars receive the last recorded file and command.
        var f = stackalloc char[260]; var c = stackalloc char[1024];
        Assert.Equal(1, stub_rapi_last(f, c));
        Assert.Equal("\\Windows\\sync.exe", new string(f)); Assert.Equal("-start", new string(c));
        // After gev nothing is reported as recorded, and a second gev still returns 1 and leaves
        // the record empty.
        M.gev();
        Assert.Equal(0, stub_rapi_last(f, c));
        Assert.Equal(1, M.gev());
        Assert.Equal(0, stub_rapi_last(f, c));
    }
}
