using System.Runtime.InteropServices;

// The native helpers' structs, as the 32-bit library laid them out: pointers are 4 bytes, and
// each size covers the offsets the functions read and write.
namespace ATL
{
    /// <summary>CString: the 32-bit address of its characters, 16 bytes after a CStringData.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CStringT { }
    /// <summary>The base of CString: the same 4 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleStringT { }
    /// <summary>+0 string manager, +4 length, +8 capacity, +12 reference count (negative: locked).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CStringData { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IAtlStringMgr { }
    /// <summary>A string table entry: a 16-bit character count, then the UTF-16 characters.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 2)] internal struct ATLSTRINGRESOURCEIMAGE { }
    /// <summary>+0 the OLE date (days since 1899-12-30), +8 status: 0 valid, 1 invalid, 2 null.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct COleDateTime { }
    /// <summary>A 64-bit time_t.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CTime { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CComBSTR { }
    /// <summary>+0 the buffer in use, +4 128 bytes of inline storage.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 132)] internal struct CTempBuffer { }
}

/// <summary>+4 current app, +8 instance handle, +12 resource handle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct AFX_MODULE_STATE { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CObject { }
internal struct CArchive { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CHardAbortException { }
/// <summary>CStringArray, CObArray and CWordArray: +4 data, +8 count, +12 capacity, +16 grow-by.</summary>
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CStringArray { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CObArray { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CWordArray { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct SellazaSortedStringArray { }
/// <summary>+4 head node, +8 tail node, +12 count.</summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CPtrList
{
    /// <summary>+0 next, +4 previous, +8 data.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CNode { }
}
internal struct __POSITION { }
/// <summary>+4 hash table, +8 table size, +12 count. Each association: +0 next, +4 hash, +8 key, +12 value.</summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CMapStringToString { }
/// <summary>
/// +28 main window, +60 the current message's wParam (the exit code), +112 profile (ini) file
/// name, +120 wait cursor count, +124 cursor to restore.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 192)] internal struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 192)] internal struct CBradaVexApp { }
/// <summary>+116 the record count.</summary>
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CActQuickFileHeader { }
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CActQuickActivity { }
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CActQuickGroup { }
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CActQuickGroupRel { }
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct CActQuickLinkRel { }
/// <summary>+4 the group file.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CActQuickFiles { }
[StructLayout(LayoutKind.Sequential, Size = 280)] internal struct SellazaLanguage { }
internal struct _FILETIME { public uint dwLowDateTime, dwHighDateTime; }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }
/// <summary>The Windows struct tm: nine ints, seconds first.</summary>
[StructLayout(LayoutKind.Sequential, Size = 36)] internal struct tm { }
