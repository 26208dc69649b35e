// Stand-in for the CRM's device synchronization API, part two: the session members the sync bridge
// (BradaVex.dll) calls, over the pad file (Pad.cs) that LogOn opened. A sync set's records are its
// members; a record's "modified" time (none: never) decides whether it changed since a time. SetDOH
// keeps its flag in the doh attribute of the user's device on the current sync set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Act.Devices.Entities;
using Act.Devices.Entities.External;

namespace Act.Devices.Synchronization
{
    public partial class DeviceSynchronization
    {
        Queue<Entity> sending;  // the records of the sync session still to send

        // This stand-in has no licence to go by: it reports the framework as expired.
        public DateTime ExpirationDate => DateTime.MinValue;

        public string GetUserID() => UserID;

        // The ID of the logged-on user's own contact record.
        public string GetMyRecordID() => (string)user.Attribute("contact");

        // The user's preference value, or null when the user has none of that name.
        public string GetUserPreference(string name)
        {
            return (string)user.Elements("preference").FirstOrDefault(p => Pad.SameText((string)p.Attribute("name"), name))?.Attribute("value");
        }

        // The history types as "id=name" pairs, '|'-separated.
        public string GetHistoryTypes()
        {
            return string.Join("|", pad.Items("historyTypes").Select(h => (string)h.Attribute("id") + "=" + (string)h.Attribute("name")));
        }

        // Starts a sync session on one of the user's sync sets, which becomes the current one: every
        // record of it that changed since the given time is queued for GetNextEntity.
        public void BeginSync(string syncSetID, DateTime since)
        {
            syncSet = pad.Items("syncSets").FirstOrDefault(s => Pad.SameText((string)s.Attribute("id"), syncSetID) && (string)s.Attribute("user") == UserID)
                ?? throw new InvalidOperationException("The user has no sync set " + syncSetID);
            HashSet<string> members = new HashSet<string>(syncSet.Elements("member").Select(m => (string)m.Attribute("id")));
            sending = new Queue<Entity>(pad.Items("entities").Where(e => members.Contains((string)e.Attribute("id")) && Modified(e) >= since).Select(ToEntity));
        }

        // The next record to send, or null when all were sent.
        public Entity GetNextEntity()
        {
            return sending != null && sending.Count > 0 ? sending.Dequeue() : null;
        }

        public void EndSync()
        {
            sending = null;
        }

        public bool HasChangedSince(DateTime since)
        {
            return pad.Items("entities").Any(e => Modified(e) >= since);
        }

        public Entity GetEntity(EntityType type, string id)
        {
            return ToEntity(Find(type, id));
        }

        // Writes the record and its fields to the database; a record without an ID is new: it gets one
        // and joins the current sync set.
        public void SaveEntity(Entity entity)
        {
            XElement element;
            if (entity.ID == null)
            {
                entity.ID = Guid.NewGuid().ToString();
                pad.Section("entities").Add(element = new XElement("entity", new XAttribute("type", entity.EntityType), new XAttribute("id", entity.ID)));
                syncSet?.Add(new XElement("member", new XAttribute("id", entity.ID)));
            }
            else
            {
                element = Find(entity.EntityType, entity.ID);
                element.Elements("field").Remove();
            }
            element.SetAttributeValue("modified", DateTime.Now.ToString("s"));
            element.Add(entity.Fields.Select(f => new XElement("field", new XAttribute("name", f.Name), new XAttribute("type", f.Type), f.Value ?? "")));
            pad.Save();
        }

        public void DeleteEntity(EntityType type, string id)
        {
            Find(type, id).Remove();
            pad.Items("syncSets").Elements("member").Where(m => (string)m.Attribute("id") == id).Remove();
            pad.Save();
        }

        public void SetDOH(bool doh)
        {
            XElement device = pad.Items("devices").FirstOrDefault(d => (string)d.Attribute("user") == UserID && (string)d.Attribute("syncSet") == SyncSetID)
                ?? throw new InvalidOperationException("No device of the user syncs with sync set " + SyncSetID);
            device.SetAttributeValue("doh", doh);
            pad.Save();
        }

        XElement Find(EntityType type, string id)
        {
            return pad.Items("entities").FirstOrDefault(e => (string)e.Attribute("type") == type.ToString() && (string)e.Attribute("id") == id)
                ?? throw new InvalidOperationException("The database holds no " + type + " record " + id);
        }

        static DateTime Modified(XElement entity)
        {
            return (DateTime?)entity.Attribute("modified") ?? DateTime.MinValue;
        }

        static Entity ToEntity(XElement element)
        {
            Entity entity = new Entity((EntityType)Enum.Parse(typeof(EntityType), (string)element.Attribute("type"))) { ID = (string)element.Attribute("id") };
            foreach (XElement f in element.Elements("field"))
            {
                FieldType type = Enum.TryParse((string)f.Attribute("type"), out FieldType named) ? named : FieldType.Unknown;
                entity.Fields.Add(new Field { Name = (string)f.Attribute("name"), Type = type, Value = f.Value });
            }
            return entity;
        }
    }
}
