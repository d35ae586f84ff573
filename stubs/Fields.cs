// Stand-in for the CRM host framework (not the host itself): field definitions, pick lists and database locking.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Act.Framework.Database
{
    public enum DatabaseLockReason { Customization = 0 }

    public enum FieldDescriptorAccess { Read = 0 }

    // The definition of a field of the database (not a record's field value).
    public class FieldDescriptor
    {
        private readonly int size;

        internal FieldDescriptor(string name, int size, AttributeCollection attributes)
        {
            Name = name;
            this.size = size;
            Attributes = attributes;
        }

        public bool AllowEmpty { get; internal set; }
        public AttributeCollection Attributes { get; }
        public bool IsPrimary { get; internal set; }
        public bool IsReadOnly { get; set; }
        public bool IsTracked { get; internal set; }
        public string Name { get; }

        public int GetSize() => size;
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

        public FieldDescriptorCollection GetFields(RecordType recordType) => throw new NotImplementedException();
        public FieldDescriptorCollection GetFields(RecordType recordType, FieldDescriptorAccess access) => throw new NotImplementedException();
        public void Save(FieldDescriptor field) => throw new NotImplementedException();
    }

    public class DatabaseManager
    {
        internal readonly ActFramework Framework;

        internal DatabaseManager(ActFramework framework) { Framework = framework; }

        public void LockDatabase(DatabaseLockReason reason) => throw new NotImplementedException();
        public void UnlockDatabase() => throw new NotImplementedException();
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

        public PickList GetPickList(Guid id) => throw new NotImplementedException();
    }
}
