/*
 * Connects a native sync tool to the CRM's device synchronization, converting between Entity
 * objects and heap-allocated SellazaAct7Field structs that native callers take and hand back one
 * field at a time. Initialize logs on, and BeginSynchronization then opens send mode. In send
 * mode, GetNextField walks the fields of each record the sync yields until the records run out,
 * and that switches the session to receiving. In receive mode, AddEntity or EditEntity makes a
 * record current, UpdateField fills it, UpdateEntity saves it, and EndSynchronization closes the
 * sync. The current record, field index and mode flags are state that these calls read and advance
 * in turn, and most public calls run through Call, which logs them and turns any exception into a
 * failed result plus a stored error.
 */
using System;
using System.Globalization;
using System.IO;
using Act.Devices.Entities;
using Act.Devices.Synchronization;

internal class SellazaAct7SyncAPI
{
    /// <summary>
    /// The sync object, replaced by each LogOn and by SynchronizeTest and dropped by Shutdown.
    /// </summary>
    private Act.Devices.Synchronization.DeviceSynchronization m_pSyncDevice;
    private string m_psDatabase;
    private string m_psUserName;
    private string m_psPassword;
    private string m_psSyncSetId;
    /// <summary>
    /// True from a successful BeginSynchronization until EndSynchronization or Shutdown;
    /// GetNextField and SendingIsDone depend on it.
    /// </summary>
    private bool m_bDoingSync;
    /// <summary>
    /// Cleared at the start of every LogOn and set only once its log on succeeds, so Session()
    /// throws after a failed log on.
    /// </summary>
    private bool m_bLoggedIn;
    /// <summary>
    /// True while records are being sent; GetNextField clears it when the sync runs out of records,
    /// which turns the session to receiving.
    /// </summary>
    private bool m_bSendMode;
    private bool m_bInInitialize;
    /// <summary>
    /// The record being sent, or, in receive mode, the record UpdateField fills; null when there is
    /// none.
    /// </summary>
    private Act.Devices.Entities.Entity m_pCurrentEntity;
    /// <summary>
    /// Index of the next field of m_pCurrentEntity that GetNextField hands out; at or past the
    /// field count, the next record is fetched.
    /// </summary>
    private int m_iCurrentField;
    /// <summary>
    /// The tool's kind code of the current record, stamped into every field NewField builds.
    /// </summary>
    private int m_eEntityType;
    /// <summary>
    /// True between AddEntity and UpdateEntity or FailEntityReceive, so the failure log can tell
    /// that the record had no ID yet.
    /// </summary>
    private bool m_bAddingRecord;
    private int m_iExceptionType;
    /// <summary>
    /// Passed to BeginSync and HasChangedSince; it stays DateTime.MinValue until SetLastSyncTime is
    /// called.
    /// </summary>
    private DateTime m_dtLastSyncTime;

    public SellazaAct7SyncAPI()
    {
        this.m_pSyncDevice = null;
        this.m_psDatabase = null;
        this.m_psUserName = null;
        this.m_psPassword = null;
        this.m_bDoingSync = false;
        this.m_bLoggedIn = false;
        // Starting in send mode lets GetNextField work as soon as a sync begins.
        this.m_bSendMode = true;
        this.m_bInInitialize = false;
        this.m_pCurrentEntity = null;
        this.m_iCurrentField = 0;
        this.m_bAddingRecord = false;
        // Kind 9, which ToActType maps to User, until a record sets its own kind.
        this.m_eEntityType = 9;
    }

    public Act.Devices.Entities.Entity GetCurrentEntity()
    {
        return this.m_pCurrentEntity;
    }

