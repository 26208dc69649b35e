// Stand-in for the CRM's handheld conduit helpers (Act.Devices.UI.Custom and Conduit.Config): the
// handheld's configuration, filled from the pad that DevAPI logs on to and saved into the handheld
// user's directory, and a plain Windows Forms wait form.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Act.Devices.Conduit.Config;
using Act.Devices.Synchronization;

namespace Act.Devices.Conduit.Config
{
    public enum eConduitType { Pocket }

    public class DBDef
    {
        public string fileName, userName, password;
    }

    public class ActField
    {
        public string name, type;
    }

    public class HistoryType
    {
        public string id, name;
    }

    // The handheld's configuration, saved as XML.
    public class ConduitConfig
    {
        public DBDef dbDef = new DBDef();
        public List<DBDef> databaseMRU = new List<DBDef>();
        public string UniquePalmID, DBID, DBIDAddressBook, DBIDDateBook;
        public bool PPCDOHNextActivity, PPCDOHNextContact;
        public List<ActField> CustomFields = new List<ActField>();
        public List<HistoryType> HistoryTypes = new List<HistoryType>();

        public void FillConfigCustomFields(eConduitType conduit, List<ActField> fields)
        {
            CustomFields = new List<ActField>(fields);
        }
    }
}

namespace Act.Devices.UI.Custom
{
    public class ActCommon
    {
        // The file the Pocket PC conduit keeps its configuration in.
        const string ConfigFile = "ActLinkForPPC.cfg";

        readonly string userDirectory;
        public readonly ConduitConfig Config = new ConduitConfig();
        public readonly DeviceSynchronization DevAPI = new DeviceSynchronization();
        public List<ActField> ActFields { get; private set; }

        // This stand-in starts every configuration empty, whatever loadConfig says.
        public ActCommon(eConduitType conduit, string userDirectory, string uniqueID, bool loadConfig)
        {
            this.userDirectory = userDirectory;
            Config.UniquePalmID = uniqueID;
        }

        public void ActFieldsGet()
        {
            ActFields = DevAPI.pad.Items("customFields").Select(f => new ActField { name = (string)f.Attribute("name"), type = (string)f.Attribute("type") }).ToList();
        }

        public void HistoryTypesGet(bool refresh)
        {
            Config.HistoryTypes = DevAPI.pad.Items("historyTypes").Select(h => new HistoryType { id = (string)h.Attribute("id"), name = (string)h.Attribute("name") }).ToList();
        }

        public void SaveConfig()
        {
            using (FileStream file = File.Create(Path.Combine(userDirectory, ConfigFile)))
                new XmlSerializer(typeof(ConduitConfig)).Serialize(file, Config);
        }
    }

    // A plain window with a message, shown while a long task runs.
    public class WaitForm : Form
    {
        static WaitForm shown;

        public static void ShowWaitForm(string message)
        {
            shown = new WaitForm { Text = message, Size = new Size(320, 100), StartPosition = FormStartPosition.CenterScreen, ControlBox = false };
            shown.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            shown.Show();
        }

        public static void CloseWaitForm()
        {
            shown?.Close();
            shown = null;
        }
    }
}
