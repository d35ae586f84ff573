// Stand-in for the CRM host framework (not the host itself): the logged-on framework object,
// one in-memory database per instance, and its users.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;

namespace Act.Framework
{
    public enum FieldNameType { Name }

    public enum RecordType { Contact = 0, Company = 1, Group = 2, Opportunity = 3, Product = 4 }

    public class ActDatabaseInfo
    {
        public string SchemaVersion { get; internal set; } = "12.0.0.0";
    }

    public class ActFramework
    {
        internal readonly List<MutableEntity> Records = new List<MutableEntity>();
        private readonly Dictionary<string, DBFieldDescriptor[]> schema = new Dictionary<string, DBFieldDescriptor[]>();

        // The host's log-on: the database opened and its users, the first one logged on.
        public ActFramework(string database, params string[] userNames)
        {
            // Logs on as part of construction, with a database name and user names, and logs on
            // the first user named; the library's ActFramework is instead created empty and logged
            // on afterwards through its LogOn method.
            CurrentDatabase = database;
            ActDatabase = new ActDatabaseInfo();
            Contacts = new ContactManager(this);
            Companies = new CompanyManager(this);
            Groups = new GroupManager(this);
            Users = new UserManager(this, userNames);
            CurrentUser = Users.Users.FirstOrDefault();
            Activities = new ActivityManager(this);
            CalendarDelegates = new CalendarDelegates(this);
            CustomEntities = new CustomEntityManager(this);
            Database = new DatabaseManager(this);
            Fields = new FieldManager(this);
            Histories = new HistoryManager(this);
            Lookups = new LookupManager(this);
            Notes = new NoteManager(this);
            Opportunities = new OpportunityManager(this);
            PickLists = new PickListManager(this);
            Products = new ProductManager(this);
            SchemaMetaData = new SchemaMetaDataInfo(this);
            StageManager = new StageManagerInfo(this);
            SupplementalFileManager = new SupplementalFileManagerInfo(this);
            SessionManager = new Act.Data.SessionManager(this);
            // The host's installer records its update level where the opportunity field list reads it.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\ACT\\ACT7Updater"))
                key.SetValue("LastAppliedUpdateVersion", ActDatabase.SchemaVersion);
        }

        public ActDatabaseInfo ActDatabase { get; }
        public ActivityManager Activities { get; }
        public CalendarDelegates CalendarDelegates { get; }
        public CompanyManager Companies { get; }
        public ContactManager Contacts { get; }
        public string CurrentDatabase { get; }
        public User CurrentUser { get; }
        public CustomEntityManager CustomEntities { get; }
        public DatabaseManager Database { get; }
        public FieldManager Fields { get; }
        public GroupManager Groups { get; }
        public HistoryManager Histories { get; }
        public LookupManager Lookups { get; }
        public NoteManager Notes { get; }
        public OpportunityManager Opportunities { get; }
        public PickListManager PickLists { get; }
        public ProductManager Products { get; }
        public SchemaMetaDataInfo SchemaMetaData { get; }
        public object SessionManager { get; }
        public StageManagerInfo StageManager { get; }
        public SupplementalFileManagerInfo SupplementalFileManager { get; }
        public UserManager Users { get; }

        // Saves a record (new or changed) in the in-memory database, stamping its create date on
        // the first save and its edit date on every save.
        internal void Save(MutableEntity entity)
        {
            var now = DateTime.Now;
            if (!Records.Contains(entity))
            {
                Records.Add(entity);
                entity.Write("CREATEDATE", now);
            }
            entity.Write("EDITDATE", now);
        }

        internal IEnumerable<T> Saved<T>() where T : MutableEntity => Records.OfType<T>();

        // The field descriptors of an entity ("CONTACT", "COMPANY", ...), one set per database.
        internal DBFieldDescriptor[] Schema(string entity)
        {
            entity = entity.ToUpperInvariant();
            if (!schema.TryGetValue(entity, out var fields))
                schema[entity] = fields = Act.Framework.ComponentModel.Schema.Build(entity);
            return fields;
        }
    }
}

namespace Act.Framework.Users
{
    public class User
    {
        public string DisplayName { get; internal set; }
        public string UserLogOn { get; internal set; }
        public Guid ID { get; } = Guid.NewGuid();
        // The user's own contact record.
        public Guid MyRecord { get; internal set; }
    }

    public class UserManager
    {
        internal UserManager(ActFramework framework, string[] names)
        {
            Users = names.Select(n =>
            {
                var me = framework.Contacts.CreateContact();
                me.FullName = n;
                me.Update();
                return new User { DisplayName = n, UserLogOn = n.Replace(" ", "").ToLowerInvariant(), MyRecord = me.ID };
            }).ToArray();
        }

        public User[] Users { get; }

        public User GetUser(string name) =>
            Users.FirstOrDefault(u => string.Equals(u.DisplayName, name, StringComparison.OrdinalIgnoreCase)
                                   || string.Equals(u.UserLogOn, name, StringComparison.OrdinalIgnoreCase));

        public User GetUser(Guid id) => Users.FirstOrDefault(u => u.ID == id);
    }
}