    /// <summary>
    /// Maps the CRM's field type to the tool's field code by adding one to the enum value before
    /// switching. For example, value 3 hits case 4 and gives 4, value 7 hits case 8 and gives 3,
    /// and a value with no case, such as 10 (case 11), keeps the starting 11.
    /// </summary>
    public static int SellazaFieldType(Act.Devices.Entities.FieldType type)
    {
        // Value -1 gives 11 as well, so several types share 11, and ToFieldType's reverse lookup
        // of 11 returns only the first of them it scans.
        int num = 11;
        switch ((int) type + 1)
        {
            case 0:
                num = 11;
                break;

            case 1:
                num = 2;
                break;

            case 2:
                num = 0;
                break;

            case 3:
                num = 1;
                break;

            case 4:
                num = 4;
                break;

            case 5:
                num = 7;
                break;

            case 6:
                num = 8;
                break;

            case 7:
                num = 9;
                break;

            case 8:
                num = 3;
                break;

            case 9:
                num = 5;
                break;

            case 10:
                num = 6;
                break;

            case 12:
                num = 10;
                break;
        }
        return num;
    }

    public DateTime GetServerDateTime()
    {
        return DateTime.Now;
    }

    public bool GetSendMode()
    {
        return this.m_bSendMode;
    }

    /// <summary>
    /// Codes 0 to 9 map in order from Account to User (3 gives Contact), while -1 or any other code
    /// gives Invalid.
    /// </summary>
    private Act.Devices.Entities.External.EntityType ToActType(int eSellazaType)
    {
        Act.Devices.Entities.External.EntityType type = Act.Devices.Entities.External.EntityType.Invalid;
        switch (eSellazaType + 1)
        {
            case 0:
                type = Act.Devices.Entities.External.EntityType.Invalid;
                break;

            case 1:
                type = Act.Devices.Entities.External.EntityType.Account;
                break;

            case 2:
                type = Act.Devices.Entities.External.EntityType.Attachment;
                break;

            case 3:
                type = Act.Devices.Entities.External.EntityType.AttachmentContentPlainText;
                break;

            case 4:
                type = Act.Devices.Entities.External.EntityType.Contact;
                break;

            case 5:
                type = Act.Devices.Entities.External.EntityType.Event;
                break;

            case 6:
                type = Act.Devices.Entities.External.EntityType.History;
                break;

            case 7:
                type = Act.Devices.Entities.External.EntityType.Note;
                break;

            case 8:
                type = Act.Devices.Entities.External.EntityType.Opportunity;
                break;

            case 9:
                type = Act.Devices.Entities.External.EntityType.Task;
                break;

            case 10:
                type = Act.Devices.Entities.External.EntityType.User;
                break;
        }
        return type;
    }

    /// <summary>
    /// Turns a record's entity type back into the tool's kind code: values 0 to 9 keep their
    /// number, so value 4 hits case 5 and gives 4, and anything else, or a null record, gives -1.
    /// </summary>
    private int ToSellazaType(Act.Devices.Entities.Entity pEntity)
    {
        int num = -1;
        if (pEntity != null)
        {
            switch (((short) (pEntity.EntityType + 1)))
            {
                case 0:
                    num = -1;
                    break;
                case 1:
                    num = 0;
                    break;
                case 2:
                    num = 1;
                    break;
                case 3:
                    num = 2;
                    break;
                case 4:
                    num = 3;
                    break;
                case 5:
                    num = 4;
                    break;
                case 6:
                    num = 5;
                    break;
                case 7:
                    num = 6;
                    break;
                case 8:
                    num = 7;
                    break;
                case 9:
                    num = 8;
                    break;
                case 10:
                    num = 9;
                    break;
            }
        }
        return num;
    }

    private unsafe bool IsLogEnabled()
    {
        // Logging is on only when the native log path is set and its string is not empty.
        return (Module.g_tcLogPath != null) && (Module.strlen(Module.g_tcLogPath) > 0);
    }

    /// <summary>
    /// Logs on to the database as the user; the session keeps all three for RecreateSyncDevice.
    /// </summary>
    public bool Initialize(string psDatabase, string psUserName, string psPassword)
    {
        this.m_psDatabase = psDatabase;
        this.m_psUserName = psUserName;
        this.m_psPassword = psPassword;
        this.m_bInInitialize = true;
        // LogOn reports a failure as false through Call, with the error stored, rather than by
        // throwing.
        bool bLoggedIn = this.LogOn();
        this.m_bInInitialize = false;
        return bLoggedIn;
    }

