/*
 * Parses command-line switches into static fields, checks that the chosen task has the switches it
 * needs, then runs one task against a pad database through the device-synchronization library.
 * Results go to standard output as text only; Main returns nothing to the caller. GET_MRU_PADS
 * lists recently used pad files that still exist, and LOGON_VERIFY prints the logon result.
 * COUNT_CONTACTS logs on and prints the contact count of the sync set, while
 * CREATE_DEFAULT_SYNCSET logs on, builds a conduit configuration, registers the device and saves
 * it. Main fills the static fields, and CreateDefaultSyncSet reads the pad file, user name and
 * password from them directly.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Act.Devices.Synchronization;
using Act.Devices.Conduit.Config;
using System.IO;

namespace InstallHelper
{
    class InstallHelper
    {
        private const string CFG_FILENAME = "ActLinkForPPC.cfg";

        /// <summary>
        /// Created once per run in Main, just before the task dispatch. It is used by GET_MRU_PADS,
        /// LOGON_VERIFY and COUNT_CONTACTS; CreateDefaultSyncSet logs on through its own
        /// ActCommon.DevAPI instead.
        /// </summary>
        private static DeviceSynchronization deviceSyncObject;

        /// <summary>
        /// The member names are the exact text matched after a -T switch and are also written into
        /// the usage message. NONE stays in place when no -T switch is given.
        /// </summary>
        enum InstallHelperTask
        {
            NONE = 0,
            COUNT_CONTACTS = 1,
            CREATE_DEFAULT_SYNCSET = 2,
            LOGON_VERIFY = 3,
            GET_MRU_PADS = 4
        }

        //fail and success text.  Declared independently for ease of change/localization
        private static string FAILURE_MESSAGE = "fail";
        /// <summary>
        /// Printed only as the last line of a finished CREATE_DEFAULT_SYNCSET run. Failure paths
        /// that print FAILURE_MESSAGE write it before the detail line.
        /// </summary>
        private static string SUCCESS_MESSAGE = "success";

        //incoming arguments
        private static string padFile = null;
        /// <summary>
        /// A null field means its switch never appeared; an empty string means the switch appeared
        /// with nothing after it.
        /// </summary>
        private static string userName = null;
        private static string password = null;
        private static string palmUserDirectory = null;
        private static string uniqueID = null;

        [STAThread]
        static void Main(string[] args)
        {
            // The usage text is a resource format string filled with the four task names. It is
            // printed when there are no arguments, the task is unknown, parsing throws, or a
            // required switch is missing.
            string sFormatString = InstallHelperCommon.GetString("InvalidArgs");
            string sInputMessage = string.Format(sFormatString,
                   InstallHelperTask.COUNT_CONTACTS.ToString(),
                   InstallHelperTask.CREATE_DEFAULT_SYNCSET.ToString(),
                   InstallHelperTask.LOGON_VERIFY.ToString(),
                   InstallHelperTask.GET_MRU_PADS.ToString());

            // With no arguments the program prints usage and exits before any sync object is
            // created.
            if (args == null || args.Length == 0)
            {
                System.Console.WriteLine(sInputMessage);
                return;
            }

            InstallHelperTask task = InstallHelperTask.NONE;
            string sTask = "";
            string sArgument = "";

            try
            {
                // A later switch of the same kind overwrites an earlier one. Arguments that match
                // no switch are silently ignored.
                foreach (string sRawArg in args)
                {
                    // Every argument is upper-cased before parsing, so the file, user, directory
                    // and ID values are all stored in upper case, and the switches match in any
                    // case; the password keeps the case it was given in.
                    sArgument = sRawArg.ToUpper();

                    if (sArgument.StartsWith("-F"))
                    {
                        padFile = sArgument.Substring(2);
                    }
                    else if (sArgument.StartsWith("-U"))
                    {
                        userName = sArgument.Substring(2);
                    }
                    else if (sArgument.StartsWith("-PU"))
                    {
                        palmUserDirectory = sArgument.Substring(3);
                    }
                    else if (sArgument.StartsWith("-P"))
                    {
                        // The switch match uses the upper-cased copy, so "-p" works too, but the
                        // value is cut from the raw argument.
                        password = sRawArg.Substring(2);
                    }
                    else if (sArgument.StartsWith("-ID"))
                    {
                        // Tested after -P and -PU, which is harmless because no other switch
                        // starts with "-I".
                        uniqueID = sArgument.Substring(3);
                    }
                    else if (sArgument.StartsWith("-T"))
                    {
                        // Replace strips every "-T" and Trim drops surrounding spaces. For
                        // example, "-tcount_contacts" becomes "-TCOUNT_CONTACTS" and then
                        // "COUNT_CONTACTS", which matches COUNT_CONTACTS.ToString().
                        sTask = sArgument.Replace("-T", string.Empty).Trim().ToUpper();
                        if (sTask == InstallHelperTask.CREATE_DEFAULT_SYNCSET.ToString())
                        {
                            task = InstallHelperTask.CREATE_DEFAULT_SYNCSET;
                        }
                        else if (sTask == InstallHelperTask.COUNT_CONTACTS.ToString())
                        {
                            task = InstallHelperTask.COUNT_CONTACTS;
                        }
                        else if (sTask == InstallHelperTask.LOGON_VERIFY.ToString())
                        {
                            task = InstallHelperTask.LOGON_VERIFY;
                        }
                        else if (sTask == InstallHelperTask.GET_MRU_PADS.ToString())
                        {
                            task = InstallHelperTask.GET_MRU_PADS;
                        }
                        else
                        {
                            // An unknown task name ends the run at once, even if later arguments
                            // would have been valid.
                            System.Console.WriteLine(sInputMessage);
                            return;
                        }
                    }
                }
            }
            catch
            {
                // Any exception raised while parsing prints usage and ends the run.
                System.Console.WriteLine(sInputMessage);
                return;
            }

            //do this outside of the try so if we fail this test we'll get a different error message
            switch (task)
            {
                // CREATE_DEFAULT_SYNCSET needs all five values. GET_MRU_PADS needs none, and NONE
                // also passes here, reaching the default branch of the next switch.
                case InstallHelperTask.CREATE_DEFAULT_SYNCSET:
                    if (padFile == null || userName == null || password == null || palmUserDirectory == null || uniqueID == null)
                    {
                        System.Console.WriteLine(sInputMessage);
                        return;
                    }
                    break;

                case InstallHelperTask.COUNT_CONTACTS:
                case InstallHelperTask.LOGON_VERIFY:
                    if (padFile == null || userName == null || password == null)
                    {
                        System.Console.WriteLine(sInputMessage);
                        return;
                    }
                    break;
            }


            try
            {
                // Built inside the try, so a constructor failure prints "fail" followed by the
                // exception message.
                deviceSyncObject = new DeviceSynchronization();

                //switch on tasks
                switch (task)
                {
                    // The MRU string is split on '|', and only entries naming an existing file are
                    // echoed, each followed by '|'. For example, "C:\A.PAD||C:\B.PAD" with B
                    // missing prints "C:\A.PAD|".
                    case InstallHelperTask.GET_MRU_PADS:
                        char splitChar = char.Parse("|");
                        StringBuilder sbPads = new StringBuilder();
                        string mruPads = deviceSyncObject.GetActMruPads();
                        string[] sPads = mruPads.Split(splitChar);
                        foreach (string s in sPads)
                        {
                            if (s != "")
                            {
                                FileInfo fi2 = new FileInfo(s);
                                if (fi2.Exists)
                                {
                                    sbPads.Append(s); sbPads.Append("|");
                                }
                            }
                        }
                        Console.WriteLine(sbPads.ToString());
                        break;

                    // Prints one localized line for each listed logon result; any other result
                    // prints nothing. An exception from LogOn prints only its message, with no
                    // "fail" line.
                    case InstallHelperTask.LOGON_VERIFY:
                        eLogonResult logonResult;

                        // Open the database
                        try
                        {
                            //this call will throw its own exception on failure
                            deviceSyncObject.LogOn(padFile, userName, password, out logonResult);
                            switch (logonResult)
                            {
                                case eLogonResult.DatabaseLocked:
                                    //when we are signing on manually and the PC hasnt let go of the pad, this can happen
                                    Console.WriteLine(InstallHelperCommon.GetString("DatabaseLocked"));
                                    break;
                                case eLogonResult.IDOrPasswordError:
                                    Console.WriteLine(InstallHelperCommon.GetString("UserIDorPassword"));
                                    break;
                                case eLogonResult.LogOnSuccessful:
                                    Console.WriteLine(InstallHelperCommon.GetString("LogonSuccess"));
                                    break;
                                case eLogonResult.OtherError:
                                    Console.WriteLine(InstallHelperCommon.GetString("OtherError"));
                                    break;
                                case eLogonResult.SchemaMismatch:
                                    Console.WriteLine(InstallHelperCommon.GetString("SchemaMismatch"));
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            return;
                        }
                        break;

                    case InstallHelperTask.COUNT_CONTACTS:
                        // Set for each failed logon result so the count is skipped.
                        // LogOnSuccessful and any unlisted result fall to default and go on to
                        // count.
                        bool bEndSwitch = false;
                        eLogonResult resultErr = eLogonResult.LogOnSuccessful;

                        // Open the database
                        try
                        {
                            deviceSyncObject.LogOn(padFile, userName, password, out resultErr);
                            switch (resultErr)
                            {
                                case eLogonResult.DatabaseLocked:
                                    //when we are signing on manually and the PC hasnt let go of the pad, this can happen
                                    Console.WriteLine(InstallHelperCommon.GetString("DatabaseLocked"));
                                    bEndSwitch = true;
                                    break;
                                case eLogonResult.IDOrPasswordError:
                                    Console.WriteLine(InstallHelperCommon.GetString("UserIDorPassword"));
                                    bEndSwitch = true;
                                    break;
                                case eLogonResult.OtherError:
                                    Console.WriteLine(InstallHelperCommon.GetString("OtherError"));
                                    bEndSwitch = true;
                                    break;
                                case eLogonResult.SchemaMismatch:
                                    Console.WriteLine(InstallHelperCommon.GetString("SchemaMismatch"));
                                    bEndSwitch = true;
                                    break;
                                default:
                                    bEndSwitch = false;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            return;
                        }

                        if (!bEndSwitch)
                        {
                            // SyncSetID is read after the logon and parsed as a Guid. A value that
                            // is not a Guid throws into the outer catch, which prints "fail".
                            int i = deviceSyncObject.GetContactCount(new Guid(deviceSyncObject.SyncSetID));

                            Console.WriteLine("{0}", i);
                        }
                        break;

                    case InstallHelperTask.CREATE_DEFAULT_SYNCSET:
                        CreateDefaultSyncSet(palmUserDirectory, uniqueID);
                        break;

                    //thats really bad - program error!
                    default:
                        // Reached for NONE when no -T switch was given. sTask is then still empty,
                        // so BadTask is formatted with an empty string.
                        Console.WriteLine(FAILURE_MESSAGE);
                        Console.WriteLine(InstallHelperCommon.GetString("BadTask"), sTask);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown by a task, including CreateDefaultSyncSet, that an inner
                // handler did not catch.
                Console.WriteLine(FAILURE_MESSAGE);
                Console.WriteLine(ex.Message);
                return;
            }
        }

        private static void CreateDefaultSyncSet(string path, string sID)
        {
            // The ActCommon is built for the Pocket conduit type from the directory and ID
            // parameters, and its DevAPI and Config are used for every later step. The false
            // argument is passed as given.
            Act.Devices.UI.Custom.ActCommon actCommon = new Act.Devices.UI.Custom.ActCommon(eConduitType.Pocket, path, sID, false);

            Act.Devices.UI.Custom.WaitForm.ShowWaitForm(InstallHelperCommon.GetString("Loading"));
            // DoEvents processes pending window messages so the wait form can paint before the
            // logon blocks this thread.
            System.Windows.Forms.Application.DoEvents();

            //start with opening the db.  Nothing works if we cant do that
            eLogonResult result;
            bool bEndSwitch = false;
            // The logon must come first, because every later DevAPI call works on the database
            // opened here. The file, user and password come from the static fields, not from
            // parameters.
            actCommon.DevAPI.LogOn(padFile, userName, password, out result);

            //end with fail on error
            switch (result)
            {
                case eLogonResult.DatabaseLocked:
                    //when we are signing on manually and the PC hasnt let go of the pad, this can happen
                    Console.WriteLine(InstallHelperCommon.GetString("DatabaseLocked"));
                    bEndSwitch = true;
                    break;
                case eLogonResult.IDOrPasswordError:
                    Console.WriteLine(InstallHelperCommon.GetString("UserIDorPassword"));
                    bEndSwitch = true;
                    break;
                case eLogonResult.OtherError:
                    Console.WriteLine(InstallHelperCommon.GetString("OtherError"));
                    bEndSwitch = true;
                    break;
                case eLogonResult.SchemaMismatch:
                    Console.WriteLine(InstallHelperCommon.GetString("SchemaMismatch"));
                    bEndSwitch = true;
                    break;
                default:
                    bEndSwitch = false;
                    break;
            }

            // Only LogOnSuccessful or an unlisted result continues. The failures above print their
            // message and leave the method without printing "fail" or "success".
            if (!bEndSwitch)
            {
                actCommon.Config.dbDef.fileName = padFile;
                actCommon.Config.dbDef.userName = userName;
                actCommon.Config.dbDef.password = password;

                // The MRU list is rebuilt so that the database just opened is its first entry.
                actCommon.Config.databaseMRU.Clear();
                actCommon.Config.databaseMRU.Add(actCommon.Config.dbDef);

                //get all the MRU pads
                string pads = actCommon.DevAPI.GetActMruPads();

                //Find out if any are there.
                char[] split = { '|' };
                // Trimming leading and trailing pipes stops Split from producing empty edge
                // entries, so "|A|B|" splits to A and B. Empty entries from doubled pipes are
                // still skipped by the s != "" check.
                pads = pads.Trim(split);

                //if there are, we need to verify them since DB.GetMRUPad doesnt
                string[] aPads = pads.Split(split);
                foreach (string s in aPads)
                {
                    // The current pad is skipped to avoid a duplicate entry. The comparison ignores
                    // case, as padFile is upper-cased.
                    if (s != "" && string.Compare(s, padFile, true) != 0)
                    {
                        DBDef db = new DBDef();
                        db.fileName = s;
                        actCommon.Config.databaseMRU.Add(db);
                    }
                }

                // A user without sync permission ends the method with "fail" before anything is
                // registered or saved.
                if (!actCommon.DevAPI.CanCurrentUserSync)
                {
                    Console.WriteLine(FAILURE_MESSAGE);
                    Console.WriteLine(InstallHelperCommon.GetString("ADatabaseAdministrator"));
                    return;
                }

                bool badmin = false;
                // The role names are compared exactly, including case. Only these two roles may
                // turn sync on.
                if (actCommon.DevAPI.RoleName == "Administrator" || actCommon.DevAPI.RoleName == "Manager")
                {
                    badmin = true;
                }

                if (!actCommon.DevAPI.IsSyncEnabled())
                {
                    // A non-admin role gets "fail" and a message here, but the method then goes on
                    // to the sync set, registration and save steps.
                    if (badmin)
                    {
                        actCommon.DevAPI.EnableSync();
                    }
                    else
                    {
                        Console.WriteLine(FAILURE_MESSAGE);
                        Console.WriteLine(InstallHelperCommon.GetString("ADatabaseAdministratorSync"));
                    }
                }

                // A default sync set is created only when FirstSyncSet returns false.
                if (!actCommon.DevAPI.FirstSyncSet())
                {
                    actCommon.DevAPI.CreateDefaultSyncSet();
                }


                // register the device
                string uniqueIDStr = actCommon.Config.UniquePalmID.ToString();

                //create the device.
                string devDeltaSetID = string.Empty;

                // RegisterDevice returns the new device's set ID as a string, which is parsed as a
                // Guid for each extended-data call. The numeric values are passed as they stand. A
                // string that is not a Guid throws into Main's catch.
                devDeltaSetID = actCommon.DevAPI.RegisterDevice(actCommon.DevAPI.SyncSetID, SyncDeviceType.PocketAct, uniqueIDStr);
                actCommon.DevAPI.SetExtendedDataValue(new Guid(devDeltaSetID), SyncExtendedDataType.Contact_Action, SyncExtendedDataValueType.Task, 5);
                actCommon.DevAPI.SetExtendedDataValue(new Guid(devDeltaSetID), SyncExtendedDataType.History_Action, SyncExtendedDataValueType.Task, 5);
                actCommon.DevAPI.SetExtendedDataValue(new Guid(devDeltaSetID), SyncExtendedDataType.Contact_Filter_Direction, SyncExtendedDataValueType.Filter, 30);
                actCommon.DevAPI.SetExtendedDataValue(new Guid(devDeltaSetID), SyncExtendedDataType.History_Filter_Direction, SyncExtendedDataValueType.Filter, 30);

                // fill our managed custom fields
                actCommon.ActFieldsGet();
                // Must follow ActFieldsGet, which loads ActFields before the configuration copies
                // the custom fields from them.
                actCommon.Config.FillConfigCustomFields(eConduitType.Pocket, actCommon.ActFields);

                // save the device configuration
                actCommon.Config.DBID = devDeltaSetID;
                // The configuration points at the new device set ID, and both book IDs are
                // cleared.
                actCommon.Config.DBIDAddressBook = string.Empty;
                actCommon.Config.DBIDDateBook = string.Empty;

                // fill the history types 
                actCommon.HistoryTypesGet(true);

                //We cant have masses of managers here.
                try
                {
                    // The threshold is strict: 2501 contacts creates the record manager sync set,
                    // while exactly 2500 does not. A failure prints only the message and setup
                    // continues.
                    int iContacts = actCommon.DevAPI.GetContactCount(new Guid(actCommon.DevAPI.SyncSetID));

                    if (iContacts > 2500)
                    {
                        actCommon.DevAPI.CreateRecordManagerSyncSet();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                //and dont fail on error here either
                try
                {
                    // If saving throws, "fail" and the message are printed, but the method still
                    // closes the wait form and prints "success", so the output then holds both
                    // lines.
                    actCommon.Config.PPCDOHNextActivity = true;
                    actCommon.Config.PPCDOHNextContact = true;
                    actCommon.SaveConfig();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(FAILURE_MESSAGE);
                    Console.WriteLine(InstallHelperCommon.GetString("CannotCreate") + ex.Message);
                }

                // The wait form is closed only on this path; the early returns above leave it
                // open.
                Act.Devices.UI.Custom.WaitForm.CloseWaitForm();
                Console.WriteLine(SUCCESS_MESSAGE);
            }
        }


    }

    /// <summary>
    /// Loads localized strings from the "InstallHelper.InstallHelper" resources embedded in this
    /// assembly. ResourceManager.GetString uses the current UI culture and returns null for an
    /// unknown name.
    /// </summary>
    public class InstallHelperCommon
    {
        static System.Resources.ResourceManager res = new System.Resources.ResourceManager("InstallHelper.InstallHelper", typeof(InstallHelperCommon).Module.Assembly);
        public static string GetString(string sName)
        {
            return res.GetString(sName);
        }
    }

    /// <summary>
    /// simplified version to handle ppc needs
    /// </summary>
    public sealed class PalmUserData
    {
        #region Constants
        // Database IDs, formed by taking the decimal representation of "date" and "addr" as 4 byte sequences
        // creatorIDs
        public const int DATEBOOK_CREATORID                = 1684108389;
        public const int ADDRBOOK_CREATORID                = 1633969266;
        #endregion

        #region External DLL API
        /// <summary>
        /// P/Invoke entry points into the native UserData.dll. Each wrapper below reads the
        /// returned code and turns an error into an exception whose message carries that code.
        /// </summary>
        [DllImport("UserData.dll")]
        static extern int UmGetIDFromName(string name, out int userID);

        [DllImport("UserData.dll")]
        static extern int UmGetIDFromPath(string name, out int userID);

        [DllImport("UserData.dll")]
        static extern int UmSetUserPermSyncPreferences(int userID, int creatorID, int action);

        [DllImport("UserData.dll")]
        static extern int UmSetUserTempSyncPreferences(int userID, int creatorID, int action);

        [DllImport("UserData.dll")]
        static extern int UmRemoveUserTempSyncPreferences(int userID, int creatorID);

        [DllImport("UserData.dll")]
        static extern int UmGetUserDirectory(int userID, StringBuilder userDirBuffer, ref short userDirBufSize);

        [DllImport("UserData.dll")]
        static extern int UmGetUserName(int userID, StringBuilder userNameBuffer, ref short userNameBufSize);

        [DllImport("UserData.dll")]
        static extern int UmGetRootDirectory(StringBuilder rootDirBuffer, ref short rootDirBufSize);
        #endregion

        #region Methods
        /// <summary>
        /// A non-zero return is treated as an error; otherwise the ID written to the out parameter
        /// is returned.
        /// </summary>
        public static int GetIDFromName(string name)
        {
            int pID;
            int errno = UmGetIDFromName(name, out pID);
            if (errno != 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorUserID"), errno));
            return pID;
        }

        public static int GetIDFromPath(string path)
        {
            int pID;
            int errno = UmGetIDFromPath(path, out pID);
            if (errno != 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorUserID"), errno));
            return pID;
        }

        public static string GetUserName(int userID)
        {
            StringBuilder userNameBuffer = new StringBuilder(256);
            // Each buffer holds 256 characters, and the size passed in is capacity plus one, which
            // is 257, cast to short.
            short size = (short) (userNameBuffer.Capacity+1);
            int retVal;

            retVal = UmGetUserName(userID, userNameBuffer, ref size);

            // A return of zero or less is treated as an error; a positive return means the buffer
            // holds the name.
            if (retVal <= 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorUserDirectory"), retVal));
            else
                return userNameBuffer.ToString();
        }

        public static string GetUserDirectory(int userID)
        {
            StringBuilder userDirBuffer = new StringBuilder(256);
            short size = (short) (userDirBuffer.Capacity+1);
            int retVal;

            retVal = UmGetUserDirectory(userID, userDirBuffer, ref size);

            // A return of zero or less is treated as an error; otherwise the directory text from
            // the buffer is returned.
            if (retVal <= 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorUserDirectory"), retVal));
            else
                return userDirBuffer.ToString();
        }

        public static string GetRootDirectory()
        {
            StringBuilder rootDirBuffer = new StringBuilder(256);
            short size = (short) (rootDirBuffer.Capacity+1);
            int retVal;

            retVal = UmGetRootDirectory(rootDirBuffer, ref size);

            // Same rule as above: a non-positive return throws with ErrorPalmDirectory, and a
            // positive one returns the root directory text.
            if (retVal <= 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorPalmDirectory"), retVal));
            else
                return rootDirBuffer.ToString();
        }

        public static void SetUserPermSyncPreferences(int userID, int creatorID, int action)
        {
            int err = UmSetUserPermSyncPreferences(userID, creatorID, action);
            // Here a return of zero throws, and any non-zero return counts as success. The same
            // rule holds in SetUserTempSyncPreferences.
            if (err == 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorUserPreferences"), err));
        }

        public static void SetUserTempSyncPreferences(int userID, int creatorID, int action)
        {
            int err = UmSetUserTempSyncPreferences(userID, creatorID, action);
            if (err == 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorTempUserPreferences"), err));
        }

        public static void RemoveUserTempSyncPreferences(int userID, int creatorID)
        {
            int err = UmRemoveUserTempSyncPreferences(userID, creatorID);
            // This wrapper uses the opposite rule: any non-zero return throws, and zero counts as
            // success.
            if (err != 0)
                throw new Exception(string.Format(InstallHelperCommon.GetString("ErrorRemTempUserPreferences"), err));
        }
        #endregion
    }

}
