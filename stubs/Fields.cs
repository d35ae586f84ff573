// Stand-in for the CRM host framework (not the host itself): field definitions, pick lists and database locking.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.ComponentModel;

namespace Act.Framework.Database
{
    public enum DatabaseLockReason { Customization = 0 }

    public enum FieldDescriptorAccess { Read = 0 }

    // The definition of a field of the database (not a record's field value), over the schema's
    // descriptor of that field.
    public class FieldDescriptor
    {
        internal readonly DBFieldDescriptor Field;

        internal FieldDescriptor(DBFieldDescriptor field)
        {
            Field = field;
            IsReadOnly = field.ReadOnly;
        }

        public bool AllowEmpty => Field.AllowEmpty;
        public AttributeCollection Attributes => Field.Attributes;
        public bool IsPrimary => Field.Primary;
        // Changed here; the schema takes it when the field is saved.
        public bool IsReadOnly { get; set; }
        public bool IsTracked => Field.Tracked;
        // The field's name: its alias where it has one ("OPPORTUNITY FIELD 1"), else its display name.
        public string Name => Field.AliasName;

        // The size in bytes: two per character.
        public int GetSize() => Field.Length * 2;
    }

    public class FieldDescriptorCollection
    {
        private readonly List<FieldDescriptor> items;

        internal FieldDescriptorCollection(IEnumerable<FieldDescriptor> fields) { items = fields.ToList(); }

        public int Count => items.Count;
        public FieldDescriptor this[int index] => items[index];

        // By field name; an unknown name throws, as the host does.
        public FieldDescriptor this[string name] =>
            items.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("No field named " + name + ".");
    }

    public class FieldManager
    {
        internal readonly ActFramework Framework;

        internal FieldManager(ActFramework framework) { Framework = framework; }

        // The entity of each record type, in RecordType's numbering.
        internal static readonly string[] Entities = { "CONTACT", "COMPANY", "GROUP", "OPPORTUNITY", "PRODUCT" };

        // The fields of a record type, from the database's schema of that entity.
        public FieldDescriptorCollection GetFields(RecordType recordType) =>
            new FieldDescriptorCollection(Framework.Schema(Entities[(int)recordType]).Select(f => new FieldDescriptor(f)));

        public FieldDescriptorCollection GetFields(RecordType recordType, FieldDescriptorAccess access) => GetFields(recordType);

        // Stores the changed definition in the schema.
        public void Save(FieldDescriptor field) { field.Field.ReadOnly = field.IsReadOnly; }
    }

    public class DatabaseManager
    {
        internal readonly ActFramework Framework;

        internal DatabaseManager(ActFramework framework) { Framework = framework; }

        // Why the database is locked, or null when it is not.
        internal DatabaseLockReason? Lock;

        public void LockDatabase(DatabaseLockReason reason) { Lock = reason; }
        public void UnlockDatabase() { Lock = null; }
    }

    public class PickList
    {
        internal PickList(Guid id, string name)
        {
            ID = id;
            Name = name;
        }

        internal readonly Guid ID;

        public string Name { get; }
    }

    public class PickListManager
    {
        internal readonly ActFramework Framework;

        internal PickListManager(ActFramework framework) { Framework = framework; }

        // A field's pick list bears the name of the first field that uses it; null for an unknown id.
        public PickList GetPickList(Guid id) =>
            FieldManager.Entities.SelectMany(e => Framework.Schema(e))
                .Where(f => f.Attributes.OfType<PickListAttribute>().Any(a => a.PickListID == id))
                .Select(f => new PickList(id, f.DisplayName))
                .FirstOrDefault();
    }
}