    // A new device-sync object, logged on with the session's database, user name and password.
    private bool LogOn()
    {
        return this.Call("LogOn " + this.m_psDatabase + " " + this.m_psUserName, () =>
        {
            // Cleared before the new object is made, so if construction or log on throws, the
            // session counts as logged off.
            this.m_bLoggedIn = false;
            this.m_pSyncDevice = new DeviceSynchronization();
            eLogonResult result;
            this.m_pSyncDevice.LogOn(this.m_psDatabase, this.m_psUserName, this.m_psPassword, out result);
            // A refused log on is turned into an exception so that Call records it like any other
            // failure and returns false.
            if (result != eLogonResult.LogOnSuccessful)
                throw new UnauthorizedAccessException("Log on to " + this.m_psDatabase + " failed: " + result);
            return this.m_bLoggedIn = true;
        });
    }

    public void Shutdown()
    {
        // Only drops references and flags; calls that need Session() then fail until Initialize or
        // RecreateSyncDevice logs on again.
        this.Log("Shutdown");
        this.m_pCurrentEntity = null;
        this.m_bDoingSync = false;
        this.m_bLoggedIn = false;
        this.m_pSyncDevice = null;
    }

    public bool RecreateSyncDevice()
    {
        // Logs on again with the credentials kept by Initialize, replacing the sync object with a
        // new one.
        return this.LogOn();
    }

    // The device sync of the logged-on session.
    private DeviceSynchronization Session()
    {
        if (!this.m_bLoggedIn)
            throw new InvalidOperationException("Not logged on to a database");
        return this.m_pSyncDevice;
    }

    /// <summary>
    /// Starts a sync of the sync set, in send mode: the records of the set that changed since the
    /// last sync time are sent first.
    /// </summary>
    public bool BeginSynchronization(string psSyncSetId)
    {
        return this.Call("BeginSynchronization " + psSyncSetId, () =>
        {
            // The state below changes only if BeginSync returns without throwing, so a failed
            // start leaves earlier state as it was.
            this.Session().BeginSync(psSyncSetId, this.m_dtLastSyncTime);
            this.m_psSyncSetId = psSyncSetId;
            this.m_bDoingSync = true;
            this.m_bSendMode = true;
            // Clearing the cursor makes the first GetNextField fetch the set's first record.
            this.m_pCurrentEntity = null;
            this.m_iCurrentField = 0;
            this.m_bAddingRecord = false;
            return true;
        });
    }

    public bool EndSynchronization()
    {
        return this.Call("EndSynchronization", () =>
        {
            // Flags are reset only after EndSync succeeds; send mode is restored so that the next
            // sync starts by sending.
            this.Session().EndSync();
            this.m_bDoingSync = false;
            this.m_bSendMode = true;
            this.m_pCurrentEntity = null;
            return true;
        });
    }

    /// <summary>
    /// Hands out the next field to send, record after record; false when every record was sent,
    /// and the session then turns to receiving.
    /// </summary>
    public unsafe bool GetNextField(SellazaAct7Field** ppField)
    {
        return this.Call("GetNextField", () =>
        {
            *ppField = null;
            // Returns false without fetching anything when no sync runs or sending has already
            // ended.
            if (!this.m_bDoingSync || !this.m_bSendMode)
                return false;
            // The loop skips a record with no fields instead of handing out an empty step.
            while (this.m_pCurrentEntity == null || this.m_iCurrentField >= this.m_pCurrentEntity.Fields.Count)
            {
                this.m_iCurrentField = 0;
                this.m_pCurrentEntity = this.Session().GetNextEntity();
                if (this.m_pCurrentEntity == null)
                {
                    // Running out of records is the switch to receive mode; SendingIsDone answers
                    // true from here until EndSynchronization.
                    this.m_bSendMode = false;
                    return false;
                }
                // The kind is recorded before any field is built, so each field carries its own
                // record's kind.
                this.m_eEntityType = this.ToSellazaType(this.m_pCurrentEntity);
            }
            *ppField = this.NewField(this.m_pCurrentEntity.Fields[this.m_iCurrentField++]);
            return true;
        });
    }

