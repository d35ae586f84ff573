// Stand-in for the CRM host framework (not the host itself): contacts, companies and groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Framework.Shared;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace Act.Framework.Shared
{
    // A record with a record manager, as contacts, companies, groups and opportunities have.
    public class ManagedEntity : MutableEntity
    {
        internal ManagedEntity(ActFramework framework, string entityName) : base(framework, entityName)
        {
            RecordManagerID = framework.CurrentUser?.ID ?? Guid.Empty;
        }

        public Guid RecordManagerID { get; private set; }

        public void SetRecordManager(User user) { RecordManagerID = user.ID; }
    }
}

namespace Act.Framework.Contacts
{
    public class Contact : ManagedEntity
    {
        internal Contact(ActFramework framework) : base(framework, "Contact") { ContactFields = new ContactFieldsCollection(this); }

        public ContactFieldsCollection ContactFields { get; }
        public string FullName { get => Get<string>("FULLNAME"); set => Write("FULLNAME", value); }
        public string FirstName => (string)Read("FIRSTNAME");
        public string LastName => (string)Read("LASTNAME");
        public string Company { get => Get<string>("COMPANYNAME"); set => Write("COMPANYNAME", value); }

        // The host keeps the full name; first and last name are its first and last word.
        internal override object Read(string column)
        {
            switch (column.ToUpperInvariant())
            {
                case "FIRSTNAME": return NameWords().FirstOrDefault() ?? "";
                case "LASTNAME": return NameWords().Skip(1).LastOrDefault() ?? "";
                default: return base.Read(column);
            }
        }

        private List<string> NameWords() => (FullName ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        internal override void Write(string column, object value)
        {
            var words = NameWords();
            string text = Convert.ToString(value)?.Trim() ?? "";
            switch (column.ToUpperInvariant())
            {
                case "FIRSTNAME":
                    if (words.Count > 1) words[0] = text; else words.Insert(0, text);
                    FullName = string.Join(" ", words.Where(w => w.Length > 0));
                    break;
                case "LASTNAME":
                    if (words.Count > 1) words[words.Count - 1] = text; else words.Add(text);
                    FullName = string.Join(" ", words.Where(w => w.Length > 0));
                    break;
                default: base.Write(column, value); break;
            }
        }
    }

    public class ContactFieldsCollection
    {
        private readonly Contact contact;
        internal ContactFieldsCollection(Contact contact) { this.contact = contact; }

        public void SetNameParts(string fullName, string first, string middle, string last)
        {
            contact.FullName = string.Join(" ", new[] { first, middle, last }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }
    }

    public class ContactList : EntityList<Contact>
    {
        internal ContactList(IEnumerable<Contact> items) : base(items) { }
    }

    public class ContactManager : EntityManager
    {
        internal ContactManager(ActFramework framework) : base(framework, "CONTACT") { }

        public Contact CreateContact() => new Contact(Framework);
        public ContactList GetContactAsContactList(Contact contact) => new ContactList(new[] { contact });
        public ContactFieldDescriptor[] GetContactFieldDescriptors() => Descriptors<ContactFieldDescriptor>();
        public ContactFieldDescriptor[] GetSecondaryContactFieldDescriptors() => Framework.Schema("SECONDARY CONTACT").Cast<ContactFieldDescriptor>().ToArray();

        /// <summary>
        /// The sort criteria are ignored here, whereas the library orders the returned list by
        /// them. IDs with no saved contact are dropped without an error.
        /// </summary>
        public ContactList GetContactsByID(SortCriteria[] sort, params Guid[] ids) =>
            new ContactList(ids.Select(id => Framework.Saved<Contact>().FirstOrDefault(c => c.ID == id)).Where(c => c != null));
    }
}

namespace Act.Framework.Companies
{
    public class Company : ManagedEntity
    {
        internal Company(ActFramework framework) : base(framework, "Company") { }

        public string Name { get => Get<string>("NAME"); set => Write("NAME", value); }
    }

    public class CompanyList : EntityList<Company>
    {
        internal CompanyList(IEnumerable<Company> items) : base(items) { }
    }

    public class CompanyManager : EntityManager
    {
        internal CompanyManager(ActFramework framework) : base(framework, "COMPANY") { }

        public Company CreateCompany() => new Company(Framework);
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors() => Descriptors<CompanyFieldDescriptor>();
    }
}

namespace Act.Framework.Groups
{
    public class Group : ManagedEntity
    {
        internal Group(ActFramework framework) : base(framework, "Group") { }

        public string Name { get => Get<string>("NAME"); set => Write("NAME", value); }
    }

    public class GroupList : EntityList<Group>
    {
        internal GroupList(IEnumerable<Group> items) : base(items) { }
    }

    public class GroupManager : EntityManager
    {
        internal GroupManager(ActFramework framework) : base(framework, "GROUP") { }

        public Group CreateGroup() => new Group(Framework);
        public GroupList GetGroupAsGroupList(Group group) => new GroupList(new[] { group });
        public GroupFieldDescriptor[] GetGroupFieldDescriptors() => Descriptors<GroupFieldDescriptor>();
    }
}
