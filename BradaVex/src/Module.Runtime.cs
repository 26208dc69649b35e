using System.Runtime.InteropServices;

// The native helpers' imports and compiled helpers for strings, collections, dates, files,
// settings, waits and errors. The imports are served by the native stand-in (stubs/win32) or by libc and libm.
unsafe partial class Module
{
    [DllImport("msvcrt.dll")] public static extern int _ismbcspace(uint p0);
    [DllImport("msvcrt.dll")] public static extern tm* _localtime64(long* p0);
    [DllImport("msvcrt.dll")] public static extern int _mbscmp(byte* p0, byte* p1);
    [DllImport("msvcrt.dll")] public static extern byte* _mbsinc(byte* p0);
    [DllImport("msvcrt.dll")] public static extern byte* _mbsrchr(byte* p0, uint p1);
    [DllImport("msvcrt.dll")] public static extern long _time64(long* p0);
    [DllImport("msvcrt.dll")] public static extern int _vscprintf(sbyte* p0, sbyte* p1);
    [DllImport("msvcrt.dll")] public static extern int vsprintf(sbyte* p0, sbyte* p1, sbyte* p2);
    [DllImport("msvcrt.dll")] public static extern double ceil(double p0);
    [DllImport("msvcrt.dll")] public static extern int memcmp(void* p0, void* p1, uint p2);
    [DllImport("msvcrt.dll")] public static extern void* memcpy(void* p0, void* p1, uint p2);
    [DllImport("msvcrt.dll")] public static extern void* memmove(void* p0, void* p1, uint p2);
    [DllImport("mfc.dll")] public static extern HINSTANCE__* AfxFindStringResourceHandle(uint p0);
    [DllImport("mfc.dll")] public static extern CWnd* AfxGetMainWnd();
    [DllImport("mfc.dll")] public static extern ATL.IAtlStringMgr* AfxGetStringManager();
    [DllImport("mfc.dll")] public static extern ATL.CStringData* AtlStringMgrAllocate(ATL.IAtlStringMgr* p0, int p1, int p2);
    [DllImport("mfc.dll")] public static extern void AtlStringMgrFree(ATL.IAtlStringMgr* p0, ATL.CStringData* p1);
    [DllImport("mfc.dll")] public static extern ATL.CStringData* AtlStringMgrReallocate(ATL.IAtlStringMgr* p0, ATL.CStringData* p1, int p2, int p3);
    [DllImport("mfc.dll")] public static extern ATL.CStringData* AtlStringMgrGetNilString(ATL.IAtlStringMgr* p0);
    [DllImport("kernel32.dll")] public static extern HRSRC__* FindResourceA(HINSTANCE__* p0, sbyte* p1, int p2);
    [DllImport("kernel32.dll")] public static extern void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);
    [DllImport("kernel32.dll")] public static extern void* LockResource(void* p0);
    [DllImport("kernel32.dll")] public static extern uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);
    [DllImport("kernel32.dll")] public static extern int FreeLibrary(HINSTANCE__* p0);
    [DllImport("kernel32.dll")] public static extern uint GetFileAttributesA(sbyte* p0);
    [DllImport("kernel32.dll")] public static extern int GetFileAttributesExA(sbyte* p0, int p1, void* p2);
    [DllImport("kernel32.dll")] public static extern int CompareFileTime(_FILETIME* p0, _FILETIME* p1);
    [DllImport("kernel32.dll")] public static extern int FileTimeToLocalFileTime(_FILETIME* p0, _FILETIME* p1);
    [DllImport("kernel32.dll")] public static extern int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);
    [DllImport("kernel32.dll")] public static extern uint GetPrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3, uint p4, sbyte* p5);
    [DllImport("kernel32.dll")] public static extern int WritePrivateProfileStringA(sbyte* p0, sbyte* p1, sbyte* p2, sbyte* p3);
    [DllImport("oleaut32.dll")] public static extern int SystemTimeToVariantTime(_SYSTEMTIME* p0, double* p1);
    [DllImport("user32.dll")] public static extern void* SetCursor(void* p0);

    public static void* pIni;
    public static void* pCurrentCat;
    public static HINSTANCE__* g_hInstResDLL;

    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CSimpleStringT* etc(ATL.CSimpleStringT* c, ATL.IAtlStringMgr* pStringMgr) {
        *((int*)c) = (int)((int)(AtlStringMgrGetNilString(pStringMgr)) + 16);
        return c;
    }
    /// <summary>
    /// A null source with a nonzero length throws an invalid-argument error; otherwise exactly
    /// nLength characters are copied and terminated.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CSimpleStringT* etc(ATL.CSimpleStringT* c, sbyte* pch, int nLength, ATL.IAtlStringMgr* pStringMgr) {
        if (pch == null && nLength != 0) {
            etf(-2147024809);
        }
        ATL.CStringData* i = AtlStringMgrAllocate(pStringMgr, nLength, 1);
        if (i == null) {
            ete();
        }
        *((int*)c) = (int)((int)i + 16);
        euy(c, nLength);
        memcpy((void*)(*(int*)c), (void*)pch, (uint)nLength);
        return c;
    }
    /// <summary>
    /// Shares the data by its reference count unless it is locked (count below 0); locked data
    /// is copied with its terminator.
    /// </summary>
    public static unsafe ATL.CStringData* etd(ATL.CStringData* pData) {
        if (*(int*)((int)pData + 12) >= 0) {
            *(int*)((int)pData + 12) += 1;
            return pData;
        }
        int k = *(int*)((int)pData + 4);
        ATL.CStringData* i = AtlStringMgrAllocate((ATL.IAtlStringMgr*)(*(int*)pData), k, 1);
        if (i == null) {
            ete();
        }
        *(int*)((int)i + 4) = k;
        memcpy((void*)((int)i + 16), (void*)((int)pData + 16), (uint)(k + 1));
        return i;
    }
    /// <summary>
    /// The last release returns the block to its string manager.
    /// </summary>
    public static unsafe void eth(ATL.CStringData* pData) {
        if ((*(int*)((int)pData + 12) -= 1) <= 0) {
            AtlStringMgrFree((ATL.IAtlStringMgr*)(*(int*)pData), pData);
        }
    }
    public static unsafe void euo(ATL.CSimpleStringT* c, sbyte* pszSrc, int nLength) {
        evk(c, pszSrc, nLength);
    }
    public static unsafe int eus(ushort* pszSrc) {
        return WideCharToMultiByte(euu(), 0, pszSrc, -1, null, 0, null, null) - 1;
    }
    public static unsafe int eus(ushort* pszSrc, int nLength) {
        return WideCharToMultiByte(euu(), 0, pszSrc, nLength, null, 0, null, null);
    }
    public static unsafe void euw(sbyte* pszDest, int nDestLength, ushort* pszSrc, int nSrcLength) {
        WideCharToMultiByte(euu(), 0, pszSrc, nSrcLength, pszDest, nDestLength, null, null);
    }
    /// <summary>
    /// An empty string stays as it is; a locked one is cut to length 0; otherwise the data is
    /// released and the shared empty string taken.
    /// </summary>
    public static unsafe void eux(ATL.CSimpleStringT* c) {
        ATL.CStringData* i = (ATL.CStringData*)((int)(*(int*)c) - 16);
        if (*(int*)((int)i + 4) == 0) {
            return;
        }
        if (*(int*)((int)i + 12) < 0) {
            euy(c, 0);
        } else {
            ATL.IAtlStringMgr* pStringMgr = (ATL.IAtlStringMgr*)(*(int*)i);
            eth(i);
            etc(c, pStringMgr);
        }
    }
    /// <summary>
    /// A length below 0 or above the capacity throws an invalid-argument error.
    /// </summary>
    public static unsafe void euy(ATL.CSimpleStringT* c, int nLength) {
        ATL.CStringData* i = (ATL.CStringData*)((int)(*(int*)c) - 16);
        if (nLength < 0 || nLength > *(int*)((int)i + 8)) {
            etf(-2147024809);
        }
        *(int*)((int)i + 4) = nLength;
        *(sbyte*)((int)(*(int*)c) + nLength) = 0;
    }
    /// <summary>
    /// Copies shared data into a block of its own with capacity nLength, keeping the length.
    /// </summary>
    public static unsafe void euz(ATL.CSimpleStringT* c, int nLength) {
        ATL.CStringData* i = (ATL.CStringData*)((int)(*(int*)c) - 16);
        int k = *(int*)((int)i + 4);
        ATL.CStringData* j = AtlStringMgrAllocate((ATL.IAtlStringMgr*)(*(int*)i), nLength, 1);
        if (j == null) {
            ete();
        }
        memcpy((void*)((int)j + 16), (void*)((int)i + 16), (uint)(((k < nLength) ? k : nLength) + 1));
        *(int*)((int)j + 4) = k;
        eth(i);
        *((int*)c) = (int)((int)j + 16);
    }
    public static unsafe void evh(ATL.CSimpleStringT* c, int nLength) {
        ATL.CStringData* i = (ATL.CStringData*)((int)(*(int*)c) - 16);
        if (*(int*)((int)i + 8) >= nLength || nLength <= 0) {
            ete();
        }
        ATL.CStringData* j = AtlStringMgrReallocate((ATL.IAtlStringMgr*)(*(int*)i), i, nLength, 1);
        if (j == null) {
            ete();
        }
        *((int*)c) = (int)((int)j + 16);
    }
    /// <summary>
    /// Assignment shares the source's data; locked data or another string manager copies it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.CSimpleStringT* evj(ATL.CSimpleStringT* c, ATL.CSimpleStringT* strSrc) {
        ATL.CStringData* i = (ATL.CStringData*)((int)(*(int*)strSrc) - 16);
        ATL.CStringData* j = (ATL.CStringData*)((int)(*(int*)c) - 16);
        if (i != j) {
            if (*(int*)((int)j + 12) < 0 || *(int*)i != *(int*)j) {
                evk(c, (sbyte*)(*(int*)strSrc), *(int*)((int)i + 4));
            } else {
                ATL.CStringData* k = etd(i);
                eth(j);
                *((int*)c) = (int)((int)k + 16);
            }
        }
        return c;
    }
    /// <summary>
    /// A source inside this string's own buffer is moved, not copied, so it may overlap.
    /// </summary>
    public static unsafe void evk(ATL.CSimpleStringT* c, sbyte* pszSrc, int nLength) {
        if (nLength == 0) {
            eux(c);
            return;
        }
        if (pszSrc == null) {
            etf(-2147024809);
        }
        int k = *(int*)((int)(*(int*)c) - 12);
        uint nOffset = (uint)((int)pszSrc - *(int*)c);
        sbyte* pszBuffer = evf(c, nLength);
        if (nOffset <= (uint)k) {
            memmove((void*)pszBuffer, (void*)((int)pszBuffer + (int)nOffset), (uint)nLength);
        } else {
            memcpy((void*)pszBuffer, (void*)pszSrc, (uint)nLength);
        }
        euy(c, nLength);
    }
    /// <summary>
    /// Walks id % 16 entries into the block; a missing or empty entry gives null.
    /// </summary>
    public static unsafe ATL.ATLSTRINGRESOURCEIMAGE* evp(HINSTANCE__* hInstance, HRSRC__* hResource, uint id) {
        void* hGlobal = LoadResource(hInstance, hResource);
        if (hGlobal == null) {
            return null;
        }
        ATL.ATLSTRINGRESOURCEIMAGE* pImage = (ATL.ATLSTRINGRESOURCEIMAGE*)LockResource(hGlobal);
        if (pImage == null) {
            return null;
        }
        int pImageEnd = (int)pImage + (int)SizeofResource(hInstance, hResource);
        uint iIndex = id & 15;
        while (iIndex > 0 && (int)pImage < pImageEnd) {
            pImage = (ATL.ATLSTRINGRESOURCEIMAGE*)((int)pImage + 2 + *(ushort*)pImage * 2);
            iIndex--;
        }
        if ((int)pImage >= pImageEnd || *(ushort*)pImage == 0) {
            return null;
        }
        return pImage;
    }
    public static unsafe void exq(CActQuickFileHeader* c) {
    }
    /// <summary>
    /// Left trim: the leading whitespace run is moved out with the terminator.
    /// </summary>
    public static unsafe ATL.CStringT* ezg(ATL.CStringT* c) {
        sbyte* psz = (sbyte*)(*(int*)c);
        while (_ismbcspace((uint)(*psz)) != 0) {
            psz = (sbyte*)(_mbsinc((byte*)psz));
        }
        if ((int)psz != *(int*)c) {
            int iFirst = (int)psz - *(int*)c;
            int k = *(int*)((int)(*(int*)c) - 12);
            sbyte* pszBuffer = evf((ATL.CSimpleStringT*)c, k);
            memmove((void*)pszBuffer, (void*)((int)pszBuffer + iFirst), (uint)(k - iFirst + 1));
            euy((ATL.CSimpleStringT*)c, k - iFirst);
        }
        return c;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public static unsafe ATL.COleDateTime* ezx(ATL.COleDateTime* c, long timeSrc) {
        _SYSTEMTIME st;
        double dt;
        if (ezz((ATL.CTime*)&timeSrc, &st) && SystemTimeToVariantTime(&st, &dt) != 0) {
            *(double*)c = dt;
            *(int*)((int)c + 8) = 0;
        } else {
            *(double*)c = 0.0;
            *(int*)((int)c + 8) = 1;
        }
        return c;
    }
    /// <summary>
    /// A file time is taken as UTC and stored as local time; a time that cannot be converted
    /// marks the date invalid.
    /// </summary>
    public static unsafe void ezy(ATL.COleDateTime* c, _FILETIME* filetimeSrc) {
        _FILETIME ftl;
        _SYSTEMTIME st;
        double dt;
        if (FileTimeToLocalFileTime(filetimeSrc, &ftl) != 0 && FileTimeToSystemTime(&ftl, &st) != 0 && SystemTimeToVariantTime(&st, &dt) != 0) {
            *(double*)c = dt;
            *(int*)((int)c + 8) = 0;
        } else {
            *(int*)((int)c + 8) = 1;
        }
    }
    /// <summary>
    /// Returns the new status: 0 when the parts form a valid date, 1 (invalid) otherwise.
    /// </summary>
    public static unsafe int fah(ATL.COleDateTime* c, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec) {
        _SYSTEMTIME st;
        double dt;
        ushort* p = (ushort*)&st;
        p[0] = (ushort)nYear;
        p[1] = (ushort)nMonth;
        p[2] = 0;
        p[3] = (ushort)nDay;
        p[4] = (ushort)nHour;
        p[5] = (ushort)nMin;
        p[6] = (ushort)nSec;
        p[7] = 0;
        if (SystemTimeToVariantTime(&st, &dt) != 0) {
            *(double*)c = dt;
            *(int*)((int)c + 8) = 0;
        } else {
            *(int*)((int)c + 8) = 1;
        }
        return *(int*)((int)c + 8);
    }
    public static void ful() {
    }
    /// <summary>
    /// Reads the entry from the app's profile (ini) file into the returned string.
    /// </summary>
    public static unsafe void fvx(ATL.CStringT* c, sbyte* section, sbyte* key, sbyte* dflt) {
        int pApp = *(int*)((int)AfxGetModuleState() + 4);
        etb(c);
        GetPrivateProfileStringA(section, key, dflt, evf((ATL.CSimpleStringT*)c, 4096), 4096U, (sbyte*)(*(int*)(pApp + 112)));
        fal((ATL.CSimpleStringT*)c, -1);
    }
    public static unsafe int fwa(sbyte* section, sbyte* key, sbyte* value) {
        int pApp = *(int*)((int)AfxGetModuleState() + 4);
        return WritePrivateProfileStringA(section, key, value, (sbyte*)(*(int*)(pApp + 112)));
    }
    /// <summary>
    /// Frees the profile name and leaves the module state without an app.
    /// </summary>
    public static unsafe void gmm(CWinApp* c) {
        free((void*)(*(int*)((int)c + 112)));
        *(int*)((int)c + 112) = 0;
        if (*(int*)((int)AfxGetModuleState() + 4) == (int)c) {
            *(int*)((int)AfxGetModuleState() + 4) = 0;
        }
    }
    public static unsafe int gmo(CWinApp* c) {
        return *(int*)((int)c + 60);
    }
    /// <summary>
    /// Grows a CStringArray's or CObArray's element block (data +4, size +8, capacity +12, grow-by
    /// +16) so that it holds nIndex, keeping the elements; returns the size it had.
    /// </summary>
    static unsafe int ArraySetSize(void* c, int nIndex) {
        int nSize = *(int*)((int)c + 8);
        if (nIndex >= nSize) {
            if (nIndex >= *(int*)((int)c + 12)) {
                int nGrowBy = *(int*)((int)c + 16);
                if (nGrowBy == 0) {
                    nGrowBy = (nSize / 8 < 4) ? 4 : ((nSize / 8 > 1024) ? 1024 : nSize / 8);
                }
                int nNewMax = (nIndex + 1 > *(int*)((int)c + 12) + nGrowBy) ? nIndex + 1 : *(int*)((int)c + 12) + nGrowBy;
                int pNewData = (int)@new((uint)(nNewMax * 4));
                memcpy((void*)pNewData, (void*)(*(int*)((int)c + 4)), (uint)(nSize * 4));
                delete((void*)(*(int*)((int)c + 4)));
                *(int*)((int)c + 4) = pNewData;
                *(int*)((int)c + 12) = nNewMax;
            }
            *(int*)((int)c + 8) = nIndex + 1;
        }
        return nSize;
    }
    /// <summary>
    /// Grows the array to nIndex + 1 when needed (new elements empty), then assigns.
    /// </summary>
    public static unsafe void gnk(CStringArray* c, int nIndex, ATL.CStringT* newElement) {
        for (int i = ArraySetSize(c, nIndex); i <= nIndex; i++) {
            etb((ATL.CStringT*)(*(int*)((int)c + 4) + i * 4));
        }
        eur((ATL.CStringT*)(*(int*)((int)c + 4) + nIndex * 4), newElement);
    }
    /// <summary>
    /// Releases every element, then the element block.
    /// </summary>
    public static unsafe void gnl(CStringArray* c) {
        for (int i = 0; i < *(int*)((int)c + 8); i++) {
            eti((ATL.CStringT*)(*(int*)((int)c + 4) + i * 4));
        }
        delete((void*)(*(int*)((int)c + 4)));
        *(int*)((int)c + 4) = 0;
        *(int*)((int)c + 8) = 0;
        *(int*)((int)c + 12) = 0;
    }
    public static unsafe void gnp(CObArray* c, int nIndex, CObject* newElement) {
        ArraySetSize(c, nIndex);
        *(int*)(*(int*)((int)c + 4) + nIndex * 4) = (int)newElement;
    }
    /// <summary>
    /// Ends one wait: when the count falls to 0 the cursor saved at the first wait comes back.
    /// </summary>
    public static unsafe void gnt(int pApp) {
        if ((*(int*)(pApp + 120) -= 1) <= 0) {
            *(int*)(pApp + 120) = 0;
            SetCursor((void*)(*(int*)(pApp + 124)));
        }
    }
    /// <summary>
    /// The value slot of key, added empty when the key is new.
    /// </summary>
    public static unsafe ATL.CStringT* goe(CMapStringToString* c, sbyte* key) {
        uint nHash = 0;
        for (sbyte* p = key; *p != 0; p++) {
            nHash = (nHash << 5) + nHash + (uint)(byte)(*p);
        }
        int nSize = *(int*)((int)c + 8);
        if (*(int*)((int)c + 4) == 0) {
            *(int*)((int)c + 4) = (int)@new((uint)(nSize * 4));
        }
        int* pBucket = (int*)(*(int*)((int)c + 4) + (int)(nHash % (uint)nSize) * 4);
        for (int pAssoc = *pBucket; pAssoc != 0; pAssoc = *(int*)pAssoc) {
            if (*(uint*)(pAssoc + 4) == nHash && eug((ATL.CStringT*)(pAssoc + 8), key)) {
                return (ATL.CStringT*)(pAssoc + 12);
            }
        }
        int pNew = (int)@new(16U);
        *(int*)pNew = *pBucket;
        *(uint*)(pNew + 4) = nHash;
        etz(etb((ATL.CStringT*)(pNew + 8)), key);
        etb((ATL.CStringT*)(pNew + 12));
        *pBucket = pNew;
        *(int*)((int)c + 12) += 1;
        return (ATL.CStringT*)(pNew + 12);
    }
    /// <summary>
    /// 1 when the path names an existing file that is not a directory.
    /// </summary>
    public static unsafe int SellazaIsFile(sbyte* pszFile) {
        uint dwAttr = GetFileAttributesA(pszFile);
        return (dwAttr != 0xFFFFFFFF && (dwAttr & 16) == 0) ? 1 : 0;
    }
    /// <summary>
    /// Compares the last write times: 1 when the second file is newer than the first, -1 when
    /// older, 0 when the same or either cannot be read.
    /// </summary>
    public static unsafe int SellazaCompareFileTime(ATL.CStringT* csFile1, ATL.CStringT* csFile2) {
        int* d1 = stackalloc int[9];
        int* d2 = stackalloc int[9];
        if (GetFileAttributesExA((sbyte*)(*(int*)csFile1), 0, d1) == 0 || GetFileAttributesExA((sbyte*)(*(int*)csFile2), 0, d2) == 0) {
            return 0;
        }
        return CompareFileTime((_FILETIME*)(d2 + 5), (_FILETIME*)(d1 + 5));
    }
}