    public unsafe bool FreeField(SellazaAct7Field** ppField)
    {
        return this.Call("FreeField", () =>
        {
            if (*ppField == null)
                return false;
            // Frees the three strings before the struct that points to them, then nulls the
            // caller's pointer, so a second FreeField finds null and returns false.
            Module.delete((*ppField)->szUniqueId);
            Module.delete((*ppField)->szName);
            Module.delete((*ppField)->szValue);
            Module.delete(*ppField);
            *ppField = null;
            return true;
        });
    }

    /// <summary>
    /// The field of the current record with this name, or null.
    /// </summary>
    public unsafe SellazaAct7Field* GetField(string psFieldName)
    {
        return (SellazaAct7Field*)this.Call("GetField " + psFieldName, () =>
        {
            // No current record, a lookup that gives null, or an exception all end in IntPtr.Zero,
            // which becomes a null pointer; a non-null result must be freed with FreeField.
            Field pField = this.m_pCurrentEntity?[psFieldName];
            return pField == null ? IntPtr.Zero : (IntPtr)this.NewField(pField);
        });
    }

    public bool SendingIsDone()
    {
        return this.Call("SendingIsDone", () => this.m_bDoingSync && !this.m_bSendMode);
    }

    /// <summary>
    /// The record's ID and kind come from the current record, so this must run while the field's
    /// record is current; a null ID or value becomes an empty string.
    /// </summary>
    private unsafe SellazaAct7Field* NewField(Field pField)
    {
        // Allocated through Module.@new so that FreeField can release it with Module.delete.
        SellazaAct7Field* p = (SellazaAct7Field*)Module.@new((uint)sizeof(SellazaAct7Field));
        p->eEntityType = this.m_eEntityType;
        p->szUniqueId = Module.SystemString_To_NewTCharArray(this.m_pCurrentEntity.ID ?? string.Empty);
        p->szName = Module.SystemString_To_NewTCharArray(pField.Name);
        p->eFieldType = SellazaFieldType(pField.Type);
        p->szValue = Module.SystemString_To_NewTCharArray(pField.Value ?? string.Empty);
        return p;
    }

    // The field type that SellazaFieldType maps to this code; Unknown for a code that none maps to.
    private static FieldType ToFieldType(int iFieldType)
    {
        // Calls SellazaFieldType on each type from Unknown to Email in order and returns the first
        // match.
        for (FieldType type = FieldType.Unknown; type <= FieldType.Email; type++)
        {
            if (SellazaFieldType(type) == iFieldType)
                return type;
        }
        // A code that no type in the range maps to, such as 12, falls back to Unknown.
        return FieldType.Unknown;
    }

    /// <summary>
    /// Starts receiving a new record of the tool's kind.
    /// </summary>
    public bool AddEntity(int eType)
    {
        return this.Call("AddEntity " + eType, () =>
        {
            // Cleared first, so a failed call leaves no record current for UpdateField.
            this.m_pCurrentEntity = null;
            Act.Devices.Entities.External.EntityType type = this.ToActType(eType);
            if (type == Act.Devices.Entities.External.EntityType.Invalid)
                throw new ArgumentException("Unknown record kind " + eType);
            // Called only for its check, which throws when not logged on.
            this.Session();
            // The new record lives only in memory until UpdateEntity saves it.
            this.m_pCurrentEntity = new Entity(type);
            this.m_eEntityType = eType;
            this.m_bAddingRecord = true;
            return true;
        });
    }

    /// <summary>
    /// Starts receiving changes to a record already in the database.
    /// </summary>
    public unsafe bool EditEntity(int eType, sbyte* szUniqueId)
    {
        string psUniqueId = new String(szUniqueId);
        return this.Call("EditEntity " + eType + " " + psUniqueId, () =>
        {
            // Cleared before the fetch, so a failed GetEntity leaves no stale record current.
            this.m_pCurrentEntity = null;
            // The kind is not checked here, so an unknown code reaches GetEntity as Invalid.
            this.m_pCurrentEntity = this.Session().GetEntity(this.ToActType(eType), psUniqueId);
            this.m_eEntityType = eType;
            this.m_bAddingRecord = false;
            return true;
        });
    }

