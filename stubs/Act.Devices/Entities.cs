// Stand-in for the CRM's entity types (Act.Devices.Entities): a record of the pad file with its kind,
// its ID and its fields, as the device synchronization hands them out and takes them back.
using System.Collections.Generic;

namespace Act.Devices.Entities.External
{
    public enum EntityType
    {
        Invalid = -1,
        Account = 0,
        Attachment,
        AttachmentContentPlainText,
        Contact,
        Event,
        History,
        Note,
        Opportunity,
        Task,
        User
    }
}

namespace Act.Devices.Entities
{
    // The kind of a field's value; a pad file names it in the field's type attribute.
    public enum FieldType
    {
        Unknown = -1,
        String = 0,
        Memo,
        Number,
        Currency,
        Decimal,
        Date,
        Time,
        DateTime,
        Boolean,
        Phone,
        Picture,
        Email
    }

    public class Field
    {
        public string Name { get; set; }
        public FieldType Type { get; set; }
        public string Value { get; set; }
    }

    public class Entity
    {
        public Entity(External.EntityType type)
        {
            EntityType = type;
        }

        public External.EntityType EntityType { get; }

        // Null until the record is first saved.
        public string ID { get; internal set; }

        public List<Field> Fields { get; } = new List<Field>();

        // The field with this name (compared case-insensitively), or null.
        public Field this[string name] => Fields.Find(f => Pad.SameText(f.Name, name));
    }
}
