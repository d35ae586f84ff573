// Stand-in for the CRM host framework (not the host itself): histories and notes.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

// The tests read the saved records back.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ACTFMFunctions.Tests")]

namespace Act.Framework.Histories
{
    // The kind of a history (call, meeting, ...), as the caller hands it in.
    public class HistoryType
    {
        internal HistoryType(string name) { Name = name; }

        internal readonly string Name;
    }

    // A history; created for the logged-on user, who also manages it, unless other users are given.
    public class History : MutableEntity
    {
        internal History(ActFramework framework) : base(framework, "History")
        {
            CreateUserID = ManageUserID = framework.CurrentUser?.ID ?? Guid.Empty;
        }

        internal ContactList Contacts;
        internal Guid ActivityId;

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

    // Histories are kept once Update is called, except that the call giving every link and both
    // users creates and saves the history at once.
    public class HistoryManager : EntityManager
    {
        private readonly HistoryType[] types =
            { new HistoryType("Call Completed"), new HistoryType("Meeting Held"), new HistoryType("To-Do Done"), new HistoryType("Field Changed") };

        internal HistoryManager(ActFramework framework) : base(framework, "HISTORY") { }

        // The database's history type of that name, or null.
        public HistoryType GetHistoryType(string name) =>
            types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        public History CreateHistory() => new History(Framework);

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details) =>
            CreateHistory(Framework.Contacts.GetContactAsContactList(contact), activityId, type, isPrivate, start, end, regarding, details, null);

        public History CreateHistory(ContactList contacts, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details) =>
            CreateHistory(contacts, activityId, type, isPrivate, start, end, regarding, details, null);

        public History CreateHistory(ContactList contacts, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment) =>
            new History(Framework)
            {
                Contacts = contacts, ActivityId = activityId, HistoryType = type, IsPrivate = isPrivate, StartTime = start, EndTime = end,
                Regarding = regarding, Details = details, Attachment = attachment
            };

        public History CreateHistory(GroupList groups, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment, Guid createUserId)
        {
            var history = CreateHistory(null, activityId, type, isPrivate, start, end, regarding, details, attachment);
            history.GroupList = groups;
            history.CreateUserID = history.ManageUserID = createUserId;
            return history;
        }

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities,
            Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details,
            Attachment attachment, Guid createUserId, Guid manageUserId)
        {
            var history = CreateHistory(contacts, activityId, type, isPrivate, start, end, regarding, details, attachment);
            history.GroupList = groups;
            history.CompanyList = companies;
            history.OpportunityList = opportunities;
            history.CreateUserID = createUserId;
            history.ManageUserID = manageUserId;
            history.Update();
            return history;
        }
    }
}

namespace Act.Framework.Notes
{
    public enum SystemNoteType { Call = 0, flNotes = 1 }

    public class NoteType
    {
        private static readonly Dictionary<SystemNoteType, string> Names = new Dictionary<SystemNoteType, string>
        {
            [SystemNoteType.Call] = "Call",
            [SystemNoteType.flNotes] = "Note",
        };

        public NoteType(SystemNoteType systemType)
        {
            SystemType = systemType;
            Name = Names[systemType];
        }

        internal readonly SystemNoteType SystemType;

        public string Name { get; }
    }

    // A note; created for the logged-on user, who also manages it, unless other users are given.
    public class Note : MutableEntity
    {
        internal Note(ActFramework framework) : base(framework, "Note")
        {
            CreateUserID = ManageUserID = framework.CurrentUser?.ID ?? Guid.Empty;
        }

        internal NoteType Type;
        internal Attachment Attachment;

        public CompanyList CompanyList { get; set; }
        public ContactList ContactList { get; set; }
        public Guid CreateUserID { get; set; }
        public GroupList GroupList { get; set; }
        public bool IsPrivate { get => Get<bool>("ISPRIVATE"); set => Write("ISPRIVATE", value); }
        public Guid ManageUserID { get; set; }
        public OpportunityList OpportunityList { get; set; }
    }

    // Notes are kept once Update is called, except that the call giving every link and both users
    // creates and saves the note at once.
    public class NoteManager : EntityManager
    {
        internal NoteManager(ActFramework framework) : base(framework, "NOTE") { }

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, Contact contact) =>
            CreateNote(type, text, date, isPrivate, Framework.Contacts.GetContactAsContactList(contact), null);

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts) =>
            CreateNote(type, text, date, isPrivate, contacts, null);

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, Attachment attachment)
        {
            var note = new Note(Framework) { Type = type, IsPrivate = isPrivate, ContactList = contacts, Attachment = attachment };
            note.Write("NOTETEXT", text);
            note.Write("NOTEDATE", date);
            return note;
        }

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, GroupList groups,
            CompanyList companies, OpportunityList opportunities, Attachment attachment, Guid createUserId, Guid manageUserId)
        {
            var note = CreateNote(type, text, date, isPrivate, contacts, attachment);
            note.GroupList = groups;
            note.CompanyList = companies;
            note.OpportunityList = opportunities;
            note.CreateUserID = createUserId;
            note.ManageUserID = manageUserId;
            note.Update();
            return note;
        }

        // The host's note types: one for each system type.
        public NoteType[] GetNoteTypes() => new[] { new NoteType(SystemNoteType.flNotes), new NoteType(SystemNoteType.Call) };
    }
}
