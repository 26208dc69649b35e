using System.Runtime.InteropServices;

// The native helpers' window, dialog, control, GDI and automation structs, as the 32-bit library laid them
// out: pointers and handles are 4 bytes, and each size covers the offsets the functions use.

// Handles: opaque, only passed on.
internal struct HWND__ { }
internal struct HDC__ { }
internal struct HFONT__ { }
internal struct HBRUSH__ { }
internal struct HGDIOBJ__ { }
internal struct HICON__ { }
internal struct HMENU__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HRSRC__ { }

/// <summary>CWnd: +28 the window handle (m_hWnd).</summary>
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CWnd { }
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CEdit { }
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CListBox { }
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CComboBox { }
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CTabCtrl { }
/// <summary>CDialog: a CWnd; a dialog's own members start at +112.</summary>
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct CPropertySheet { }
/// <summary>+112 the background bitmap (a CBitmap), +120 its resource ID.</summary>
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct SellazaDialog { }
/// <summary>+124 the progress control (a CWnd), +204 the status text (a CString).</summary>
[StructLayout(LayoutKind.Sequential, Size = 208)] internal struct StatBox { }
/// <summary>+124 and +128 the two status texts (CStrings), +144 and +148 two icons.</summary>
[StructLayout(LayoutKind.Sequential, Size = 152)] internal struct DlgDLStatBox { }
/// <summary>+112 the text shown (a CString), +120 a flag the data exchange clears.</summary>
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct LogView { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct DlgError { }
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct DlgDelayBox { }
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct CDlgActLinkSelectPartnership { }
/// <summary>+116 the selected list entry (a CString).</summary>
[StructLayout(LayoutKind.Sequential, Size = 120)] internal struct ClistDlg { }
/// <summary>+0 saving (nonzero) or loading, +4 the dialog, +8 last control's ID, +12 it is an edit.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDataExchange { }

/// <summary>CGdiObject and CMenu: +4 the handle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CGdiObject { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CFont { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CBitmap { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CBrush { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CMenu { }
/// <summary>CDC: +4 the output DC, +8 the attribute DC.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDC { }
internal struct tagRECT { public int left, top, right, bottom; }
/// <summary>MSG: hwnd, message, wParam, lParam, time, point.</summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagMSG { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CWaitCursor { }

/// <summary>COleDispatchDriver: +0 the IDispatch, +4 release it when done.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct COleDispatchDriver { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IDatabase { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IContact { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IActivity { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IEmail { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct INoteHistory { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IRelations { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _DAppointmentItem { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _DContactItem { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _DMailItem { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _DNoteItem { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _DTaskItem { }
/// <summary>VARIANT: +0 the type, +8 the value.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagVARIANT { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct COleVariant { }
/// <summary>DISPPARAMS: +0 arguments, +4 named IDs, +8 count, +12 named count.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagDISPPARAMS { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct tagEXCEPINFO { }

/// <summary>PROCESS_INFORMATION: process and thread handles, then their IDs.</summary>
internal struct _PROCESS_INFORMATION { public uint hProcess, hThread, dwProcessId, dwThreadId; }
[StructLayout(LayoutKind.Sequential, Size = 68)] internal struct _STARTUPINFOW { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _SECURITY_ATTRIBUTES { }
/// <summary>RAPIINIT: +0 its size, +4 the init event, +8 the init result.</summary>
internal struct _RAPIINIT { public uint cbSize, heRapiInit; public int hrRapiInit; }
