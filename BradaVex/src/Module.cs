internal partial class Module {
    /// <summary>
    /// Each of esr, ess and est casts the IEmail wrapper to COleDispatchDriver and passes a fixed
    /// number to gmj. The other arguments (1, 0, 0, 0) are the same in all six gmj wrappers here.
    /// The numbers 212 and 215 are also used by esy and esz for INoteHistory.
    /// </summary>
    public static unsafe void esr(IEmail* c) {
        gmj((COleDispatchDriver*)c, 806, 1, 0, 0, 0);
    }
    public static unsafe void ess(IEmail* c) {
        gmj((COleDispatchDriver*)c, 212, 1, 0, 0, 0);
    }
    public static unsafe void est(IEmail* c) {
        gmj((COleDispatchDriver*)c, 215, 1, 0, 0, 0);
    }
    /// <summary>
    /// Same pattern for INoteHistory. 706 is the only number used solely by this wrapper; 212 and
    /// 215 repeat those of ess and est.
    /// </summary>
    public static unsafe void esx(INoteHistory* c) {
        gmj((COleDispatchDriver*)c, 706, 1, 0, 0, 0);
    }
    public static unsafe void esy(INoteHistory* c) {
        gmj((COleDispatchDriver*)c, 212, 1, 0, 0, 0);
    }
    public static unsafe void esz(INoteHistory* c) {
        gmj((COleDispatchDriver*)c, 215, 1, 0, 0, 0);
    }
    /// <summary>
    /// Copy form that delegates to etc and returns c, so calls can be chained as with an
    /// assignment.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* etb(ATL.CStringT* c, ATL.CStringT* strSrc) {
        etc((ATL.CSimpleStringT*)c, (ATL.CSimpleStringT*)strSrc);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CSimpleStringT* etc(ATL.CSimpleStringT* c, ATL.CSimpleStringT* strSrc) {
        // A CStringT holds only a pointer to its characters, and the 16-byte header sits just
        // before them. etc stores the header pointer returned by etd plus 16, so c follows the
        // same pointer convention as the source.
        ATL.CStringData* pData = (ATL.CStringData*)((int)(*(int*)strSrc) - 16);
        *((int*)c) = (int)etd(pData) + 16;
        return c;
    }
    public static void ete() {
        // Passes the one code that etf routes to AfxThrowMemoryException instead of
        // AfxThrowOleException.
        etf(-2147024882);
    }
    public static void etf(int hr) {
        // Only this exact value becomes a memory exception. Every other HRESULT, including success
        // codes, reaches AfxThrowOleException.
        if (hr == -2147024882) {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }
    public static unsafe void etg(ATL.CSimpleStringT* c) {
        // Both etg and eti step back 16 bytes from the character pointer to reach the header and
        // hand it to eth.
        eth((ATL.CStringData*)((int)(*(int*)c) - 16));
    }
    public static unsafe void eti(ATL.CStringT* c) {
        eth((ATL.CStringData*)((int)(*(int*)c) - 16));
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* etb(ATL.CStringT* c) {
        // The default form gives etc the string manager from AfxGetStringManager in place of a
        // source string.
        etc((ATL.CSimpleStringT*)c, AfxGetStringManager());
        return c;
    }
    public static unsafe void etj(COleDispatchDriver* c) {
        gmk(c);
    }
    public static unsafe void etq(CBradaVexApp* c) {
        gmm((CWinApp*)c);
    }
    public static void etv(int bAbort) {
    }
    public static unsafe int ety(CBradaVexApp* c) {
        // The resource DLL handle is released only if one was loaded. The global is then set to
        // null so no later code sees a freed handle, and ful runs before the base CWinApp exit in
        // gmo, whose result is returned.
        if (g_hInstResDLL != null) {
            FreeLibrary(g_hInstResDLL);
        }
        g_hInstResDLL = null;
        ful();
        return gmo((CWinApp*)c);
    }
    public static unsafe ATL.CStringT* etz(ATL.CStringT* c, sbyte* pszSrc) {
        euk((ATL.CSimpleStringT*)c, pszSrc);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool eug(ATL.CStringT* str1, ATL.CStringT* str2) {
        // The first word of a CStringT is its character pointer, so eug and euh compare the two
        // buffers with _mbscmp. That comparison steps over multibyte lead and trail bytes instead
        // of comparing raw bytes one at a time.
        int i = *(int*)str2;
        return _mbscmp((byte*)(*(int*)str1), (byte*)i) == 0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool eug(ATL.CStringT* str1, sbyte* psz2) {
        return _mbscmp((byte*)(*(int*)str1), (byte*)psz2) == 0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool euh(ATL.CStringT* str1, ATL.CStringT* str2) {
        int i = *(int*)str2;
        return _mbscmp((byte*)(*(int*)str1), (byte*)i) != 0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool euh(ATL.CStringT* str1, sbyte* psz2) {
        return _mbscmp((byte*)(*(int*)str1), (byte*)psz2) != 0;
    }
    public static unsafe sbyte* eui(ATL.CSimpleStringT* c) {
        ATL.CStringData* pData = (ATL.CStringData*)((int)(*(int*)c) - 16);
        // The header offsets are data length (+4), alloc length (+8) and the count at +12. When
        // the count is above 1, euz is called with the current length before the buffer pointer is
        // returned, and that pointer is re-read from c afterwards.
        if (*(int*)((int)pData + 12) > 1) {
            euz(c, *(int*)((int)pData + 4));
        }
        return (sbyte*)(*(int*)c);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* etb(ATL.CStringT* c, ATL.IAtlStringMgr* pStringMgr) {
        etc((ATL.CSimpleStringT*)c, pStringMgr);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* etb(ATL.CStringT* c, sbyte* pch, int nLength, ATL.IAtlStringMgr* pStringMgr) {
        etc((ATL.CSimpleStringT*)c, pch, nLength, pStringMgr);
        return c;
    }
    public static unsafe void euj(ATL.CStringT* c, sbyte* pszFormat, sbyte* args) {
        if (pszFormat == null) {
            // A null format is reported through etf. Because this code is not the memory value, it
            // ends in AfxThrowOleException.
            etf(-2147024809);
        }
        // _vscprintf gives the formatted length without the terminator. evf makes room for that
        // many characters, vsprintf writes them, and euy records the length. For example, "%d-%d"
        // with 12 and 345 gives 6.
        int i = _vscprintf(pszFormat, args);
        vsprintf(evf((ATL.CSimpleStringT*)c, i), pszFormat, args);
        euy((ATL.CSimpleStringT*)c, i);
    }
    public static unsafe ATL.CSimpleStringT* euk(ATL.CSimpleStringT* c, sbyte* pszSrc) {
        euo(c, pszSrc, eva(pszSrc));
        return c;
    }
    public static unsafe void eum(ATL.CSimpleStringT* strResult, sbyte* psz1, int nLength1, sbyte* psz2, int nLength2) {
        sbyte* pchBuffer = null;
        // The result length is the sum of both parts. For parts "abc" (3) and "defg" (4), evf gets
        // 7, the second copy starts at offset 3, and euy records 7.
        int i = nLength1 + nLength2;
        pchBuffer = evf(strResult, i);
        memcpy((void*)pchBuffer, (void*)psz1, (uint)nLength1);
        memcpy((void*)((nint)pchBuffer + nLength1), (void*)psz2, (uint)nLength2);
        euy(strResult, i);
    }
    public static unsafe int eun(sbyte* psz) {
        // A null pointer counts as length 0 rather than being handed to strlen. eva below has the
        // same rule.
        return (psz != null) ? (int)strlen(psz) : 0;
    }
    public static unsafe void euo(ATL.CSimpleStringT* c, sbyte* pszSrc) {
        euo(c, pszSrc, eva(pszSrc));
    }
    public static unsafe void euq(CObject* c, CArchive* ar) {
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* eur(ATL.CStringT* c, ushort* pszSrc) {
        // A null or empty wide source takes the eux branch. Otherwise eus computes the target
        // length i, the buffer is sized to i, euw gets the source with -1 as its source length,
        // and euy fixes the length at i.
        int i = (pszSrc != null) ? eus(pszSrc) : 0;
        if (i > 0) {
            euw(evf((ATL.CSimpleStringT*)c, i), i, pszSrc, -1);
            euy((ATL.CSimpleStringT*)c, i);
        } else {
            eux((ATL.CSimpleStringT*)c);
        }
        return c;
    }
    public static uint euu() {
        return 3U;
    }
    public static unsafe int eva(sbyte* psz) {
        return (psz != null) ? (int)strlen(psz) : 0;
    }
    public static unsafe sbyte* evf(ATL.CSimpleStringT* c, int nLength) {
        // OR-ing two ints gives a negative result if either one is negative. So evg runs when the
        // count at +12 is above 1 or when alloc length is below nLength. For example, count 1,
        // alloc 10 and nLength 20 give 0 | -10, which is negative, so evg runs.
        ATL.CStringData* pData = (ATL.CStringData*)((int)(*(int*)c) - 16);
        if ((((1 - *(int*)((int)pData + 12)) | (*(int*)((int)pData + 8) - nLength)) < 0)) {
            evg(c, nLength);
        }
        return (sbyte*)(*(int*)c);
    }
    public static unsafe void evg(ATL.CSimpleStringT* c, int nLength) {
        ATL.CStringData* pData = (ATL.CStringData*)((int)(*(int*)c) - 16);
        // The requested length is never allowed to shrink below the current data length, so the
        // existing characters still fit.
        int nDataLength = *(int*)((int)pData + 4);
        if (nDataLength > nLength) {
            nLength = nDataLength;
        }
        if (*(int*)((int)pData + 12) > 1) {
            euz(c, nLength);
        } else {
            int nAllocLength = *(int*)((int)pData + 8);
            if (nAllocLength < nLength) {
                int nNewLength = nAllocLength;
                // Growth doubles up to 1024 and adds 1024 past it, then is raised to at least
                // nLength. For example, alloc 100 and need 150 give 200; alloc 2000 and need 2100
                // give 3024; alloc 10 and need 50 give 20, which is raised to 50.
                nNewLength = (nNewLength > 1024) ? (nNewLength + 1024) : (nNewLength << 1);
                if (nNewLength < nLength) {
                    nNewLength = nLength;
                }
                evh(c, nNewLength);
            }
        }
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* eur(ATL.CStringT* c, sbyte* pszSrc) {
        // Both char* and CStringT assignment forward to evj and return c for chaining.
        evj((ATL.CSimpleStringT*)c, pszSrc);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CSimpleStringT* evj(ATL.CSimpleStringT* c, sbyte* pszSrc) {
        evk(c, pszSrc, eva(pszSrc));
        return c;
    }
    public static unsafe void evk(ATL.CSimpleStringT* c, sbyte* pszSrc) {
        evk(c, pszSrc, eva(pszSrc));
    }
    public static unsafe sbyte* evl(ATL.CSimpleStringT* c) {
        // Returns the raw character pointer without any check of the count or capacity, unlike
        // eui.
        return (sbyte*)(*(int*)c);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CStringT* eur(ATL.CStringT* c, ATL.CStringT* strSrc) {
        evj((ATL.CSimpleStringT*)c, (ATL.CSimpleStringT*)strSrc);
        return c;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool evm(ATL.CStringT* c, void* pv) {
        bool i = false;
        // A non-null pointer whose upper 16 bits are zero is treated as a numeric string ID, not
        // as text. For example, 0x0000007B loads ID 123. The method returns true once that branch
        // is taken, whatever evn reports.
        if (pv != null && (((int)(pv)) & -65536) == 0) {
            evn(c, (uint)((ushort)(((nint)pv))));
            i = true;
        }
        return i;
    }
    public static unsafe int evn(ATL.CStringT* c, uint nID) {
        // AfxFindStringResourceHandle chooses the module. If it returns null, the method returns 0
        // and c is left unchanged.
        HINSTANCE__* hInstance = AfxFindStringResourceHandle(nID);
        return (hInstance != null) ? evn(c, hInstance, nID) : 0;
    }
    public static unsafe int evn(ATL.CStringT* c, HINSTANCE__* hInstance, uint nID) {
        ATL.ATLSTRINGRESOURCEIMAGE* src = evo(hInstance, nID);
        if (src == null) {
            return 0;
        }
        // The resource image starts with a ushort count of wide characters, and the characters
        // follow at offset 2. eus turns them into the target length, euw fills the buffer sized by
        // evf, and euy sets the final length.
        int i = eus((ushort*)((nint)src + 2), *(ushort*)(src));
        euw(evf((ATL.CSimpleStringT*)c, i), i, (ushort*)((nint)src + 2), *(ushort*)(src));
        euy((ATL.CSimpleStringT*)c, i);
        return 1;
    }
    public static unsafe ATL.ATLSTRINGRESOURCEIMAGE* evo(HINSTANCE__* hInstance, uint id) {
        // FindResourceA gets id/16 + 1 as the resource name. For example, id 35 gives 3, since
        // 35/16 = 2, plus 1. evp receives the full id along with the found handle.
        HRSRC__* hrsrc = FindResourceA(hInstance, (sbyte*)(((ushort)((id / 16U) + 1U))), 6);
        return (hrsrc != null) ? evp(hInstance, hrsrc, id) : null;
    }
    public static unsafe ATL.CStringT* evr(CStringArray* c, int nIndex) {
        // Offset 8 holds the element count and offset 4 the element array. Each element is one
        // 4-byte string pointer, so index n is found at n*4 from the array start. Indices outside
        // 0..count-1 go to AfxThrowInvalidArgException.
        if ((nIndex >= 0) && (nIndex < *(int*)((int)c + 8))) {
            return (ATL.CStringT*)((int)(nIndex * 4) + *(int*)((int)c + 4));
        }
        AfxThrowInvalidArgException();
        return (ATL.CStringT*)0;
    }
    public static unsafe int evs(CStringArray* c, ATL.CStringT* newElement) {
        // Appends by setting the element at the current count through gnk, and returns that index.
        // An empty array therefore returns 0.
        int i = *(int*)((int)c + 8);
        gnk(c, i, newElement);
        return i;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe IDatabase* evu(IDatabase* c) {
        // Each of these interface wrappers copies itself through gmr on its COleDispatchDriver
        // base and returns itself.
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe IContact* evv(IContact* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe IActivity* evw(IActivity* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe IEmail* evx(IEmail* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe INoteHistory* evy(INoteHistory* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe IRelations* evz(IRelations* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    public static unsafe void ewb(IDatabase* c) {
        // The matching teardown wrappers all delegate to gmk on the COleDispatchDriver base.
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewd(IRelations* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewf(IActivity* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewh(IContact* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewj(INoteHistory* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewl(IEmail* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void ewu(SellazaSortedStringArray* c) {
        gnl((CStringArray*)c);
    }
    public static unsafe int ewy(CActQuickFileHeader* c) {
        // Reads the 4-byte field at offset 116 of the header object.
        return *(int*)((int)c + 116);
    }
    public static unsafe void exb(CActQuickActivity* c) {
        // The four record classes share the CActQuickFileHeader layout at their start, so each one
        // is passed straight to exq.
        exq((CActQuickFileHeader*)c);
    }
    public static unsafe void exe(CActQuickGroup* c) {
        exq((CActQuickFileHeader*)c);
    }
    public static unsafe void exh(CActQuickGroupRel* c) {
        exq((CActQuickFileHeader*)c);
    }
    public static unsafe void exk(CActQuickLinkRel* c) {
        exq((CActQuickFileHeader*)c);
    }
    public static unsafe CActQuickGroup* exl(CActQuickFiles* c) {
        // The group pointer is stored at offset 4 of CActQuickFiles.
        return (CActQuickGroup*)*(int*)((int)c + 4);
    }
    public static unsafe int eze(ATL.CStringT* c, sbyte ch) {
        // _mbsrchr finds the last occurrence of ch, multibyte-aware, and the result is its byte
        // offset. For example, "a\b\c" searched for '\' gives 3. No match gives -1.
        byte* pch = _mbsrchr((byte*)(*(int*)c), (byte)ch);
        return (pch != null) ? (int)(((long)(pch)) - ((long)(*(int*)c))) : -1;
    }
    public static unsafe int ezm(CObArray* c, CObject* newElement) {
        // Appends through gnp at index = current count (offset 8), the same way evs does for
        // strings.
        int i = *(int*)((int)c + 8);
        gnp(c, i, newElement);
        return i;
    }
    public static unsafe void ezo(CWaitCursor* c) {
        // The CWaitCursor argument is not read. gnt gets the value at offset 4 of the current
        // module state.
        gnt(*(int*)((int)AfxGetModuleState() + 4));
    }
    public static unsafe void ezp(CMapStringToString* c, sbyte* key, sbyte* newValue) {
        // goe yields the value slot for key, and evj assigns newValue into it.
        evj((ATL.CSimpleStringT*)goe(c, key), newValue);
    }
    public static unsafe void** ezt(CPtrList* c, __POSITION** rPosition) {
        // Offset 0 of a node holds the next link and offset 8 holds the data. rPosition moves on
        // before the data address is returned, so the last element leaves it null. A null position
        // throws.
        CPtrList.CNode* i = (CPtrList.CNode*)*(int*)rPosition;
        if (i == null) {
            AfxThrowInvalidArgException();
        }
        *((int*)rPosition) = *(int*)i;
        return (void**)((int)i + 8);
    }
    public static unsafe __POSITION* ezu(CPtrList* c) {
        // The head node pointer at offset 4 serves as the starting position. An empty list gives
        // null.
        return (__POSITION*)*(int*)((int)c + 4);
    }
    public static double ezv(double date) {
        if (date >= 0) {
            return date;
        }
        // For negative dates this mirrors the fraction around the whole-day part, so time within a
        // day sorts in order. For example, -1.25 gives ceil -1, and -1 - (-0.25) = -0.75, while
        // -1.75 gives -0.25. Non-negative values pass through unchanged.
        double i = ceil(date);
        return i - (date - i);
    }
    public static unsafe ATL.COleDateTime* ezw(ATL.COleDateTime* c) {
        // Constructs from the current time via _time64 with a null out-pointer, using the ezx
        // overload that takes the time value.
        ezx(c, _time64((long*)0));
        return c;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool ezz(ATL.CTime* c, _SYSTEMTIME* st) {
        // On a failed local-time conversion st is left untouched and false is returned. Otherwise
        // the standard tm fields are copied into the 16-bit SYSTEMTIME slots in their order: year
        // from 1900 as base, month from 0 as base, weekday, day, hour, minute, second, and 0 for
        // milliseconds.
        tm* pTM = _localtime64((long*)c);
        if (pTM == null) {
            return false;
        }
        *((short*)st) = (short)(((ushort)(*(int*)((int)pTM + 20))) + 1900);
        *((short*)((nint)st + 2)) = (short)(((ushort)(*(int*)((int)pTM + 16))) + 1);
        *((short*)((nint)st + 4)) = (short)(*(int*)((int)pTM + 24));
        *((short*)((nint)st + 6)) = (short)(*(int*)((int)pTM + 12));
        *((short*)((nint)st + 8)) = (short)(*(int*)((int)pTM + 8));
        *((short*)((nint)st + 10)) = (short)(*(int*)((int)pTM + 4));
        *((short*)((nint)st + 12)) = (short)(*(int*)((int)pTM));
        *((short*)((nint)st + 14)) = 0;
        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool fac(ATL.COleDateTime* c, ATL.COleDateTime* date) {
        // The ordering holds only when both status fields at offset 8 are 0. Any other status on
        // either side makes both less-than and greater-than false. Values pass through ezv first.
        if ((*(int*)((int)c + 8) == 0 && 0 == *(int*)((int)date + 8))) {
            int i;
            if (ezv(*(double*)c) < ezv(*(double*)date)) {
                i = 1;
            } else {
                i = 0;
            }
            return ((uint)i) != 0;
        }
        return false;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool fad(ATL.COleDateTime* c, ATL.COleDateTime* date) {
        // Equal statuses are required. Status 0 compares the raw doubles without ezv, status 2 on
        // both sides counts as equal, and any other matching status is unequal.
        int i = *(int*)((int)c + 8);
        if (i == *(int*)((int)date + 8)) {
            if (i == 0) {
                int j;
                if (*(double*)c == *(double*)date) {
                    j = 1;
                } else {
                    j = 0;
                }
                return ((uint)j) != 0;
            }
            return (uint)(((i == 2) ? 1 : 0)) != 0;
        }
        return false;
    }
    [System.Runtime.CompilerServices.SpecialName]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool fae(ATL.COleDateTime* c, ATL.COleDateTime* date) {
        if ((*(int*)((int)c + 8) == 0 && 0 == *(int*)((int)date + 8))) {
            int i;
            if (ezv(*(double*)c) > ezv(*(double*)date)) {
                i = 1;
            } else {
                i = 0;
            }
            return ((uint)i) != 0;
        }
        return false;
    }
    public static unsafe void faf(COleVariant* c) {
        VariantClear((tagVARIANT*)c);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.COleDateTime* ezx(ATL.COleDateTime* c) {
        *(double*)c = 0.0;
        *(int*)((int)c + 8) = 0;
        return c;
    }
    public static unsafe void faj(ATL.CComBSTR* c) {
        // The first word of the CComBSTR is the string pointer handed to SysFreeString.
        SysFreeString((int)(*(int*)c));
    }
    public static unsafe sbyte* fak(ATL.CSimpleStringT* c, int nLength) {
        // evf first ensures room for nLength characters, then euy commits that length before the
        // buffer is returned for the caller to fill.
        sbyte* psz = evf(c, nLength);
        euy(c, nLength);
        return psz;
    }
    public static unsafe void fal(ATL.CSimpleStringT* c, int nNewLength) {
        // A length of -1 means the length is measured from the terminator now in the buffer.
        if (nNewLength == -1) {
            nNewLength = eva((sbyte*)(*(int*)c));
        }
        euy(c, nNewLength);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.COleDateTime* ezx(ATL.COleDateTime* c, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec) {
        fah(c, nYear, nMonth, nDay, nHour, nMin, nSec);
        return c;
    }
    public static unsafe void fam(void* p) {
        delete(p);
    }
    public static unsafe void ftd(CWnd* c) {
        // Offset 28 of a CWnd holds the window handle used by all the message helpers below. ftd
        // passes 1 and fte passes 0.
        EnableWindow((HWND__*)(*(int*)((int)c + 28)), 1);
    }
    public static unsafe void fte(CWnd* c) {
        EnableWindow((HWND__*)(*(int*)((int)c + 28)), 0);
    }
    public static unsafe void ftf(CWnd* c, CDataExchange* pDX) {
    }
    public static unsafe CTabCtrl* ftg(CPropertySheet* c) {
        // The handle returned by the message is turned into an object pointer by gmz.
        return (CTabCtrl*)(gmz(SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)1140, (uint)0, (int)0)));
    }
    public static unsafe int fth(CBitmap* c, uint nIDResource) {
        // The instance handle comes from offset 12 of the module state. The resource ID is passed
        // as a 16-bit integer name, and the result is attached to the bitmap by hib.
        HINSTANCE__* hInstance = (HINSTANCE__*)(*(int*)((int)AfxGetModuleState() + 12));
        return hib((CGdiObject*)c, (HGDIOBJ__*)(LoadBitmapA(hInstance, (sbyte*)(((ushort)nIDResource)))));
    }
    public static unsafe int fti(CDC* c, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, uint dwRop) {
        return BitBlt((HDC__*)(*(int*)((int)c + 4)), x, y, nWidth, nHeight, ftj(pSrcDC), xSrc, ySrc, dwRop);
    }
    public static unsafe HDC__* ftj(CDC* c) {
        // A null CDC gives a null handle, so BitBlt, StretchBlt and CreateCompatibleDC can be
        // given no source DC.
        return (HDC__*)((c != null) ? *(int*)((int)c + 4) : 0);
    }
    public static unsafe int ftk(CDC* c, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, int nSrcWidth, int nSrcHeight, uint dwRop) {
        return StretchBlt((HDC__*)(*(int*)((int)c + 4)), x, y, nWidth, nHeight, ftj(pSrcDC), xSrc, ySrc, nSrcWidth, nSrcHeight, dwRop);
    }
    public static unsafe int ftl(CDC* c, CDC* pDC) {
        return hic(c, CreateCompatibleDC((HDC__*)ftj(pDC)));
    }
    public static unsafe int fua(SellazaDialog* c) {
        // Base initialization runs first. When the flag from fun is set and the bitmap ID at
        // offset 120 is nonzero, any handle already held by the CBitmap at 112 (its handle at 116)
        // goes through gmp before the bitmap is loaded again.
        int result = hiw((CDialog*)c);
        if (fun() && *(int*)((int)c + 120) != 0) {
            if (*(int*)((int)c + 116) != 0) {
                gmp((CGdiObject*)((nint)c + 112));
            }
            fth((CBitmap*)((nint)c + 112), (uint)(*(int*)((int)c + 120)));
        }
        return result;
    }
    public static unsafe void fub(SellazaDialog* c) {
        // Without the flag the base dialog path his runs; with it, fum draws using the embedded
        // bitmap at offset 112.
        if (!fun()) {
            his((CDialog*)c);
        } else {
            fum((CWnd*)c, (CBitmap*)((nint)c + 112));
        }
    }
    public static unsafe CBitmap* fue(CDC* c, CBitmap* pBitmap) {
        return (CBitmap*)(hit((HDC__*)(*(int*)((int)c + 4)), (void*)(fuf((CGdiObject*)pBitmap))));
    }
    public static unsafe void* fuf(CGdiObject* c) {
        // A GDI wrapper keeps its handle at offset 4. Null wrappers give a null handle here and in
        // fug.
        return (void*)((c != null) ? *(int*)((int)c + 4) : 0);
    }
    public static unsafe HBRUSH__* fug(CBrush* c) {
        return (HBRUSH__*)((c != null) ? *(int*)((int)c + 4) : 0);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static bool fun() {
        // Returns the global ckn, which decides whether fua and fub take their bitmap paths.
        return ckn;
    }
    public static unsafe CWnd* fur(CWnd* c) {
        return (CWnd*)(gmz(GetParent((HWND__*)(*(int*)((int)c + 28)))));
    }
    public static unsafe void fus(CWnd* c, CFont* pFont, int bRedraw) {
        // The font handle and redraw flag are sent as the two message parameters, and fut maps the
        // returned handle back through hjc.
        SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)48, (uint)fuf((CGdiObject*)pFont), (int)bRedraw);
    }
    public static unsafe CFont* fut(CWnd* c) {
        return (CFont*)(hjc(SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)49, (uint)0, (int)0)));
    }
    public static unsafe void fvq(ClistDlg* c) {
        // Control 1209 is the list box. The item at its current index goes into the CStringT
        // member at offset 116, and the dialog is then ended through hjs with 0.
        CListBox* pList = (CListBox*)(hjb((CWnd*)c, (uint)1209));
        hjt(pList, fwv(pList), (ATL.CStringT*)((nint)c + 116));
        hjs((CDialog*)c, 0);
    }
    public static unsafe ATL.CStringT* SellazaIniGetProfStr(ATL.CStringT* c, sbyte* section, sbyte* key, sbyte* dflt) {
        // fvx fills c, which is returned to the caller.
        fvx(c, section, key, dflt);
        return c;
    }
    public static unsafe void SellazaIniPutProfStr(sbyte* section, sbyte* key, sbyte* value) {
        fwa(section, key, value);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.COleDateTime* ezx(ATL.COleDateTime* c, _FILETIME* filetimeSrc) {
        *(double*)c = 0.0;
        *(int*)((int)c + 8) = 0;
        ezy(c, filetimeSrc);
        return c;
    }
    public static unsafe int fwr(CComboBox* c) {
        // These combo and list box helpers each send one fixed message to the handle at offset 28
        // and return the raw result.
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)327, (uint)0, (int)0);
    }
    public static unsafe int fws(CComboBox* c, int nSelect) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)334, (uint)nSelect, (int)0);
    }
    public static unsafe int fwt(CComboBox* c, sbyte* lpszString) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)323, (uint)0, (int)lpszString);
    }
    public static unsafe int fwv(CListBox* c) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)392, (uint)0, (int)0);
    }
    public static unsafe int fww(CListBox* c, int nSelect) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)390, (uint)nSelect, (int)0);
    }
    public static unsafe int fwx(CListBox* c, sbyte* lpszItem) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)384, (uint)0, (int)lpszItem);
    }
    public static unsafe int fxn(SellazaLanguage* c) {
        return *(int*)((int)c + 276);
    }
    public static unsafe int fxz(CTabCtrl* c) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)4868, (uint)0, (int)0);
    }
    public static unsafe int fya(CListBox* c, uint nIndex) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)386, (uint)nIndex, (int)0);
    }
    public static unsafe int fyb(CListBox* c) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)395, (uint)0, (int)0);
    }
    public static unsafe int fyc(CComboBox* c, uint nIndex) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)324, (uint)nIndex, (int)0);
    }
    public static unsafe uint fyd(CComboBox* c, int nIndex) {
        return ((uint)SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)336, (uint)nIndex, (int)0));
    }
    public static unsafe int fye(CComboBox* c) {
        return SendMessageA((HWND__*)(*(int*)((int)c + 28)), (uint)326, (uint)0, (int)0);
    }
    public static unsafe int fyf(CMenu* c, uint nPosition, uint nFlags, uint nIDNewItem, sbyte* lpszNewItem) {
        // Menus keep their handle at offset 4, not 28. fyg and fyi map the returned handles
        // through hkj.
        return ModifyMenuA((HMENU__*)(*(int*)((int)c + 4)), nPosition, nFlags, nIDNewItem, lpszNewItem);
    }
    public static unsafe CMenu* fyg(CMenu* c, int nPos) {
        return (CMenu*)(hkj(GetSubMenu((HMENU__*)(*(int*)((int)c + 4)), nPos)));
    }
    public static unsafe CWnd* fyh(CWnd* c, uint nCmd) {
        return (CWnd*)(gmz(GetWindow((HWND__*)(*(int*)((int)c + 28)), nCmd)));
    }
    public static unsafe CMenu* fyi(CWnd* c) {
        return (CMenu*)(hkj(GetMenu((HWND__*)(*(int*)((int)c + 28)))));
    }
    public static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2) {
        // Compares all 16 bytes and returns 1 when they are equal, 0 otherwise.
        return memcmp((void*)rguid1, (void*)rguid2, (uint)16) == 0 ? 1 : 0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe _DAppointmentItem* fyk(_DAppointmentItem* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe _DContactItem* fyl(_DContactItem* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe _DMailItem* fym(_DMailItem* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe _DNoteItem* fyn(_DNoteItem* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe _DTaskItem* fyo(_DTaskItem* c) {
        gmr((COleDispatchDriver*)c);
        return c;
    }
    public static unsafe void gcw(_DNoteItem* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void gcy(_DTaskItem* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void gcz(_DContactItem* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void gdb(_DAppointmentItem* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe void gde(_DMailItem* c) {
        gmk((COleDispatchDriver*)c);
    }
    public static unsafe ATL.CStringT* gdf(ATL.CStringT* c) {
        // psz marks the start of the current run of whitespace and is reset by any other
        // character. Stepping with _mbsinc keeps trail bytes from being tested on their own. For
        // example, "ab  " leaves psz at offset 2, so the length becomes 2. A string with no
        // trailing whitespace is left unchanged.
        sbyte* psz = null;
        sbyte* pszSource = (sbyte*)(*(int*)c);
        while (*pszSource != 0) {
            if (_ismbcspace((uint)(*pszSource)) != 0) {
                if (psz == null) {
                    psz = pszSource;
                }
            } else {
                psz = null;
            }
            pszSource = (sbyte*)(_mbsinc((byte*)pszSource));
        }
        if (psz != null) {
            int i = ((int)psz) - (*(int*)c);
            evf((ATL.CSimpleStringT*)c, i);
            euy((ATL.CSimpleStringT*)c, i);
        }
        return c;
    }
    public static unsafe int gdg(ATL.COleDateTime* c, int nHour, int nMin, int nSec) {
        // Only the time is set; fah always receives the date 1899-12-30 together with it.
        return fah(c, 1899, 12, 30, nHour, nMin, nSec);
    }
    public static unsafe int ges(ushort* pFile, ushort* pCmdLine, _PROCESS_INFORMATION* pi) {
        // All optional arguments are null; 16 is passed as the creation flags, and results go to
        // pi.
        return CeCreateProcess(pFile, pCmdLine, (_SECURITY_ATTRIBUTES*)0, (_SECURITY_ATTRIBUTES*)0, 0, (uint)16, (void*)0, (ushort*)0, (_STARTUPINFOW*)0, pi);
    }
    public static int gev() {
        // geu runs first, CeRapiUninit always follows it, and geu's result is returned.
        int i = geu(10);
        CeRapiUninit();
        return i;
    }
    public static unsafe HKEY__* SellazaRegGetHive(int iWhich) {
        HKEY__* pHive;
        // Codes 108 and 120 give the same hive. Any code not listed returns null.
        switch (iWhich) {
            case 108:
            case 120:
                pHive = (HKEY__*)(-2147483646);
                break;
            case 114:
                pHive = (HKEY__*)(-2147483648);
                break;
            case 115:
                pHive = (HKEY__*)(-2147483645);
                break;
            case 117:
                pHive = (HKEY__*)(-2147483647);
                break;
            default:
                pHive = (HKEY__*)0;
                break;
        }
        return pHive;
    }
    public static unsafe ATL.CStringT* SellazaAllTrim(ATL.CStringT* fld) {
        // Trailing whitespace is removed by gdf first, then ezg runs on the same object, which is
        // returned.
        gdf(fld);
        ezg(fld);
        return fld;
    }
    public static unsafe uint SellazaCrc(sbyte* p) {
        if (p == null) {
            return 0U;
        }
        // A null pointer or a one-byte string holding 45 gives 0.
        if ((((*p == 45) && (*(sbyte*)((nint)p + 1)) == 0))) {
            return 0U;
        }
        uint i = strlen(p);
        // Trailing 13 and 10 bytes are excluded from the sum.
        while (i > 0 && (((*((sbyte*)((nint)p - 1 + (int)i)))) == 13 || ((*((sbyte*)((nint)p - 1 + (int)i)))) == 10)) {
            i = i - 1;
        }
        sbyte tmp;
        uint j = 0;
        uint k = 0;
        tmp = *p;
        while (tmp != 0 && j < i) {
            // Each byte adds its value plus its index. For example, "AB" gives 65+0 + 66+1 = 132.
            // Bytes are signed, so values above 127 subtract, wrapping within uint.
            k = (uint)tmp + j + k;
            p++;
            j++;
            tmp = *p;
        }
        return k;
    }
    public static unsafe int gfk(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        // For the year (+1900 from the tm base) and month (+1), failure returns 0, as it does for
        // the day in gfm. gfn, gfo and gfp return hour, minute and second, and return -1 on
        // failure.
        return (pTime != null) ? (*(int*)((int)pTime + 20) + 1900) : 0;
    }
    public static unsafe int gfl(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        return (pTime != null) ? (*(int*)((int)pTime + 16) + 1) : 0;
    }
    public static unsafe int gfm(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        return (pTime != null) ? (*(int*)((int)pTime + 12)) : 0;
    }
    public static unsafe int gfn(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        return (pTime != null) ? (*(int*)((int)pTime + 8)) : -1;
    }
    public static unsafe int gfo(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        return (pTime != null) ? (*(int*)((int)pTime + 4)) : -1;
    }
    public static unsafe int gfp(ATL.CTime* c) {
        tm* pTime = _localtime64((long*)c);
        return (pTime != null) ? (*(int*)(pTime)) : -1;
    }
    public static unsafe void gft(CHardAbortException* c) {
    }
    public static unsafe HWND__* SellazaWndFind(sbyte* lpszWndTitle) {
        // The two extra arguments default to 0.
        return SellazaWndFind(lpszWndTitle, 0U, 0U);
    }
}
