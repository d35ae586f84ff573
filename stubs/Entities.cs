// Stand-in for the CRM host framework (not the host itself): the record base classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.ComponentModel;

namespace Act.Framework.Entities
{
    public class Entity
    {
        public Guid ID { get; internal set; } = Guid.NewGuid();
    }

    // A manager of one kind of record; its field descriptors come from the database's schema.
    public class EntityManager
    {
        internal readonly ActFramework Framework;
        internal readonly string Entity;

        internal EntityManager(ActFramework framework, string entity)
        {
            Framework = framework;
            Entity = entity;
        }

        public DBFieldDescriptor[] GetFieldDescriptors() => Framework.Schema(Entity);

        internal T[] Descriptors<T>() where T : DBFieldDescriptor => GetFieldDescriptors().Cast<T>().ToArray();
    }

    // A list of records, as the host hands them out.
    public class EntityList<T> : IEnumerable<T>
    {
        internal readonly List<T> Items;

        internal EntityList(IEnumerable<T> items) { Items = items.ToList(); }

        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}

namespace Act.Framework.MutableEntities
{
    // A record: its field values are kept by column name; Update saves it.
    public class MutableEntity : Act.Framework.Entities.Entity
    {
        internal readonly ActFramework Framework;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal MutableEntity(ActFramework framework, string entityName)
        {
            Framework = framework;
            EntityName = entityName;
        }

        public string EntityName { get; }

        internal virtual object Read(string column) => values.TryGetValue(column, out var v) ? v : null;

        internal virtual void Write(string column, object value) { values[column] = value; }

        internal T Get<T>(string column) => Read(column) is T v ? v : default(T);

        public virtual void Update() { Framework.Save(this); }
    }
}