    public unsafe bool DeleteEntity(int eType, sbyte* szUniqueId)
    {
        string psUniqueId = new String(szUniqueId);
        return this.Call("DeleteEntity " + eType + " " + psUniqueId, () =>
        {
            this.Session().DeleteEntity(this.ToActType(eType), psUniqueId);
            // Drops the current record when it is the one just deleted, so UpdateField and
            // UpdateEntity cannot reach it.
            if (this.m_pCurrentEntity != null && this.m_pCurrentEntity.ID == psUniqueId)
                this.m_pCurrentEntity = null;
            return true;
        });
    }

    /// <summary>
    /// Sets a field of the record being received; a field it lacks is added with the type of the
    /// tool's field code.
    /// </summary>
    public unsafe bool UpdateField(SellazaAct7Field* pField)
    {
        return this.Call("UpdateField", () =>
        {
            if (this.m_pCurrentEntity == null)
                throw new InvalidOperationException("No record is being received");
            string psName = new String(pField->szName);
            Field field = this.m_pCurrentEntity[psName];
            if (field == null)
            {
                // A field the record lacks is created with the type that ToFieldType finds for the
                // tool's code.
                field = new Field { Name = psName, Type = ToFieldType(pField->eFieldType) };
                this.m_pCurrentEntity.Fields.Add(field);
            }
            // The value is held only in memory; nothing reaches the database before UpdateEntity.
            field.Value = new String(pField->szValue);
            return true;
        });
    }

    /// <summary>
    /// Saves the record being received; it stays current, so GetField gives a new record's ID.
    /// </summary>
    public bool UpdateEntity()
    {
        return this.Call("UpdateEntity", () =>
        {
            if (this.m_pCurrentEntity == null)
                throw new InvalidOperationException("No record is being received");
            // If SaveEntity throws, the record stays current and still counts as new.
            this.Session().SaveEntity(this.m_pCurrentEntity);
            this.m_bAddingRecord = false;
            return true;
        });
    }

    /// <summary>
    /// Drops the record being received; the error log tells which and why.
    /// </summary>
    public bool FailEntityReceive(int iFailType)
    {
        return this.Call("FailEntityReceive " + iFailType, () =>
        {
            // A new record shows as "(new)"; otherwise the current record's ID appears, or nothing
            // if no record is current.
            this.WriteErrorLog("Record " + (this.m_bAddingRecord ? "(new)" : this.m_pCurrentEntity?.ID) + " of kind " + this.m_eEntityType + " not received: failure " + iFailType);
            this.m_pCurrentEntity = null;
            this.m_bAddingRecord = false;
            return true;
        });
    }

    public void SetLastSyncTime(DateTime dtTime)
    {
        // BeginSynchronization and HasDatabaseChanged both read this time, so it must be set
        // before them; it is logged in sortable form, yyyy-MM-ddTHH:mm:ss.
        this.Log("SetLastSyncTime " + dtTime.ToString("s"));
        this.m_dtLastSyncTime = dtTime;
    }

    public bool HasDatabaseChanged()
    {
        return this.Call("HasDatabaseChanged", () => this.Session().HasChangedSince(this.m_dtLastSyncTime));
    }

    public bool SetDOH(bool bDoDOH)
    {
        return this.Call("SetDOH " + bDoDOH, () =>
        {
            this.Session().SetDOH(bDoDOH);
            return true;
        });
    }

    public string GetUserID()
    {
        return this.Call("GetUserID", () => this.Session().GetUserID());
    }

    public string GetMyRecordID()
    {
        return this.Call("GetMyRecordID", () => this.Session().GetMyRecordID());
    }

    // A preference the user lacks reads as false, 0 or null.
    public bool GetUserPreferenceBool(string psPreference)
    {
        // Text that does not parse, such as "yes", throws a FormatException that Call also turns
        // into false.
        return this.Call("GetUserPreferenceBool " + psPreference, () => Convert.ToBoolean(this.Session().GetUserPreference(psPreference), CultureInfo.InvariantCulture));
    }

