/*
 * Drives the sync bridge end to end: each test writes the same small pad file into a folder of its
 * own, logs on through Module.Initialize and then calls the exported functions with strings turned
 * into native character arrays by T. Sent data is read back field by field through GetNextField
 * and FreeField. Received data is checked by loading the pad file again with LINQ to XML and
 * looking at the changed entity elements. The two logs named at logon, sync.log and error.log, are
 * read back to check what the bridge wrote about each call. Each test calls Initialize first, and
 * the send and receive calls come after BeginSynchronization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// The sync bridge through Module's exported functions, called as the sync tool calls
// them, over a pad file of its own.
public unsafe class BridgeTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder and a fresh pad
    /// file from the constructor.
    /// </summary>
    readonly string dir = Mono.TempDir();
    string PadFile => Path.Combine(dir, "T.PAD");
    string Log => File.ReadAllText(Path.Combine(dir, "sync.log"));
    string ErrorLog => File.ReadAllText(Path.Combine(dir, "error.log"));

    /// <summary>
    /// The arrays come from Module and are not freed here, so they stay valid for the whole run.
    /// </summary>
    static sbyte* T(string s) => Module.SystemString_To_NewTCharArray(s);

    public BridgeTests()
    {
        // C1 and C2 belong to sync set S1 and C3 does not, so C3 is not sent. C1 is older than C2,
        // so a last sync time between their modified dates splits them. The preferences, including
        // the non-ASCII Zoë, feed the user-data test.
        File.WriteAllText(PadFile, @"<pad schema='7.0'>
<users><user id='U1' name='Chris' password='secret' contact='C1'>
  <preference name='Sound' value='true' /><preference name='Days' value='14' /><preference name='Rate' value='2.5' /><preference name='Name' value='Ann' /><preference name='Town' value='Zoë' />
</user></users>
<entities>
  <entity type='Contact' id='C1' modified='2026-01-01T00:00:00'><field name='FirstName' type='String'>Chris</field><field name='Phone' type='Phone'>555</field></entity>
  <entity type='Contact' id='C2' modified='2026-03-01T00:00:00'><field name='FirstName' type='String'>Pat</field></entity>
  <entity type='Contact' id='C3'><field name='FirstName' type='String'>Other</field></entity>
</entities>
<historyTypes><historyType id='1' name='Call Completed' /><historyType id='2' name='Meeting Held' /></historyTypes>
<syncSets><syncSet id='S1' user='U1'><member id='C1' /><member id='C2' /></syncSet></syncSets>
<devices><device id='D1' user='U1' syncSet='S1' /></devices>
</pad>");
    }

    /// <summary>
    /// The pad holds Chris and secret, so the default arguments chris and SECRET log on only
    /// because the bridge compares both without regard to case.
    /// </summary>
    bool Initialize(string password = "SECRET") =>
        Module.Initialize(T(PadFile), T("chris"), T(password), T(Path.Combine(dir, "sync.log")), T(Path.Combine(dir, "error.log")));

    static string Text(Func<IntPtr, bool> call)
    {
        // A 100-dot buffer is filled in place and read up to its terminator. A false return gives
        // null, so tests can assert that a call failed.
        sbyte* sz = T(new string('.', 100));
        return call((IntPtr)sz) ? new string(sz) : null;
    }

    static string LastError(out int kind)
    {
        // A lambda cannot use the out parameter, so the kind is written to a stack cell that the
        // lambda captures, and it is copied out afterwards.
        int* k = stackalloc int[1];
        string text = Text(sz => Module.GetLastACTError((sbyte*)sz, 300, k));
        kind = *k;
        return text;
    }

    /// <summary>
    /// Seconds, milliseconds and the day of week are left zero.
    /// </summary>
    static _SYSTEMTIME Time(DateTime d) => new _SYSTEMTIME { wYear = (ushort)d.Year, wMonth = (ushort)d.Month, wDay = (ushort)d.Day, wHour = (ushort)d.Hour, wMinute = (ushort)d.Minute };

    static SellazaAct7Field* Field(string name, int code, string value)
    {
        // The field is allocated with Module's new, so the pointer stays valid after this method
        // returns and can be passed to UpdateField.
        SellazaAct7Field* f = (SellazaAct7Field*)Module.@new((uint)sizeof(SellazaAct7Field));
        *f = new SellazaAct7Field { szName = T(name), eFieldType = code, szValue = T(value), szUniqueId = T("") };
        return f;
    }

    /// <summary>
    /// Gives entity kind, record id, field name, field type code and value, for example "3 C1 Phone
    /// 6 555" for the Phone field of contact C1.
    /// </summary>
    static string Describe(SellazaAct7Field* f) =>
        f->eEntityType + " " + new string(f->szUniqueId) + " " + new string(f->szName) + " " + f->eFieldType + " " + new string(f->szValue);

    List<string> SendAll()
    {
        var sent = new List<string>();
        SellazaAct7Field* f;
        // Each field is freed before the next call. FreeField must also null the caller's pointer,
        // which the second assertion checks.
        while (Module.GetNextField(&f))
        {
            sent.Add(Describe(f));
            Assert.True(Module.FreeField(&f));
            Assert.True(f == null);
        }
        return sent;
    }

    /// <summary>
    /// Returns null when no entity has the id, which is how the delete is checked.
    /// </summary>
    XElement Record(string id) => XDocument.Load(PadFile).Root.Element("entities").Elements().FirstOrDefault(e => (string)e.Attribute("id") == id);

    [Fact]
    public void InitializeLogsOnAndShutdownEndsTheSession()
    {
        // DllMain with reason 1 must return 1 before logon is tried.
        Module.DllEnsureInit();
        Assert.Equal(1, Module.DllMain(null, 1, null));
        // A wrong password fails and leaves IDOrPasswordError as the last error text.
        Assert.False(Initialize("wrong"));
        Assert.Contains("IDOrPasswordError", LastError(out _));
        Assert.True(Initialize());
        Assert.Equal("U1", Text(sz => Module.GetUserID((sbyte*)sz, 100)));
        Module.Shutdown();
        // After Shutdown no user is logged on, so GetUserID returns false and Text gives null.
        Assert.Null(Text(sz => Module.GetUserID((sbyte*)sz, 100)));
        Module.DllForceTerm();
        // DllForceTerm clears the kept error, leaving an empty text and kind 0.
        Assert.Equal("", LastError(out int kind));
        Assert.Equal(0, kind);
    }

    [Fact]
    public void SendGivesEveryFieldOfTheSyncSetsChangedRecords()
    {
        Assert.True(Initialize());
        // With no last sync time set, every field of each member of S1 is sent. The pad's String
        // and Phone types come out as codes 2 and 6, and Contact comes out as kind 3.
        Assert.True(Module.BeginSynchronization(T("S1")));
        bool sending;
        Assert.True(Module.GetSendMode(&sending) && sending);
        Assert.Equal(new[] { "3 C1 FirstName 2 Chris", "3 C1 Phone 6 555", "3 C2 FirstName 2 Pat" }, SendAll());
        Assert.True(Module.SendingIsDone());
        // Once SendingIsDone reports the end, GetSendMode reports sending as false.
        Assert.True(Module.GetSendMode(&sending) && !sending);
        Assert.True(Module.EndSynchronization());

        // Only what changed since the last sync time goes out; GetField reads the current record.
        Assert.True(Module.SetLastSyncTime(Time(new DateTime(2026, 2, 1))));
        // 2026-02-01 is after C1's modified date and before C2's, so only C2 is pending and
        // sending is not yet done.
        Assert.True(Module.BeginSynchronization(T("S1")));
        Assert.False(Module.SendingIsDone());
        SellazaAct7Field* f;
        Assert.True(Module.GetNextField(&f));
        // GetField finds the name regardless of case, and a field the record lacks gives null.
        Assert.Equal("3 C2 FirstName 2 Pat", Describe(Module.GetField(T("firstname"))));
        Assert.True(Module.GetField(T("Phone")) == null);
        Assert.False(Module.GetNextField(&f));
        Assert.True(Module.SendingIsDone());
    }

    [Fact]
    public void ReceivedRecordsAreAddedEditedAndDeleted()
    {
        Assert.True(Initialize());
        Assert.True(Module.BeginSynchronization(T("S1")));
        // A receive is AddEntity or EditEntity, then one UpdateField per field, then UpdateEntity,
        // which writes the record to the pad.
        Assert.True(Module.AddEntity(3));
        Assert.True(Module.UpdateField(Field("FirstName", 2, "Robin")));
        // Field type code 8 is stored with the pad type Date.
        Assert.True(Module.UpdateField(Field("Birthday", 8, "2000-01-02")));
        Assert.True(Module.UpdateEntity());
        // After UpdateEntity the new record stays current, so GetField gives the id the bridge
        // chose for it.
        string id = new string(Module.GetField(T("FirstName"))->szUniqueId);
        Assert.Equal("Robin", (string)Record(id).Element("field"));
        Assert.Equal("Date", (string)Record(id).Elements().Last().Attribute("type"));

        Assert.True(Module.EditEntity(3, T("C1")));
        Assert.True(Module.UpdateField(Field("FirstName", 2, "Kris")));
        Assert.True(Module.UpdateEntity());
        Assert.Equal("Kris", (string)Record("C1").Element("field"));
        // Only the field that was sent changes; the Phone element is kept as it was.
        Assert.Equal("555", (string)Record("C1").Elements().Last());

        Assert.True(Module.DeleteEntity(3, T("C2")));
        Assert.Null(Record("C2"));

        // A failed receive drops the record: nothing is saved, and the error log tells why.
        Assert.True(Module.EditEntity(3, T("C1")));
        Assert.True(Module.UpdateField(Field("FirstName", 2, "Lost")));
        Assert.True(Module.FailEntityReceive(7));
        Assert.False(Module.UpdateEntity());
        Assert.Equal("Kris", (string)Record("C1").Element("field"));
        Assert.Contains("Record C1 of kind 3 not received: failure 7", ErrorLog);

        // A failed start leaves no record current, so the calls after it change nothing.
        Assert.True(Module.EditEntity(3, T("C1")));
        // Kind 7 is refused even though C1 exists as a Contact.
        Assert.False(Module.EditEntity(7, T("C1")));
        Assert.False(Module.UpdateField(Field("FirstName", 2, "Wrong")));
        Assert.True(Module.AddEntity(3));
        // The same holds for a new record: a good AddEntity(3) is undone by the failed
        // AddEntity(10).
        Assert.False(Module.AddEntity(10));
        Assert.False(Module.UpdateEntity());
        Assert.Equal("Kris", (string)Record("C1").Element("field"));

        // The new record joined the sync set and goes out with the next send.
        Assert.True(Module.BeginSynchronization(T("S1")));
        // Contains is used because C1 is sent as well.
        Assert.Contains("3 " + id + " FirstName 2 Robin", SendAll());
    }

    [Fact]
    public void CloseKeepsTheSyncTimeAndTheDeviceFlag()
    {
        Assert.True(Initialize());
        // No last sync time is set yet, so the database counts as changed.
        Assert.True(Module.HasDatabaseChanged());
        // A sync time a minute ahead is later than every modified date, so nothing counts as
        // changed. With 2026-02-01, C2's March date counts again.
        Assert.True(Module.SetLastSyncTime(Time(DateTime.Now.AddMinutes(1))));
        Assert.False(Module.HasDatabaseChanged());
        Assert.True(Module.SetLastSyncTime(Time(new DateTime(2026, 2, 1))));
        Assert.True(Module.HasDatabaseChanged());
        Assert.True(Module.BeginSynchronization(T("S1")));
        Assert.True(Module.SetDOH(true));
        // SetDOH writes the flag at once, as the device's doh attribute, before
        // EndSynchronization.
        Assert.Equal("true", (string)XDocument.Load(PadFile).Root.Element("devices").Element("device").Attribute("doh"));
        Assert.True(Module.EndSynchronization());
        // RecreateSyncDevice logs on again, so GetMyRecordID still gives C1. Once the password in
        // the file changes, the kept password no longer matches and the call fails.
        Assert.True(Module.RecreateSyncDevice());
        Assert.Equal("C1", Text(sz => Module.GetMyRecordID((sbyte*)sz, 100)));
        File.WriteAllText(PadFile, File.ReadAllText(PadFile).Replace("secret", "changed"));
        Assert.False(Module.RecreateSyncDevice());
    }

    [Fact]
    public void UserDataComesFromTheLoggedOnUser()
    {
        Assert.True(Initialize());
        Assert.Equal("U1", Text(sz => Module.GetUserID((sbyte*)sz, 100)));
        Assert.Equal("C1", Text(sz => Module.GetMyRecordID((sbyte*)sz, 100)));
        bool b; int i; double d;
        // Preference names match regardless of case, so "sound" finds Sound.
        Assert.True(Module.GetUserPreferenceBool(T("sound"), &b) && b);
        Assert.True(Module.GetUserPreferenceInt(T("Days"), &i) && i == 14);
        Assert.True(Module.GetUserPreferenceDouble(T("Rate"), &d) && d == 2.5);
        Assert.Equal("Ann", Text(sz => Module.GetUserPreferenceString(T("Name"), (sbyte*)sz, 100)));
        // A short buffer gets the whole characters that fit, and the terminator.
        Assert.Equal("U", Text(sz => Module.GetUserID((sbyte*)sz, 2)));
        // The test expects Zoë not to fit in four bytes together with its terminator, so ë is
        // dropped whole rather than cut.
        Assert.Equal("Zo", Text(sz => Module.GetUserPreferenceString(T("Town"), (sbyte*)sz, 4)));
        // A missing preference succeeds with 0 rather than failing.
        Assert.True(Module.GetUserPreferenceInt(T("None"), &i) && i == 0);
        // History types come as id=name pairs joined by bars, in pad order.
        Assert.Equal("1=Call Completed|2=Meeting Held", Text(sz => Module.GetHistoryTypes((sbyte*)sz, 100)));
    }

    [Fact]
    public void ACrmFailureIsKeptAndLogged()
    {
        Assert.True(Initialize());
        Module.ClearLastACTError();
        // A missing record fails with kind 1, and the message is kept as the last error. error.log
        // gets the call with the message, while sync.log gets the call line itself.
        Assert.False(Module.EditEntity(3, T("C9")));
        Assert.Equal("The database holds no Contact record C9", LastError(out int kind));
        Assert.Equal(1, kind);
        Assert.Contains("EditEntity 3 C9: The database holds no Contact record C9", ErrorLog);
        Assert.Contains("EditEntity 3 C9\n", Log);
        int i;
        // Reading Ann as an int fails with a format message and kind 2; the return value is
        // ignored here.
        Module.GetUserPreferenceInt(T("Name"), &i);
        Assert.Contains("format", LastError(out kind));
        Assert.Equal(2, kind);
        // Clearing resets the kind to 0 but, as the assertions show, keeps the text.
        Assert.True(Module.ClearLastACTError());
        Assert.Contains("format", LastError(out kind));
        Assert.Equal(0, kind);
    }

    [Fact]
    public void CheckExpirationDateReportsExpired()
    {
        Assert.True(Initialize());
        // Expiry is reported both through the return value and through a log line.
        Assert.False(Module.CheckExpirationDate());
        Assert.Contains("CheckExpirationDate: expired", Log);
    }

    [Fact]
    public void SynchronizeTestReportsInTheLog()
    {
        Assert.True(Initialize());
        Assert.True(Module.SynchronizeTest());
        // The log lists recent databases, and this pad must be among them.
        Assert.Contains("SynchronizeTest: passed; recent databases: ", Log);
        Assert.Contains(PadFile, Log);
    }
}
