// Stand-in for the CRM's database: a "pad" file in a plain XML format that this stand-in defines.
// Every answer of the Act.Devices stand-in is computed from this file, and what the calls change is
// written back to it. DEMO.PAD beside this file is a sample.
//
// <pad schema="7.0" locked="false" syncEnabled="false">
//   <users>
//     <user id="U1" name="Chris" password="secret" role="Administrator" canSync="true" contact="C1">
//       <preference name="..." value="..." />
//     </user>
//   </users>
//   <entities>
//     <entity type="Contact" id="C1" manager="U1" modified="2026-01-01T00:00:00">
//       <field name="FirstName" type="String">Chris</field>
//     </entity>
//   </entities>
//   <customFields> <field name="..." type="..." /> </customFields>
//   <historyTypes> <historyType id="1" name="Call Completed" /> </historyTypes>
//   <syncSets> <syncSet id="{guid}" user="U1" kind="Default|RecordManager"> <member id="C1" /> </syncSet> </syncSets>
//   <devices>
//     <device id="{guid}" user="U1" unique="..." type="PocketAct" syncSet="{guid}">
//       <extended name="Contact_Action" type="Task" value="5" />
//     </device>
//   </devices>
// </pad>
//
// schema is the database's schema version (this stand-in serves Pad.Schema); locked marks a
// database that is locked; syncEnabled is whether the database may sync with devices. A user's
// role is the role name (Administrator, Manager, ...) and canSync whether the user may sync. A
// contact's manager is the id of its record manager. A user's sync sets are those whose user is
// the user's id, the first one being current at logon; a Default sync set holds every contact, a
// RecordManager one the contacts the user manages. A device is the user's handheld with its
// unique ID, the sync set it syncs with and its extended settings (name: SyncExtendedDataType,
// type: SyncExtendedDataValueType). Names and passwords compare case-insensitively.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Act.Devices
{
    internal partial class Pad
    {
        public const string Schema = "7.0";

        public readonly string FilePath;
        public readonly XDocument Document;

        private Pad(string path, XDocument document)
        {
            FilePath = path;
            Document = document;
        }

        public XElement Root => Document.Root;

        public static Pad Load(string path)
        {
            return new Pad(path, XDocument.Load(path));
        }

        public void Save()
        {
            Document.Save(FilePath);
        }

        // The child section of the root with this name, made empty when the file has none.
        public XElement Section(string name)
        {
            XElement section = Root.Element(name);
            if (section == null)
            {
                section = new XElement(name);
                Root.Add(section);
            }
            return section;
        }

        public IEnumerable<XElement> Items(string section)
        {
            return Section(section).Elements();
        }

        public XElement User(string name)
        {
            return Items("users").FirstOrDefault(u => SameText((string)u.Attribute("name"), name));
        }

        public static bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
