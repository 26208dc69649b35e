/*
 * Runs InstallHelper.exe under mono the way the installer does, in a test folder that serves as
 * both working directory and HOME. What it prints is compared with the program's own resource
 * strings from InstallHelperCommon. Pads are written by WritePad with one user and a chosen number
 * of contacts. The tests read them back with LINQ to XML, together with the handheld configuration
 * file that the default-syncset task writes under PALM/CHRIS. Logon-verify runs also feed the
 * most-recently-used pad list that later tasks read. The last test calls PalmUserData directly
 * over a users file and a syncprefs file in the folder named by USERDATA_ROOT.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using InstallHelper;
using Xunit;

// InstallHelper.exe as the installer runs it (upper-cased arguments, relative paths),
// over pad files made here, and PalmUserData over the UserData.dll stand-in.
public class InstallHelperTests
{
    const string Admin = "role=\"Administrator\" canSync=\"true\"";

    /// <summary>
    /// Expected texts come from the program's own string table rather than being written out here.
    /// </summary>
    static string Text(string name) => InstallHelperCommon.GetString(name);

    // A working folder of its own (also the HOME whose Mono registry holds the MRU list), with the
    // handheld user's folder PALM/CHRIS and a pad DATA/<name>.
    static string NewDir()
    {
        string dir = Mono.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "DATA"));
        Directory.CreateDirectory(Path.Combine(dir, "PALM", "CHRIS"));
        return dir;
    }

    static string WritePad(string dir, string name = "DEMO.PAD", string user = Admin, string pad = "schema=\"7.0\"", int contacts = 3, string sets = "")
    {
        // The file holds Secret while the runs pass SECRET or secret, so password checks must
        // ignore case.
        StringBuilder xml = new StringBuilder("<pad " + pad + "><users><user id=\"U1\" name=\"Chris\" password=\"Secret\" " + user + " /></users><entities>");
        for (int i = 0; i < contacts; i++)
            xml.Append("<entity type=\"Contact\" id=\"C" + i + "\" manager=\"U" + (i % 2 + 1) + "\" />");
        xml.Append("</entities><customFields><field name=\"Birthday\" type=\"Date\" /></customFields>"
            + "<historyTypes><historyType id=\"1\" name=\"Call Completed\" /></historyTypes>" + sets + "</pad>");
        File.WriteAllText(Path.Combine(dir, "DATA", name), xml.ToString());
        return Path.Combine(dir, "DATA", name);
    }

    // Mono splits the argument string as a shell does, so each backslash is doubled here.
    static string Run(string dir, string args) => Mono.Run("InstallHelper.exe", args.Replace("\\", "\\\\"), dir).Replace("\r", "");

    /// <summary>
    /// The arguments are lower-case here, and the device id 0042 must keep its leading zeros.
    /// </summary>
    static string Setup(string dir) => Run(dir, "-tcreate_default_syncset -fdata\\demo.pad -uchris -psecret -pupalm\\chris -id0042");

    [Fact]
    public void MissingOrUnknownArgumentsPrintTheUsageAndNoTaskPrintsBadTask()
    {
        string dir = NewDir();
        // The usage text lists the four task names and is printed when a task is unknown or lacks
        // a required argument.
        string usage = string.Format(Text("InvalidArgs"), "COUNT_CONTACTS", "CREATE_DEFAULT_SYNCSET", "LOGON_VERIFY", "GET_MRU_PADS") + "\n";
        Assert.Contains("-TCREATE_DEFAULT_SYNCSET", usage);
        Assert.Equal(usage, Run(dir, ""));
        // -T1 names no task. LOGON_VERIFY without -P and the create task without -ID both fall
        // back to the usage text.
        Assert.Equal(usage, Run(dir, "-T1"));
        Assert.Equal(usage, Run(dir, "-TLOGON_VERIFY -FDATA\\DEMO.PAD -UCHRIS"));
        Assert.Equal(usage, Run(dir, "-TCREATE_DEFAULT_SYNCSET -FDATA\\DEMO.PAD -UCHRIS -PSECRET -PUPALM\\CHRIS"));
        // With no -T at all, the program prints fail and BadTask with an empty task name instead
        // of the usage text.
        Assert.Equal("fail\n" + string.Format(Text("BadTask"), "") + "\n", Run(dir, "-UCHRIS"));
    }

    [Fact]
    public void MruPadsAreTheDatabasesLoggedOnNewestFirstThatStillExist()
    {
        string dir = NewDir();
        foreach (string name in new[] { "A.PAD", "B.PAD", "C.PAD" })
        {
            WritePad(dir, name);
            // Each successful logon puts its pad at the front of the list.
            Run(dir, "-TLOGON_VERIFY -FDATA\\" + name + " -UCHRIS -PSECRET");
        }
        // Logging on to A again moves it ahead of C rather than adding a second entry, and
        // deleting B drops it. The list is therefore A then C, as full paths, each followed by a
        // bar.
        Run(dir, "-TLOGON_VERIFY -FDATA\\A.PAD -UCHRIS -PSECRET");
        File.Delete(Path.Combine(dir, "DATA", "B.PAD"));
        string data = Path.Combine(dir, "DATA") + "\\";
        Assert.Equal(data + "A.PAD|" + data + "C.PAD|\n", Run(dir, "-TGET_MRU_PADS"));
    }

    [Fact]
    public void LogonVerifyPrintsEachResult()
    {
        string dir = NewDir();
        WritePad(dir);
        WritePad(dir, "LOCKED.PAD", pad: "schema=\"7.0\" locked=\"true\"");
        WritePad(dir, "OLD.PAD", pad: "schema=\"6.0\"");
        // A mixed-case user name and password still log on.
        Assert.Equal(Text("LogonSuccess") + "\n", Run(dir, "-TLOGON_VERIFY -FDATA\\DEMO.PAD -UChris -Psecret"));
        Assert.Equal(Text("UserIDorPassword") + "\n", Run(dir, "-TLOGON_VERIFY -FDATA\\DEMO.PAD -UCHRIS -PWRONG"));
        // Each failure has its own text: a locked attribute, schema 6.0, and a missing file.
        Assert.Equal(Text("DatabaseLocked") + "\n", Run(dir, "-TLOGON_VERIFY -FDATA\\LOCKED.PAD -UCHRIS -PSECRET"));
        Assert.Equal(Text("SchemaMismatch") + "\n", Run(dir, "-TLOGON_VERIFY -FDATA\\OLD.PAD -UCHRIS -PSECRET"));
        Assert.Equal(Text("OtherError") + "\n", Run(dir, "-TLOGON_VERIFY -FDATA\\NONE.PAD -UCHRIS -PSECRET"));
    }

    [Fact]
    public void CountContactsPrintsTheUsersSyncSetSizeOnlyAfterALogon()
    {
        string dir = NewDir();
        // The set has a fresh GUID id, kind Default and two members, so the count is 2.
        WritePad(dir, sets: "<syncSets><syncSet id=\"" + Guid.NewGuid() + "\" user=\"U1\" kind=\"Default\"><member id=\"C0\" /><member id=\"C2\" /></syncSet></syncSets>");
        Assert.Equal("2\n", Run(dir, "-TCOUNT_CONTACTS -FDATA\\DEMO.PAD -UCHRIS -PSECRET"));
        Assert.Equal(Text("UserIDorPassword") + "\n", Run(dir, "-TCOUNT_CONTACTS -FDATA\\DEMO.PAD -UCHRIS -PWRONG"));
        // Rewriting the pad removes every sync set, and counting then fails.
        WritePad(dir);
        Assert.StartsWith("fail\n", Run(dir, "-TCOUNT_CONTACTS -FDATA\\DEMO.PAD -UCHRIS -PSECRET"));
    }

    [Fact]
    public void CreateDefaultSyncSetSetsUpTheHandheldOnce()
    {
        string dir = NewDir();
        string pad = WritePad(dir);
        WritePad(dir, "OTHER.PAD");
        // OTHER.PAD is logged on first so that the MRU list holds two pads.
        Run(dir, "-TLOGON_VERIFY -FDATA\\OTHER.PAD -UCHRIS -PSECRET");
        Assert.Equal("success\n", Setup(dir));
        // A second run must change nothing more, so a single set and a single device remain.
        Assert.Equal("success\n", Setup(dir));

        XElement root = XDocument.Load(pad).Root;
        Assert.Equal("true", (string)root.Attribute("syncEnabled"));
        XElement set = root.Element("syncSets").Elements().Single();
        // The default set holds all three contacts, and the device points to it and stores the -ID
        // value.
        Assert.Equal(3, set.Elements("member").Count());
        XElement device = root.Element("devices").Elements().Single();
        Assert.Equal("0042", (string)device.Attribute("unique"));
        Assert.Equal((string)set.Attribute("id"), (string)device.Attribute("syncSet"));
        Assert.Equal(new[] { "Contact_Action:5", "History_Action:5", "Contact_Filter_Direction:30", "History_Filter_Direction:30" },
            device.Elements("extended").Select(x => x.Attribute("name").Value + ":" + x.Attribute("value").Value));

        XElement config = XDocument.Load(Path.Combine(dir, "PALM", "CHRIS", "ActLinkForPPC.cfg")).Root;
        Assert.Equal((string)device.Attribute("id"), config.Element("DBID").Value);
        string data = Path.Combine(dir, "DATA") + "\\";
        // The config's list starts with the path as given on the command line, upper-cased,
        // followed by the MRU list with this pad first.
        Assert.Equal(new[] { "DATA\\DEMO.PAD", data + "DEMO.PAD", data + "OTHER.PAD" },
            config.Element("databaseMRU").Elements().Select(d => d.Element("fileName").Value));
        // The user name is stored upper-cased, while the password keeps the case it was typed in.
        Assert.Equal("CHRIS", config.Element("dbDef").Element("userName").Value);
        Assert.Equal("secret", config.Element("dbDef").Element("password").Value);
        // CustomFields must hold the pad's Birthday custom field and its type Date, and nothing
        // else.
        Assert.Equal("Birthday", config.Element("CustomFields").Value.Replace("Date", ""));
        Assert.Equal("true", config.Element("PPCDOHNextContact").Value);
    }

    [Fact]
    public void AUserWhoMayNotSyncStopsBeforeTheDatabaseChanges()
    {
        string dir = NewDir();
        string pad = WritePad(dir, user: "role=\"Administrator\" canSync=\"false\"");
        string before = File.ReadAllText(pad);
        // The pad text is compared before and after, so the refusal must come before any write.
        Assert.Equal("fail\n" + Text("ADatabaseAdministrator") + "\n", Setup(dir));
        Assert.Equal(before, File.ReadAllText(pad));
    }

    [Fact]
    public void ANonAdministratorCannotEnableSyncButTheSetupCarriesOn()
    {
        string dir = NewDir();
        string pad = WritePad(dir, user: "role=\"Sales\" canSync=\"true\"");
        // Enabling sync fails with its own message, yet the run goes on to print success and add
        // the device.
        Assert.Equal("fail\n" + Text("ADatabaseAdministratorSync") + "\nsuccess\n", Setup(dir));
        XElement root = XDocument.Load(pad).Root;
        Assert.Null(root.Attribute("syncEnabled"));
        Assert.Single(root.Element("devices").Elements());
    }

    [Fact]
    public void AboveTwentyFiveHundredContactsARecordManagerSyncSetIsMade()
    {
        string dir = NewDir();
        // 2501 contacts are above the limit, so besides the default set a RecordManager set is
        // made holding U1's 1251 contacts.
        string pad = WritePad(dir, contacts: 2501);
        Assert.Equal("success\n", Setup(dir));
        Assert.Equal(new[] { "Default:2501", "RecordManager:1251" }, XDocument.Load(pad).Root.Element("syncSets").Elements()
            .Select(s => s.Attribute("kind").Value + ":" + s.Elements("member").Count()));

        // Rewriting the pad with exactly 2500 contacts gives only the default set.
        pad = WritePad(dir, contacts: 2500);
        Assert.Equal("success\n", Setup(dir));
        Assert.Single(XDocument.Load(pad).Root.Element("syncSets").Elements());
    }

    [Fact]
    public void PalmUserDataReadsAndSetsTheHandheldUsers()
    {
        string root = Mono.TempDir();
        // Each line holds an id, a folder and a full name.
        File.WriteAllText(Path.Combine(root, "users"), "3 SmithP Pat Smith\n7 LeeC Chris Lee\n");
        // The variable is set for the whole test process, and PalmUserData reads its root from it.
        Environment.SetEnvironmentVariable("USERDATA_ROOT", root);
        Assert.Equal(root, PalmUserData.GetRootDirectory());
        // Names match regardless of case, and GetIDFromPath matches the last folder of the path
        // the same way.
        int id = PalmUserData.GetIDFromName("CHRIS LEE");
        Assert.Equal(7, id);
        Assert.Equal(3, PalmUserData.GetIDFromPath(Path.Combine(root, "SMITHP")));
        Assert.Equal("Chris Lee", PalmUserData.GetUserName(id));
        Assert.Equal("LeeC", PalmUserData.GetUserDirectory(id));
        // An unknown name throws with -1 in the message, and an unknown id throws too.
        Assert.Contains("-1", Assert.Throws<Exception>(() => PalmUserData.GetIDFromName("Nobody")).Message);
        Assert.Throws<Exception>(() => PalmUserData.GetUserDirectory(5));

        PalmUserData.SetUserPermSyncPreferences(id, PalmUserData.ADDRBOOK_CREATORID, 1);
        PalmUserData.SetUserTempSyncPreferences(id, PalmUserData.ADDRBOOK_CREATORID, 2);
        // Setting the perm preference again replaces its line and moves it to the end, so the file
        // holds temp 2 then perm 3. The number in each line is ADDRBOOK_CREATORID written in
        // decimal.
        PalmUserData.SetUserPermSyncPreferences(id, PalmUserData.ADDRBOOK_CREATORID, 3);
        // Id 5 is not in the users file, so its preference is refused and nothing is written.
        Assert.Throws<Exception>(() => PalmUserData.SetUserTempSyncPreferences(5, PalmUserData.DATEBOOK_CREATORID, 2));
        Assert.Equal("7 1633969266 temp 2\n7 1633969266 perm 3\n", File.ReadAllText(Path.Combine(root, "syncprefs")));
        PalmUserData.RemoveUserTempSyncPreferences(id, PalmUserData.ADDRBOOK_CREATORID);
        // Removing the temp preference a second time throws, since its line is already gone.
        Assert.Throws<Exception>(() => PalmUserData.RemoveUserTempSyncPreferences(id, PalmUserData.ADDRBOOK_CREATORID));
        Assert.Equal("7 1633969266 perm 3\n", File.ReadAllText(Path.Combine(root, "syncprefs")));
    }
}