    public double GetUserPreferenceDouble(string psPreference)
    {
        // The invariant culture reads "2.5" as 2.5 whatever the machine's locale; text that fails
        // to parse gives 0.
        return this.Call("GetUserPreferenceDouble " + psPreference, () => Convert.ToDouble(this.Session().GetUserPreference(psPreference), CultureInfo.InvariantCulture));
    }

    public int GetUserPreferenceInt(string psPreference)
    {
        // "2.5" or a number past the int range throws, and Call turns that into 0.
        return this.Call("GetUserPreferenceInt " + psPreference, () => Convert.ToInt32(this.Session().GetUserPreference(psPreference), CultureInfo.InvariantCulture));
    }

    public string GetUserPreferenceString(string psPreference)
    {
        return this.Call("GetUserPreferenceString " + psPreference, () => this.Session().GetUserPreference(psPreference));
    }

    public string GetHistoryTypes()
    {
        return this.Call("GetHistoryTypes", () => this.Session().GetHistoryTypes());
    }

    /// <summary>
    /// True while the CRM's framework is within its expiration date.
    /// </summary>
    public bool CheckExpirationDate()
    {
        return this.Call("CheckExpirationDate", () =>
        {
            // Compares against the local machine time from GetServerDateTime.
            bool bValid = this.Session().ExpirationDate > this.GetServerDateTime();
            if (!bValid)
                this.Log("CheckExpirationDate: expired");
            return bValid;
        });
    }

    /// <summary>
    /// Checks that the CRM's device synchronization answers on this machine; the log tells the
    /// outcome.
    /// </summary>
    public bool SynchronizeTest()
    {
        return this.Call("SynchronizeTest", () =>
        {
            // Only makes a new sync object and asks it for the recent databases; an exception from
            // either step turns the test into false.
            this.m_pSyncDevice = new DeviceSynchronization();
            this.Log("SynchronizeTest: passed; recent databases: " + this.m_pSyncDevice.GetActMruPads());
            return true;
        });
    }

    // Runs one call of the sync tool: logs it, and keeps a failure for GetLastACTError and the error
    // log, the call then answering failed.
    private T Call<T>(string psCall, Func<T> call, T failed = default(T))
    {
        // Logged before the call runs, so the log shows the attempt even when it fails.
        this.Log(psCall);
        try
        {
            return call();
        }
        catch (Exception ex)
        {
            this.HandleException(psCall, ex);
            // By default failed is default(T): false, null or IntPtr.Zero for the types this class
            // passes.
            return failed;
        }
    }

    private unsafe void HandleException(string psCall, Exception ex)
    {
        // Kind 1 is a failure the CRM's framework raised, kind 2 any other.
        this.m_iExceptionType = ex.Source == "Act.Devices" ? 1 : 2;
        // Copied to the module-wide value as well as kept in the field.
        Module.g_iExceptionType = this.m_iExceptionType;
        // Frees the previous error text before replacing it, so only the latest failure is kept.
        Module.delete(Module.g_tcLastError);
        Module.g_tcLastError = Module.SystemString_To_NewTCharArray(ex.Message);
        this.Log(psCall + " failed: " + ex.Message);
        this.WriteErrorLog(psCall + ": " + ex.Message);
    }

    private unsafe void Log(string psText)
    {
        if (this.IsLogEnabled())
            File.AppendAllText(new String(Module.g_tcLogPath), DateTime.Now.ToString("s") + " " + psText + Environment.NewLine);
    }

    private unsafe void WriteErrorLog(string psText)
    {
        // Writes only when the error log path is set and not empty, in the same line format as
        // Log.
        if (Module.g_tcErrorLogPath != null && Module.strlen(Module.g_tcErrorLogPath) > 0)
            File.AppendAllText(new String(Module.g_tcErrorLogPath), DateTime.Now.ToString("s") + " " + psText + Environment.NewLine);
    }
}
