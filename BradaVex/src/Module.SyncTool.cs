/*
 * Wraps native Win32, C runtime and MFC entry points, declared through P/Invoke, in static helpers
 * for a dialog-based tool, with every object reached as a raw pointer and fields read at fixed
 * byte offsets that assume 4-byte pointers. The pause loops call SellazaPeek between short sleeps
 * so the interface keeps responding while waiting. The file helpers pass the character buffer
 * stored at the start of each CStringT. The dialog handlers share global flags: both cancel
 * handlers set SellazaAbortProcess, and the status box's show and destroy handlers set and clear
 * SellazaFocusWindow.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

unsafe partial class Module{
[DllImport("user32.dll")] public static extern int SendMessageA(HWND__* p0, uint p1, uint p2, int p3);
[DllImport("msvcrt.dll")] public static extern void free(void* p0);
[DllImport("msvcrt.dll")] public static extern void* malloc(uint p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern AFX_MODULE_STATE* AfxGetModuleState();
[DllImport("msvcrt.dll")] public static extern int _mbsicmp(byte* p0, byte* p1);
[DllImport("kernel32.dll")] public static extern int CopyFileA(sbyte* p0, sbyte* p1, int p2);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern int GdiObjectAttach(CGdiObject* p0, void* p1);
[DllImport("msvcrt.dll"), SuppressUnmanagedCodeSecurity] public static extern int clock();
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern CWnd* GetDlgItem(CWnd* p0, int p1);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void SetWindowText(CWnd* p0, sbyte* p1);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern int DestroyWindow(CWnd* p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void WordArraySetAtGrow(CWordArray* p0, int p1, ushort p2);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern int DefaultWindowProc(CWnd* p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void DialogOnCancel(CDialog* p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void DDX_Text(CDataExchange* p0, int p1, ATL.CStringT* p2);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void DialogOnOk(CDialog* p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void DDX_Control(CDataExchange* p0, int p1, CWnd* p2);
[DllImport("gdi32.dll")] public static extern HFONT__* CreateFontA(int p0, int p1, int p2, int p3, int p4, uint p5, uint p6, uint p7, uint p8, uint p9, uint p10, uint p11, uint p12, sbyte* p13);
[DllImport("user32.dll")] public static extern int DestroyIcon(HICON__* p0);
[DllImport("user32.dll")] public static extern HICON__* LoadIconA(HINSTANCE__* p0, sbyte* p1);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void WindowOnDestroy(CWnd* p0);
[DllImport("mfc.dll"), SuppressUnmanagedCodeSecurity] public static extern void DDV_MaxChars(CDataExchange* p0, ATL.CStringT* p1, int p2);

/// <summary>
/// Adding 65535 to a ushort wraps around and so subtracts one. The first subtraction happens before
/// the loop, so with 3 the body runs twice, sleeping about 20 ms in all, and with 1 it does not
/// run.
/// </summary>
public static void SellazaMicroPause(ushort hundredths)
{
if (hundredths > 0) {
hundredths += 65535;
if (hundredths > 0) {
do {
SellazaPeek();
Sleep(10);
SellazaPeek();
} while ((hundredths += 65535) > 0);
}
}
}

public static void SellazaPause(ushort seconds)
{
// The deadline is computed in clock ticks, with seconds scaled by 1000; zero seconds skips the
// loop.
var deadline = clock() + (seconds * 1000);
if (deadline > clock()) {
do {
SellazaPeek();
Sleep(10);
} while (deadline > clock());
}
}

public static int SellazaIsEval(ushort wVersion)
{
// Only versions 1, 10, 14 and 15 return 1; every other value returns 0.
switch (wVersion)
{
case 1:
case 10:
case 14:
case 15:
return 1;
default:
return 0;
}
}

public static HWND__* SellazaMainWnd(){ 
if (AfxGetMainWnd() != null) {
// Offset 28 is read as the window handle, the same offset EditGetLineCount passes to SendMessageA.
return (HWND__*)*(int*)((byte*)AfxGetMainWnd() + 28);
}
return ((HWND__*)0);
}

public static int SellazaFileExists(ATL.CStringT* csFileName){
// The first field of a CStringT is read as its character buffer and passed on directly.
return SellazaIsFile((sbyte*)*(int*)csFileName);
}

public static int CompareNoCase(ATL.CStringT* pstr1, ATL.CStringT* pstr2){
return _mbsicmp((byte*)*(int*)pstr1, (byte*)*(int*)pstr2);
}

[return: MarshalAs(UnmanagedType.U1)]
public static bool SellazaCopyFile(ATL.CStringT* csSource, ATL.CStringT* csDest, [MarshalAs(UnmanagedType.U1)] bool bCopyIfNewer, [MarshalAs(UnmanagedType.U1)] bool bAlwaysCopy)
{
if (SellazaIsFile((sbyte*)*(int*)csSource) == 0) {
return false;
}
// With bAlwaysCopy or without bCopyIfNewer, a missing destination still forces a copy; with
// neither flag, the copy happens only when the destination is missing.
var bCopy = bAlwaysCopy;
if (!bAlwaysCopy && bCopyIfNewer) {
if (SellazaIsFile((sbyte*)*(int*)csDest)!= 0) {
// When the destination exists, the copy happens only if SellazaCompareFileTime returns exactly 1
// for (destination, source).
bCopy = SellazaCompareFileTime(csDest, csSource) == 1;
}
else {
bCopy = true;
}
}
else if (SellazaIsFile((sbyte*)*(int*)csDest) == 0) {
bCopy = true;
}
var flag = false;
if (bCopy==true) {
// A final argument of 0 lets CopyFileA overwrite an existing destination.
flag = CopyFileA((sbyte*)*(int*)csSource, (sbyte*)*(int*)csDest, 0) != 0;
};
return flag;
}

public static int SellazaUsingDriver(ushort wDriver, int* pbIsHH)
{
// The ini record is checked before the current category, so a match in both reports 1 through
// pbIsHH. When neither matches, pbIsHH is left unchanged.
if (pIni != null && *(ushort*)((byte*)pIni + 94) == wDriver) {
if (pbIsHH != null) {
*pbIsHH = 1;
}
return 1;
}
if (pCurrentCat != null && *(ushort*)((byte*)pCurrentCat + 32) == wDriver) {
if (pbIsHH != null) {
*pbIsHH = 0;
}
    return 1;
}
        return 0;
}

public static int WordArrayAdd(CWordArray* c, ushort newElement){
// Offset 8 holds the element count, so the new element lands at that index. With 3 elements, it is
// stored at index 3 and 3 is returned.
var num = *(int*)((byte*)c + 8);
WordArraySetAtGrow(c, *(int*)((byte*)c + 8), newElement);
return num;
}

public static void SelectPartnershipDoDataExchange(CDlgActLinkSelectPartnership* c, CDataExchange* pDX){
}

public static int FontCreateFont(CFont* c, int nHeight, int nWidth, int nEscapement, int nOrientation, int nWeight, byte bItalic, byte bUnderline, byte cStrikeOut, byte nCharSet, byte nOutPrecision, byte nClipPrecision, byte nQuality, byte nPitchAndFamily, sbyte* lpszFacename){
// The new font handle is attached to the CFont, and the result of the attach call is returned.
return GdiObjectAttach((CGdiObject*)c, (void*)CreateFontA(nHeight, nWidth, nEscapement, nOrientation, nWeight, bItalic, bUnderline, cStrikeOut, nCharSet, nOutPrecision, nClipPrecision, nQuality, nPitchAndFamily, lpszFacename));
}

public static void DelayBoxDoDataExchange(DlgDelayBox* c, CDataExchange* pDX){
}

public static void DownloadStatBoxDoDataExchange(DlgDLStatBox* c, CDataExchange* pDX){
DDX_Text(pDX, 1313, (ATL.CStringT*)((byte*)c + 124));
DDX_Text(pDX, 1312, (ATL.CStringT*)((byte*)c + 128));
}

public static void DownloadStatBoxOnCancel(DlgDLStatBox* c){
SellazaAbortProcess = 1;
// The abort flag is set before the base cancel closes the dialog.
etv(1);
DialogOnCancel((CDialog*)c);
}

public static int DownloadStatBoxDestroyWindow(DlgDLStatBox* c){
// Each icon handle is zeroed after it is destroyed, so the object keeps no handle to a destroyed
// icon.
DestroyIcon((HICON__*)*(int*)((byte*)c + 144));
*(int*)((byte*)c + 144) = 0;
DestroyIcon((HICON__*)*(int*)((byte*)c + 148));
*(int*)((byte*)c + 148) = 0;
return DestroyWindow((CWnd*)c);
}

public static HDC__* DcGetSafeHdc(CDC* c){
int num;
// A null DC yields a null handle instead of dereferencing.
if (c == null) {
num = 0;
}
else {
num = *(int*)((byte*)c + 4);
};
return (HDC__*)num;
}

public static HICON__* AppLoadIcon(CWinApp* c, uint nIDResource){
// The resource ID is truncated to 16 bits and passed as a pointer value, the integer-resource form
// LoadIconA accepts. IDs above 65535 lose their upper bits.
return LoadIconA((HINSTANCE__*)*(int*)((byte*)AfxGetModuleState() + 12), (sbyte*)((ushort)nIDResource));
}

public static void ErrorDialogDestructor(DlgError* c){
fub((SellazaDialog*)c);
}

public static void LogViewDoDataExchange(LogView* c, CDataExchange* pDX){
*(int*)((byte*)c + 120) = 0;
}

public static void LogViewOnOk(LogView* c){
// The enabled flag is cleared before the dialog closes.
bSellazaLogViewEnabled = 0;
DialogOnOk((CDialog*)c);
}

public static void LogViewShowText(LogView* c){
SetWindowText(GetDlgItem((CWnd*)c, 1528), (sbyte*)*(int*)((byte*)c + 112));
}

public static int EditGetLineCount(CEdit* c){
// Message 186 is EM_GETLINECOUNT, sent to the edit control's handle at offset 28.
return SendMessageA((HWND__*)*(int*)((byte*)c + 28), 186, 0, 0);
}

public static void TempBufferDestructor(ATL.CTempBuffer* c){
// Heap memory is freed only when the pointer no longer refers to the inline storage at offset 4.
if ((byte*)*(int*)c != ((byte*)c + 4)) {
TempBufferFreeHeap(c);
}
}

public static sbyte* TempBufferAllocate(ATL.CTempBuffer* c, uint nBytes){
// Requests of up to 128 bytes use the inline storage, and larger requests go to the heap.
if (nBytes <= 128) {
*(int*)c = (int)((byte*)c + 4);
}
else {
TempBufferAllocateHeap(c, nBytes);
}
return (sbyte*)*(int*)c;
}

public static void TempBufferFreeHeap(ATL.CTempBuffer* c){
free((void*)*(int*)c);
}

public static void TempBufferAllocateHeap(ATL.CTempBuffer* c, uint nBytes){
var pBuffer = (sbyte*)malloc(nBytes);
if (pBuffer == null) {
// When malloc fails, etf is called with a fixed code, and the pointer is stored after that call.
etf(-2147024882);
}
*(int*)c = (int)pBuffer;
}

public static void StatBoxDoDataExchange(StatBox* c, CDataExchange* pDX){
DDX_Control(pDX, 1049, (CWnd*)((byte*)c + 124));
var csStatus = (ATL.CStringT*)((byte*)c + 204);
DDX_Text(pDX, 1048, csStatus);
// The status text is bound to control 1048 and limited to 80 characters.
DDV_MaxChars(pDX, csStatus, 80);
}

public static int StatBoxOnNcActivate(StatBox* c, int bActive){
// Returns 1 whatever bActive is, without calling the default handler.
return 1;
}

public static void StatBoxOnCancel(StatBox* c){
// Only the abort flag is set; the box is not closed here.
SellazaAbortProcess = 1;
}

public static void StatBoxOnDestroy(StatBox* c){
SellazaFocusWindow = 0;
WindowOnDestroy((CWnd*)c);
}

public static void StatBoxOnShowWindow(StatBox* c, int bShow, uint nStatus){
// In silent mode, default processing is skipped and SellazaFocusWindow is not set.
if (bSellazaSilentMode == 0) {
DefaultWindowProc((CWnd*)c);
SellazaFocusWindow = *(int*)((byte*)c + 28);
}
}

public static void StatBoxDestructor(StatBox* c){
fub((SellazaDialog*)c);
}
}
