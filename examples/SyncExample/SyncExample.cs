// Does the sync tool's part, and no more: one sync of a working copy of SAMPLE.PAD through the
// library's exported functions. Every record of sync set S1 is sent, then one new contact, one
// edited contact and one deletion are received.
using System;
using System.IO;

unsafe static class SyncExample
{
    const int Contact = 3;     // the tool's kind for a contact (ToActType)
    const int TextField = 2;   // the tool's code for a text field (SellazaFieldType)

    static sbyte* Text(string s) => Module.SystemString_To_NewTCharArray(s);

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
        Module.Shutdown();
        Module.DllForceTerm();
        return 0;
    }
}
