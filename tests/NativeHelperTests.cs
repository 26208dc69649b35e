/*
 * Calls Module's native string, collection, date, file, settings and application helpers directly,
 * on objects built in memory from Module's new, and checks the results by reading raw memory at
 * fixed offsets. New allocates, Sz copies a string one byte per character, and Str builds a string
 * object through etb and etz. Get and Hdr read that object's character pointer and the ints just
 * before the characters. Several tests point the module state's word 1 at a hand-built application
 * object and put the old value back afterwards. The win32 stub library supplies windows, cursors
 * and resource loading.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// The native helpers, called as the sync tool calls them: on objects from
// Module's new, so that their 32-bit pointers hold.
public unsafe class NativeHelperTests
{
    [DllImport("libwin32stub.so")] static extern void* LoadLibraryA(sbyte* file);
    [DllImport("libwin32stub.so")] static extern void* GetCursor();
    [DllImport("libwin32stub.so")] static extern int DestroyWindow(void* hwnd);
    [DllImport("libwin32stub.so")] static extern void* CreateWindowExA(int ex, sbyte* cls, sbyte* title, int style, int x, int y, int cx, int cy, void* parent, void* menu, void* inst, void* param);

    /// <summary>
    /// Every object goes through Module's new, since the tests store its addresses in ints.
    /// </summary>
    static byte* New(int n) => (byte*)Module.@new((uint)n);
    static sbyte* Sz(string s)
    {
        // Each char is cut to one byte, so only Latin-1 text survives.
        sbyte* p = (sbyte*)New(s.Length + 1);
        for (int i = 0; i < s.Length; i++) p[i] = (sbyte)s[i];
        return p;
    }
    /// <summary>
    /// The object is four bytes, and Get reads its first word as the pointer to the characters.
    /// </summary>
    static ATL.CStringT* Str(string s) => Module.etz(Module.etb((ATL.CStringT*)New(4)), Sz(s));
    static string Get(ATL.CStringT* c) => new string((sbyte*)*(int*)c);
    /// <summary>
    /// Reads the int at off bytes into the 16 bytes before the characters; the tests use offsets 4,
    /// 8 and 12.
    /// </summary>
    static int Hdr(ATL.CStringT* c, int off) => *(int*)(*(int*)c - 16 + off);

    [Fact]
    public void Strings()
    {
        ATL.CStringT* a = Str("Hello");
        ATL.CStringT* b = Module.etb((ATL.CStringT*)New(4), a);
        // After b is made from a, offset 12 of a's header reads 2, and after eti on b it reads 1.
        Assert.Equal(2, Hdr(a, 12));
        Assert.True(Module.eug(a, b));
        // Writing into b through the buffer that eui returns leaves a as Hello, so b gets
        // characters of its own at that point.
        Module.eui((ATL.CSimpleStringT*)b)[0] = (sbyte)'J';
        Assert.Equal("Hello", Get(a));
        Assert.Equal("Jello", Get(b));
        // eug holds while both read Hello, and euh holds once they differ.
        Assert.True(Module.euh(a, b));
        Assert.Equal(0, Module.CompareNoCase(Str("hello"), a));
        // After eur with b and a, a's offset 12 reads 2 again, and eti on b brings it back to 1.
        Module.eur(b, a);
        Assert.Equal(2, Hdr(a, 12));
        Module.eti(b);
        Assert.Equal(1, Hdr(a, 12));

        ATL.CStringT* c = Str("");
        // eum joins the first 3 characters of Hel with the first 2 of lo!, giving Hello.
        Module.eum((ATL.CSimpleStringT*)c, Sz("Hel"), 3, Sz("lo!"), 2);
        Assert.Equal("Hello", Get(c));
        // 3 is the last l in Hello, the first being at 2; a missing character gives -1.
        Assert.Equal(3, Module.eze(c, (sbyte)'l'));
        Assert.Equal(-1, Module.eze(c, (sbyte)'z'));

        // The argument block is laid out as on a 32-bit call stack: the string pointer, the int
        // 42, then the double at byte 8.
        int* args = (int*)New(16);
        args[0] = (int)Sz("x");
        args[1] = 42;
        *(double*)(args + 2) = 2.5;
        Module.euj(c, Sz("%s=%d %.1f%%"), (sbyte*)args);
        Assert.Equal("x=42 2.5%", Get(c));
        // Offset 4 then reads 9, the length of x=42 2.5%, where %% gives one percent sign.
        Assert.Equal(9, Hdr(c, 4));
        // A null format throws COMException.
        Assert.Throws<COMException>(() => Module.euj(c, null, (sbyte*)args));

        fixed (char* w = "Wide \u00e9")
            Module.eur(c, (ushort*)w);
        Assert.Equal("Wide \u00e9", new string((sbyte*)*(int*)c, 0, 6, System.Text.Encoding.GetEncoding(28591)));

        // Spaces, tabs and line ends go from both ends, and a string of only blanks becomes empty.
        Assert.Equal("a b", Get(Module.SellazaAllTrim(Str(" \t a b \r\n"))));
        Assert.Equal("", Get(Module.SellazaAllTrim(Str("   "))));
        // fal keeps the first two characters.
        Module.fal((ATL.CSimpleStringT*)c, 2);
        Assert.Equal("Wi", Get(c));
    }

    /// <summary>
    /// Each row gives the starting size, the size asked for through evf, and the size expected at
    /// header offset 8. In the first row that is just the size asked for; in the others it is more
    /// (1200 for 700, 3024 for 2100). The characters must survive the growth.
    /// </summary>
    [Theory]
    [InlineData(10, 50, 50)]
    [InlineData(600, 700, 1200)]
    [InlineData(2000, 2100, 3024)]
    public void BufferGrowth(int capacity, int needed, int grown)
    {
        ATL.CStringT* c = (ATL.CStringT*)New(4);
        Module.etb(c, Sz(new string('x', capacity)), capacity, Module.AfxGetStringManager());
        Module.evf((ATL.CSimpleStringT*)c, needed);
        Assert.Equal(grown, Hdr(c, 8));
        Assert.Equal(new string('x', capacity), Get(c));
    }

    [Fact]
    public void CrcLeavesOutLineEndsAndDash()
    {
        // AB with and without a trailing CR LF gives the same value, and a lone dash and a null
        // pointer both give 0.
        Assert.Equal(132u, Module.SellazaCrc(Sz("AB")));
        Assert.Equal(132u, Module.SellazaCrc(Sz("AB\r\n")));
        Assert.Equal(0u, Module.SellazaCrc(Sz("-")));
        Assert.Equal(0u, Module.SellazaCrc(null));
    }

    [Fact]
    public void Collections()
    {
        CStringArray* arr = (CStringArray*)New(sizeof(CStringArray));
        // evs returns the index of the added string, and evr with index 2 of two entries throws
        // ArgumentException.
        Assert.Equal(0, Module.evs(arr, Str("one")));
        Assert.Equal(1, Module.evs(arr, Str("two")));
        Assert.Equal("two", Get(Module.evr(arr, 1)));
        Assert.Throws<ArgumentException>(() => Module.evr(arr, 2));
        // After ewu, the int at offset 8 reads 0.
        Module.ewu((SellazaSortedStringArray*)arr);
        Assert.Equal(0, *(int*)((byte*)arr + 8));

        CObArray* obs = (CObArray*)New(sizeof(CObArray));
        CObject* o = (CObject*)New(4);
        // Each add returns its index. The element pointer array sits at offset 4, so byte 20 of it
        // is the sixth entry.
        for (int i = 0; i < 6; i++) Assert.Equal(i, Module.ezm(obs, o));
        Assert.Equal((int)o, *(int*)(*(int*)((byte*)obs + 4) + 20));

        CWordArray* words = (CWordArray*)New(sizeof(CWordArray));
        Assert.Equal(0, Module.WordArrayAdd(words, 7));
        Assert.Equal(1, Module.WordArrayAdd(words, 9));
        // Word entries are two bytes, so the second one, 9, is at byte 2.
        Assert.Equal(9, *(ushort*)(*(int*)((byte*)words + 4) + 2));

        CPtrList* list = (CPtrList*)New(sizeof(CPtrList));
        int* n1 = (int*)New(12), n2 = (int*)New(12);
        // The list is built by hand: each 12-byte node has its next pointer in the first word and
        // its data in the third, and the list's head is at offset 4.
        n1[0] = (int)n2; n1[2] = 11; n2[2] = 22;
        *(int*)((byte*)list + 4) = (int)n1;
        // ezu gives the first position, and each ezt returns its data and moves on, reaching null
        // after the last node; a null position throws.
        __POSITION* pos = Module.ezu(list);
        Assert.Equal(11, *(int*)Module.ezt(list, &pos));
        Assert.Equal(22, *(int*)Module.ezt(list, &pos));
        Assert.True(pos == null);
        Assert.Throws<ArgumentException>(() => { __POSITION* p = null; Module.ezt(list, &p); });

        // The int at offset 8 is set to 17 before the first insert.
        CMapStringToString* map = (CMapStringToString*)New(sizeof(CMapStringToString));
        *(int*)((byte*)map + 8) = 17;
        Module.ezp(map, Sz("k"), Sz("v1"));
        Module.ezp(map, Sz("k"), Sz("v2"));
        Module.ezp(map, Sz("j"), Sz("w"));
        // Setting k twice keeps one entry with the later value, so the count at offset 12 is 2.
        Assert.Equal(2, *(int*)((byte*)map + 12));
        Assert.Equal("v2", Get(Module.goe(map, Sz("k"))));
    }

    /// <summary>
    /// ezx fills a 16-byte date from year down to second; the tests read the raw double at offset 0
    /// and an int at offset 8.
    /// </summary>
    static ATL.COleDateTime* Date(int y, int mo, int d, int h, int mi)
        => Module.ezx((ATL.COleDateTime*)New(16), y, mo, d, h, mi, 0);

    [Fact]
    public void Dates()
    {
        ATL.COleDateTime* d = Date(2024, 2, 29, 18, 0);
        // 2024-02-29 is a real date, so the value matches .NET's OLE Automation date.
        Assert.Equal(new DateTime(2024, 2, 29, 18, 0, 0).ToOADate(), *(double*)d, 9);
        // 2023 has no 29 February, and the int at offset 8 comes out 1; a date from ezw has 0
        // there.
        Assert.Equal(1, *(int*)((byte*)Date(2023, 2, 29, 0, 0) + 8));
        Module.gdg(d, 6, 0, 0);
        // After gdg with 6, 0, 0 the value is 0.25, which is 06:00 of day zero, so the date part
        // is gone.
        Assert.Equal(0.25, *(double*)d, 9);

        // Before 1899-12-30 the raw values of a day's times run backwards.
        ATL.COleDateTime* morning = Date(1899, 12, 29, 6, 0), evening = Date(1899, 12, 29, 18, 0);
        // -1.25 is one day back plus a quarter day, and the evening gives -1.75. The asserts
        // therefore need fac and fae to order by time rather than by the raw doubles.
        Assert.Equal(-1.25, *(double*)morning, 9);
        Assert.True(Module.fac(morning, evening));
        Assert.True(Module.fae(evening, morning));
        Assert.False(Module.fad(morning, evening));
        // fad holds for two dates built from the same values.
        Assert.True(Module.fad(morning, Date(1899, 12, 29, 6, 0)));

        Assert.Equal(0, *(int*)((byte*)Module.ezw((ATL.COleDateTime*)New(16)) + 8));
        DateTime utc = new DateTime(2020, 7, 1, 10, 30, 0, DateTimeKind.Utc);
        long ft = utc.ToFileTimeUtc();
        ATL.COleDateTime* f = Module.ezx((ATL.COleDateTime*)New(16), (_FILETIME*)&ft);
        // A FILETIME is taken as UTC and turned into local time; six places allow for its
        // rounding.
        Assert.Equal(utc.ToLocalTime().ToOADate(), *(double*)f, 6);

        long t = new DateTimeOffset(utc).ToUnixTimeSeconds();
        DateTime local = utc.ToLocalTime();
        // The long count of seconds from the Unix epoch is passed as the CTime, and gfk to gfp
        // give its local parts.
        ATL.CTime* ct = (ATL.CTime*)&t;
        Assert.Equal(new[] { local.Year, local.Month, local.Day, local.Hour, local.Minute, local.Second },
            new[] { Module.gfk(ct), Module.gfl(ct), Module.gfm(ct), Module.gfn(ct), Module.gfo(ct), Module.gfp(ct) });
        _SYSTEMTIME st;
        Assert.True(Module.ezz(ct, &st));
        // ezz fills a SYSTEMTIME with the same local time, day of week included.
        Assert.Equal((local.Year, local.Month, (int)local.DayOfWeek, local.Hour), (st.wYear, st.wMonth, (int)st.wDayOfWeek, st.wHour));
        long bad = -1;
        // For -1, gfk gives 0 and gfn gives -1.
        Assert.Equal(0, Module.gfk((ATL.CTime*)&bad));
        Assert.Equal(-1, Module.gfn((ATL.CTime*)&bad));
    }

    [Fact]
    public void FilesAndSettings()
    {
        string dir = Mono.TempDir();
        string src = Path.Combine(dir, "a.txt"), dst = Path.Combine(dir, "b.txt");
        File.WriteAllText(src, "one");
        ATL.CStringT* s = Str(src), d = Str(dst);
        // A missing source is not copied, even with the last argument true.
        Assert.False(Module.SellazaCopyFile(Str(src + "x"), d, false, true));
        Assert.Equal(0, Module.SellazaFileExists(d));
        Assert.True(Module.SellazaCopyFile(s, d, false, false));
        Assert.Equal(1, Module.SellazaFileExists(d));
        File.WriteAllText(src, "two");
        File.SetLastWriteTimeUtc(src, File.GetLastWriteTimeUtc(dst));
        // With equal write times the existing destination is kept whatever the third argument. A
        // newer source is copied when the third argument is true, and an older one only when the
        // last argument is true as well.
        Assert.False(Module.SellazaCopyFile(s, d, false, false));
        Assert.False(Module.SellazaCopyFile(s, d, true, false));
        File.SetLastWriteTimeUtc(src, File.GetLastWriteTimeUtc(dst).AddMinutes(1));
        Assert.True(Module.SellazaCopyFile(s, d, true, false));
        Assert.Equal("two", File.ReadAllText(dst));
        File.WriteAllText(src, "three");
        File.SetLastWriteTimeUtc(src, File.GetLastWriteTimeUtc(dst).AddMinutes(-1));
        Assert.False(Module.SellazaCopyFile(s, d, true, false));
        Assert.True(Module.SellazaCopyFile(s, d, true, true));
        Assert.Equal("three", File.ReadAllText(dst));

        string ini = Path.Combine(dir, "tool.ini");
        File.WriteAllText(ini, "[Sync]\nMode = full\n[Other]\nMode=none\n");
        int* state = (int*)Module.AfxGetModuleState();
        // The profile file is found through the application object at module-state word 1, whose
        // offset 112 holds the path.
        byte* app = New(sizeof(CBradaVexApp));
        *(int*)(app + 112) = (int)Sz(ini);
        // The old pointer is put back so other tests see the module state as before.
        int old = state[1];
        state[1] = (int)app;
        try
        {
            ATL.CStringT* r = (ATL.CStringT*)New(4);
            // Section and key match regardless of case, and the spaces around = are dropped.
            Assert.Equal("full", Get(Module.SellazaIniGetProfStr(r, Sz("sync"), Sz("MODE"), Sz("x"))));
            Module.SellazaIniPutProfStr(Sz("Sync"), Sz("Last"), Sz("2024"));
            // A new key goes at the end of its section and a new section at the end of the file;
            // the other lines are kept as they were.
            Module.SellazaIniPutProfStr(Sz("New"), Sz("Key"), Sz("v"));
            Assert.Equal("2024", Get(Module.SellazaIniGetProfStr(r, Sz("Sync"), Sz("Last"), null)));
            Assert.Equal("dflt", Get(Module.SellazaIniGetProfStr(r, Sz("Sync"), Sz("None"), Sz("dflt"))));
            Assert.Equal("[Sync]\nMode = full\nLast=2024\n[Other]\nMode=none\n[New]\nKey=v\n", File.ReadAllText(ini));
        }
        finally { state[1] = old; }

        // Hive codes 117 and 108 give these handle values, and an unknown code gives null.
        Assert.Equal(-2147483647, (int)Module.SellazaRegGetHive(117));
        Assert.Equal(-2147483646, (int)Module.SellazaRegGetHive(108));
        Assert.True(Module.SellazaRegGetHive(1) == null);
    }

    [Fact]
    public void WaitsAndChecks()
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        Module.SellazaPause(1);
        Assert.True(watch.ElapsedMilliseconds >= 999); // clock counts whole milliseconds
        watch.Restart();
        Module.SellazaMicroPause(3);
        // SellazaMicroPause(3) must take at least 20 ms.
        Assert.True(watch.ElapsedMilliseconds >= 20);
        // SellazaIsEval gives 1 for 14 and 0 for 2.
        Assert.Equal(1, Module.SellazaIsEval(14));
        Assert.Equal(0, Module.SellazaIsEval(2));

        byte* ini = New(96), cat = New(34);
        *(ushort*)(ini + 94) = 5;
        *(ushort*)(cat + 32) = 7;
        // These globals are set and not put back. The number at pIni offset 94 gives 1 with hh set
        // to 1, and the one at pCurrentCat offset 32 gives 1 with hh set to 0. Any other number
        // gives 0 and leaves hh alone.
        Module.pIni = ini;
        Module.pCurrentCat = cat;
        int hh = -1;
        Assert.Equal(1, Module.SellazaUsingDriver(5, &hh));
        Assert.Equal(1, hh);
        Assert.Equal(1, Module.SellazaUsingDriver(7, &hh));
        Assert.Equal(0, hh);
        hh = -1;
        Assert.Equal(0, Module.SellazaUsingDriver(9, &hh));
        Assert.Equal(-1, hh);

        int* state = (int*)Module.AfxGetModuleState();
        byte* app = New(sizeof(CBradaVexApp)), wnd = New(32);
        *(int*)(app + 28) = (int)wnd;
        *(int*)(wnd + 28) = 0x1234;
        int old = state[1];
        state[1] = (int)app;
        // SellazaMainWnd follows the application object's word at offset 28 to a window object and
        // returns that object's word at offset 28; with no application it returns null.
        Assert.Equal(0x1234, (int)Module.SellazaMainWnd());
        state[1] = 0;
        Assert.True(Module.SellazaMainWnd() == null);
        state[1] = old;

        void* hwnd = CreateWindowExA(0, Sz("#32770"), Sz("Sync Status"), 0, 0, 0, 10, 10, null, null, null, null);
        // The title is matched regardless of case.
        Assert.True(Module.SellazaWndFind(Sz("sync status")) == hwnd);
        Assert.True(Module.SellazaWndFind(Sz("No Such Window")) == null);
        DestroyWindow(hwnd);
    }

    [Fact]
    public void AppAndErrors()
    {
        // ete throws OutOfMemoryException, and etf throws a COMException carrying the given code.
        Assert.Throws<OutOfMemoryException>(() => Module.ete());
        Assert.Equal(-2147467259, Assert.Throws<COMException>(() => Module.etf(-2147467259)).ErrorCode);

        ATL.CTempBuffer* tb = (ATL.CTempBuffer*)New(sizeof(ATL.CTempBuffer));
        sbyte* p = Module.TempBufferAllocate(tb, 128);
        // 128 bytes fit inside the buffer object, just after its first word.
        Assert.True(p == (byte*)tb + 4);
        *(int*)p = -1;
        Module.TempBufferDestructor(tb);
        // 4000 bytes come from elsewhere, still at an address that fits in an int, and the last
        // byte must be writable.
        p = Module.TempBufferAllocate(tb, 4000);
        Assert.True(p != (byte*)tb + 4 && (long)p < int.MaxValue);
        p[3999] = 1;
        Module.TempBufferDestructor(tb);

        byte* q = New(sizeof(CActQuickFiles)), hdr = New(sizeof(CActQuickGroup));
        *(int*)(q + 4) = (int)hdr;
        *(int*)(hdr + 116) = 12;
        // exl reaches the header through q's word at offset 4, and ewy reads 12 from its offset
        // 116.
        Assert.Equal(12, Module.ewy((CActQuickFileHeader*)Module.exl((CActQuickFiles*)q)));
        Module.exe((CActQuickGroup*)hdr);

        string rc = Path.Combine(Mono.TempDir(), "strings.rc");
        File.WriteAllText(rc, "STRINGTABLE\nBEGIN\n  101, \"First \"\"one\"\"\"\n  102, \"Second\"\nEND\n");
        // The stub's LoadLibraryA takes an .rc file and serves its string table, where doubled
        // quotes stand for one.
        Module.g_hInstResDLL = (HINSTANCE__*)LoadLibraryA(Sz(rc));
        ATL.CStringT* s = Str("");
        // evm takes the id as a pointer value and fills s with Second. evn returns 1 for a found
        // id and 0 for the missing 103.
        Assert.True(Module.evm(s, (void*)102));
        Assert.Equal("Second", Get(s));
        Assert.Equal(1, Module.evn(s, 101));
        Assert.Equal("First \"one\"", Get(s));
        Assert.Equal(0, Module.evn(s, 103));

        int* state = (int*)Module.AfxGetModuleState();
        byte* app = New(sizeof(CBradaVexApp));
        *(int*)(app + 60) = 3;
        *(int*)(app + 112) = (int)Module.malloc(8);
        *(int*)(app + 120) = 1;
        *(int*)(app + 124) = 77;
        int old = state[1];
        state[1] = (int)app;
        // The tests expect ezo with null to set the cursor from the application's offset 124 and
        // to clear g_hInstResDLL, after which string 101 no longer loads. ety returns the int at
        // offset 60.
        Module.ezo(null);
        Assert.Equal(77, (int)GetCursor());
        Assert.Equal(3, Module.ety((CBradaVexApp*)app));
        Assert.True(Module.g_hInstResDLL == null);
        Assert.Equal(0, Module.evn(s, 101));
        // etq clears the module state's application pointer.
        Module.etq((CBradaVexApp*)app);
        Assert.Equal(0, state[1]);
        state[1] = old;
    }
}
