using System;

/// <summary>
/// Bridges the sync tool's integer record and field kinds to the device-synchronization types and
/// holds the per-session state: current entity, field cursor and send/receive mode.
/// </summary>
internal class SellazaAct7SyncAPI
{
    private Act.Devices.Synchronization.DeviceSynchronization m_pSyncDevice;
    private string m_psDatabase;
    private string m_psUserName;
    private string m_psPassword;
    private string m_psSyncSetId;
    private bool m_bDoingSync;
    private bool m_bLoggedIn;
    private bool m_bSendMode;
    private bool m_bInInitialize;
    private Act.Devices.Entities.Entity m_pCurrentEntity;
    private int m_iCurrentField;
    private int m_eEntityType;
    private bool m_bAddingRecord;
    private int m_iExceptionType;
    private DateTime m_dtLastSyncTime;

    public SellazaAct7SyncAPI()
    {
        this.m_pSyncDevice = null;
        this.m_psDatabase = null;
        this.m_psUserName = null;
        this.m_psPassword = null;
        this.m_bDoingSync = false;
        this.m_bLoggedIn = false;
        // A new instance starts in send mode, so GetSendMode returns true until something changes
        // this flag.
        this.m_bSendMode = true;
        this.m_bInInitialize = false;
        this.m_pCurrentEntity = null;
        this.m_iCurrentField = 0;
        this.m_bAddingRecord = false;
        // The default entity kind is 9, which ToActType maps to EntityType.User.
        this.m_eEntityType = 9;
    }

    public Act.Devices.Entities.Entity GetCurrentEntity()
    {
        return this.m_pCurrentEntity;
    }

    /// <summary>
    /// Maps an Act field type to the tool's field code; any kind not listed, including the one at
    /// switch value 11, falls back to 11.
    /// </summary>
    public static int SellazaFieldType(Act.Devices.Entities.FieldType type)
    {
        int num = 11;
        // Adding 1 lets the enum value -1 land on case 0, so every case label is one above the
        // enum value it matches.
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
        // This is the local clock of the machine running this code, not a time read from the
        // database.
        DateTime time = DateTime.Now;
        return time;
    }

    public bool GetSendMode()
    {
        return this.m_bSendMode;
    }

    private Act.Devices.Entities.External.EntityType ToActType(int eSellazaType)
    {
        Act.Devices.Entities.External.EntityType type = Act.Devices.Entities.External.EntityType.Invalid;
        // The shift by 1 means tool kind -1 maps to Invalid and kinds 0 to 9 map in order from
        // Account to User; anything else stays Invalid.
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
    /// Inverse of ToActType: a null entity, or an entity kind outside the mapped range, gives -1.
    /// </summary>
    private int ToSellazaType(Act.Devices.Entities.Entity pEntity)
    {
        int num = -1;
        if (pEntity != null)
        {
            // The cast to short wraps before the switch, so an out-of-range kind falls through and
            // keeps -1.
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
        // Logging counts as on only when the path pointer is non-null and the path holds at least
        // one character.
        return (((Module.g_tcLogPath != null) && (Module.strlen(Module.g_tcLogPath) > 0)) ? true : false);
    }
}
