// Does the sync tool's part, and no more: one sync of a working copy of SAMPLE.PAD through the
// library's exported functions. Every record of sync set S1 is sent, then one new contact, one
// edited contact and one deletion are received. Around the sync it uses a few of the library's
// native helpers, one dialog, one automation wrapper and one device call, as the sync tool does.
using System;
using System.IO;
using System.Runtime.InteropServices;

unsafe static class SyncExample
{
    const int Contact = 3;     // the tool's kind for a contact (ToActType)
    const int TextField = 2;   // the tool's code for a text field (SellazaFieldType)

    // The windows, automation objects and remote-API session the sync tool itself makes.
    [DllImport("libwin32stub.so")] static extern HWND__* CreateWindowExA(uint ex, sbyte* cls, sbyte* title, uint style, int x, int y, int cx, int cy, HWND__* parent, void* menu, void* inst, void* param);
    [DllImport("libwin32stub.so")] static extern int CoCreateInstance(void* clsid, void* outer, uint ctx, void* iid, void** disp);
    [DllImport("libwin32stub.so")] static extern int CeRapiInit();

    static sbyte* Text(string s) => Module.SystemString_To_NewTCharArray(s);

    static ATL.CStringT* CString(string s) => Module.etz(Module.etb((ATL.CStringT*)Module.@new(4)), Text(s));

    static string Read(sbyte* sz) => new string(sz);

    static SellazaAct7Field* NewField(string name, string value)
    {
        SellazaAct7Field* pField = (SellazaAct7Field*)Module.@new((uint)sizeof(SellazaAct7Field));
        pField->eEntityType = Contact;
        pField->szUniqueId = Text("");
        pField->szName = Text(name);
        pField->eFieldType = TextField;
        pField->szValue = Text(value);
        return pField;
    }

    static void Receive(string name, string value)
    {
        SellazaAct7Field* pField = NewField(name, value);
        Module.UpdateField(pField);
        Module.FreeField(&pField);
    }

    static int Main()
    {
        string pad = Path.GetFullPath("SYNC.PAD");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SAMPLE.PAD"), pad, true);
        Module.DllEnsureInit();
        bool ok = Module.Initialize(Text(pad), Text("Chris"), Text("secret"), Text("sync.log"), Text("error.log"));
        Console.WriteLine("Initialize " + pad + ": " + ok);
        if (!ok)
            return 1;

        Console.WriteLine("BeginSynchronization S1: " + Module.BeginSynchronization(Text("S1")));
        SellazaAct7Field* pField;
        while (Module.GetNextField(&pField))
        {
            Console.WriteLine("  sent: kind " + pField->eEntityType + ", record " + Read(pField->szUniqueId) + ", "
                + Read(pField->szName) + " (code " + pField->eFieldType + ") = " + Read(pField->szValue));
            Module.FreeField(&pField);
        }
        bool bSending;
        Module.GetSendMode(&bSending);
        Console.WriteLine("SendingIsDone: " + Module.SendingIsDone() + ", GetSendMode: " + bSending);

        Module.AddEntity(Contact);
        Receive("FirstName", "Robin");
        Console.WriteLine("new contact saved: " + Module.UpdateEntity());
        pField = Module.GetField(Text("FirstName"));
        Console.WriteLine("  its ID: " + Read(pField->szUniqueId));
        Module.FreeField(&pField);

        Module.EditEntity(Contact, Text("C2"));
        Receive("FirstName", "Patricia");
        Console.WriteLine("contact C2 edited: " + Module.UpdateEntity());
        Console.WriteLine("contact C3 deleted: " + Module.DeleteEntity(Contact, Text("C3")));

        Console.WriteLine("EndSynchronization: " + Module.EndSynchronization());

        ATL.CStringT* csPad = Module.SellazaAllTrim(CString("  " + pad + " \r\n"));
        Console.WriteLine("pad exists: " + Module.SellazaFileExists(csPad) + ", CRC of its path: " + Module.SellazaCrc(Text(pad)));

        // The log view shows the sync log in its edit control.
        byte* pLogView = (byte*)Module.@new(124);
        HWND__* hDlg = CreateWindowExA(0, Text("#32770"), Text("Log"), 0x10000000, 0, 0, 300, 200, null, null, null, pLogView);
        CreateWindowExA(0, Text("Edit"), Text(""), 0x50000000, 0, 0, 300, 200, hDlg, (void*)1528, null, null);
        *(ATL.CStringT*)(pLogView + 112) = *CString(File.ReadAllText("sync.log"));
        Module.LogViewShowText((LogView*)pLogView);
        Console.WriteLine("log view lines: " + Module.EditGetLineCount((CEdit*)Module.GetDlgItem((CWnd*)pLogView, 1528)));

        // A mail item driven through its automation wrapper, then released.
        IEmail* pEmail = (IEmail*)Module.@new(8);
        Module.evx(pEmail);
        void* pDisp;
        CoCreateInstance(null, null, 4, null, &pDisp);
        *(int*)pEmail = (int)pDisp;
        Module.esr(pEmail);
        Module.ewl(pEmail);

        // A program started on the handheld, then the remote API session ended.
        CeRapiInit();
        _PROCESS_INFORMATION pi;
        fixed (char* pFile = "\\Windows\\sync.exe", pCmdLine = "-start")
            Console.WriteLine("started on the device: " + Module.ges((ushort*)pFile, (ushort*)pCmdLine, &pi));
        Module.gev();
        Module.Shutdown();
        Module.DllForceTerm();
        return 0;
    }
}
