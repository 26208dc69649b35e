// Stand-in for the CRM's device synchronization API (Act.Devices.Synchronization): the members the
// install helper calls, each answered from the pad file (Pad.cs) that LogOn opens; what they change
// is written back to it. The sync bridge's session members are in Session.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Act.Devices.Synchronization
{
    public enum eLogonResult { LogOnSuccessful, IDOrPasswordError, DatabaseLocked, SchemaMismatch, OtherError }

    public enum SyncDeviceType { PocketAct }

    public enum SyncExtendedDataType { Contact_Action, History_Action, Contact_Filter_Direction, History_Filter_Direction }

    public enum SyncExtendedDataValueType { Task, Filter }

    public partial class DeviceSynchronization
    {
        // The CRM's most-recently-used databases: one '|'-separated value in HKCU, newest first.
        const string MruKey = @"HKEY_CURRENT_USER\Software\Act.Devices", MruValue = "DatabaseMRU";

        internal Pad pad;        // the database LogOn opened
        internal XElement user;  // the user logged on to it
        XElement syncSet;        // the current sync set

        public string GetActMruPads()
        {
            return (string)Registry.GetValue(MruKey, MruValue, null) ?? "";
        }

        // Opens the pad and checks the user; a database that opens goes to the front of the MRU list,
        // by its full path.
        public void LogOn(string padFile, string userName, string password, out eLogonResult result)
        {
            Pad opened;
            try
            {
                opened = Pad.Load(padFile);
            }
            catch (Exception)
            {
                result = eLogonResult.OtherError;
                return;
            }
            XElement found = opened.User(userName);
            if ((bool?)opened.Root.Attribute("locked") == true)
                result = eLogonResult.DatabaseLocked;
            else if ((string)opened.Root.Attribute("schema") != Pad.Schema)
                result = eLogonResult.SchemaMismatch;
            else if (found == null || !Pad.SameText((string)found.Attribute("password") ?? "", password))
                result = eLogonResult.IDOrPasswordError;
            else
            {
                result = eLogonResult.LogOnSuccessful;
                pad = opened;
                user = found;
                FirstSyncSet();
                string fullPath = Path.GetFullPath(padFile);
                IEnumerable<string> others = GetActMruPads().Split('|').Where(p => p != "" && !Pad.SameText(p, fullPath));
                Registry.SetValue(MruKey, MruValue, string.Join("|", new[] { fullPath }.Concat(others)));
            }
        }

        string UserID => (string)user.Attribute("id");

        public string SyncSetID => (string)syncSet?.Attribute("id");

        public bool CanCurrentUserSync => (bool?)user.Attribute("canSync") == true;

        public string RoleName => (string)user.Attribute("role");

        public bool IsSyncEnabled()
        {
            return (bool?)pad.Root.Attribute("syncEnabled") == true;
        }

        public void EnableSync()
        {
            pad.Root.SetAttributeValue("syncEnabled", true);
            pad.Save();
        }

        // Makes the user's first sync set the current one; false when the user has none.
        public bool FirstSyncSet()
        {
            syncSet = pad.Items("syncSets").FirstOrDefault(s => (string)s.Attribute("user") == UserID);
            return syncSet != null;
        }

        public int GetContactCount(Guid syncSetID)
        {
            return pad.Items("syncSets").First(s => new Guid((string)s.Attribute("id")) == syncSetID).Elements("member").Count();
        }

        // The default sync set holds every contact of the database.
        public void CreateDefaultSyncSet()
        {
            AddSyncSet("Default", Contacts());
        }

        // The record-manager sync set holds the contacts whose record manager is the current user.
        public void CreateRecordManagerSyncSet()
        {
            AddSyncSet("RecordManager", Contacts().Where(c => (string)c.Attribute("manager") == UserID));
        }

        IEnumerable<XElement> Contacts()
        {
            return pad.Items("entities").Where(e => (string)e.Attribute("type") == "Contact");
        }

        void AddSyncSet(string kind, IEnumerable<XElement> contacts)
        {
            syncSet = new XElement("syncSet", new XAttribute("id", Guid.NewGuid()), new XAttribute("user", UserID), new XAttribute("kind", kind),
                contacts.Select(c => new XElement("member", new XAttribute("id", (string)c.Attribute("id")))));
            pad.Section("syncSets").Add(syncSet);
            pad.Save();
        }

        // Registers the user's device (known by its unique ID) on a sync set; returns the device's ID.
        public string RegisterDevice(string syncSetID, SyncDeviceType type, string uniqueID)
        {
            XElement device = pad.Items("devices").FirstOrDefault(d => (string)d.Attribute("unique") == uniqueID && (string)d.Attribute("user") == UserID);
            if (device == null)
                pad.Section("devices").Add(device = new XElement("device", new XAttribute("id", Guid.NewGuid()), new XAttribute("user", UserID), new XAttribute("unique", uniqueID)));
            device.SetAttributeValue("type", type);
            device.SetAttributeValue("syncSet", syncSetID);
            pad.Save();
            return (string)device.Attribute("id");
        }

        public void SetExtendedDataValue(Guid deviceID, SyncExtendedDataType name, SyncExtendedDataValueType type, int value)
        {
            XElement device = pad.Items("devices").First(d => new Guid((string)d.Attribute("id")) == deviceID);
            device.Elements("extended").Where(x => (string)x.Attribute("name") == name.ToString()).Remove();
            device.Add(new XElement("extended", new XAttribute("name", name), new XAttribute("type", type), new XAttribute("value", value)));
            pad.Save();
        }
    }
}
