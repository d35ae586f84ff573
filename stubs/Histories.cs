// Stand-in for the CRM host framework (not the host itself): histories and notes.
using System;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework.Histories
{
    // The kind of a history (call, meeting, ...), as the caller hands it in.
    public class HistoryType
    {
        public HistoryType(string name) { Name = name; }

        internal readonly string Name;
    }

    public class History : MutableEntity
    {
        internal History(ActFramework framework) : base(framework, "History") { }

        public Attachment Attachment { get; set; }
        public CompanyList CompanyList { get; set; }
        public Guid CreateUserID { get; set; }
        public string Details { get => Get<string>("DETAILS"); set => Write("DETAILS", value); }
        public DateTime EndTime { get; set; }
        public GroupList GroupList { get; set; }
        public HistoryType HistoryType { get; set; }
        public bool IsPrivate { get => Get<bool>("ISPRIVATE"); set => Write("ISPRIVATE", value); }
        public Guid ManageUserID { get; set; }
        public OpportunityList OpportunityList { get; set; }
        public string Regarding { get => Get<string>("REGARDING"); set => Write("REGARDING", value); }
        public DateTime StartTime { get => Get<DateTime>("STARTDATETIME"); set => Write("STARTDATETIME", value); }
    }

    public class HistoryManager : EntityManager
    {
        internal HistoryManager(ActFramework framework) : base(framework, "HISTORY") { }

        public History CreateHistory() => throw new NotImplementedException();

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details) => throw new NotImplementedException();

        public History CreateHistory(ContactList contacts, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details) => throw new NotImplementedException();

        public History CreateHistory(ContactList contacts, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment) => throw new NotImplementedException();

        public History CreateHistory(GroupList groups, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment, Guid createUserId) => throw new NotImplementedException();

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities,
            Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details,
            Attachment attachment, Guid createUserId, Guid manageUserId) => throw new NotImplementedException();
    }
}

namespace Act.Framework.Notes
{
    public enum SystemNoteType { Call = 0, flNotes = 1 }

    public class NoteType
    {
        public NoteType(SystemNoteType systemType) { SystemType = systemType; }

        internal NoteType(string name) { Name = name; }

        internal readonly SystemNoteType? SystemType;

        public string Name { get; }
    }

    public class Note : MutableEntity
    {
        internal Note(ActFramework framework) : base(framework, "Note") { }

        public CompanyList CompanyList { get; set; }
        public ContactList ContactList { get; set; }
        public Guid CreateUserID { get; set; }
        public GroupList GroupList { get; set; }
        public bool IsPrivate { get => Get<bool>("ISPRIVATE"); set => Write("ISPRIVATE", value); }
        public Guid ManageUserID { get; set; }
        public OpportunityList OpportunityList { get; set; }
    }

    public class NoteManager : EntityManager
    {
        internal NoteManager(ActFramework framework) : base(framework, "NOTE") { }

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, Contact contact) => throw new NotImplementedException();

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts) => throw new NotImplementedException();

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, Attachment attachment) =>
            throw new NotImplementedException();

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, GroupList groups,
            CompanyList companies, OpportunityList opportunities, Attachment attachment, Guid createUserId, Guid manageUserId) =>
            throw new NotImplementedException();

        public NoteType[] GetNoteTypes() => throw new NotImplementedException();
    }
}
