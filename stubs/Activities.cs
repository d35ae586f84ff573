// Stand-in for the CRM host framework (not the host itself): activities and calendar delegates.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework
{
    // The calendar access other users granted; a class, as the code spells CalendarDelegates.CalendarDelegateGrantor.
    public class CalendarDelegates
    {
        internal readonly ActFramework Framework;

        internal CalendarDelegates(ActFramework framework) { Framework = framework; }

        // Every user of the database shares their calendar with the logged-on user, who also has
        // their own. A user is named by their user ID.
        public CalendarDelegateGrantor GetCalendarDelegateGrantorByAccessorId(Guid accessorId)
        {
            var user = Framework.Users.Users.FirstOrDefault(u => u.ID == accessorId);
            if (user == null) return null;
            return new CalendarDelegateGrantor(user.ID, user.MyRecord);
        }

        public class CalendarDelegateGrantor
        {
            internal CalendarDelegateGrantor(Guid key, Guid contactId)
            {
                Key = key;
                ContactId = contactId;
            }

            public Guid ContactId { get; }
            public Guid Key { get; }
        }
    }
}

namespace Act.Framework.Activities
{
    public enum FirstInstanceRestriction { FirstInstanceOnly = 0 }

    public enum StandardActivityPriority { Low = 0, Medium = 1, High = 2 }

    public enum StandardActivityType { Call = 0, Meeting = 1, ToDo = 2, CallHistory = 3 }

    public class ActivityType
    {
        internal ActivityType(string name) { Name = name; }

        internal readonly string Name;
    }

    public class ActivityPriority
    {
        internal ActivityPriority(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
    }

    // How an activity recurs; the library only passes it on.
    public class ActivityRecurSpec
    {
    }

    // A scheduled activity as the host reads it back; it keeps the template it was saved from.
    public class Activity : MutableEntity
    {
        internal Activity(ActFramework framework) : base(framework, "Activity") { }

        internal ActivityTemplate Template;

        public Guid ActivityId { get; internal set; }
        // The user the activity is scheduled for.
        public Guid OrganizeUserId { get; internal set; }
    }

    public class ActivityList : EntityList<Activity>
    {
        internal ActivityList(IEnumerable<Activity> items) : base(items) { }
    }

    public class ActivityContactCollection
    {
        internal readonly List<Contact> Items = new List<Contact>();

        internal ActivityContactCollection() { }

        public int Count => Items.Count;

        public void Add(Contact contact) { Items.Add(contact); }
    }

    // A new activity being filled in; Update schedules it. It is scheduled for the logged-on user
    // unless created for another user or given an organizer.
    public class ActivityTemplate
    {
        internal readonly ActFramework Framework;
        internal CompanyList Companies;
        internal GroupList Groups;
        internal OpportunityList Opportunities;
        internal Guid CreateUserID;
        internal Guid RecordManagerID;
        internal Guid ScheduledForID;
        internal Activity Saved;

        internal ActivityTemplate(ActFramework framework, Guid scheduledFor)
        {
            Framework = framework;
            ActivityContacts = new ActivityContactCollection();
            CreateUserID = RecordManagerID = framework.CurrentUser?.ID ?? Guid.Empty;
            ScheduledForID = scheduledFor;
            Priority = framework.Activities.GetActivityPriority(StandardActivityPriority.Medium);
        }

        public ActivityContactCollection ActivityContacts { get; }
        public Guid ActivityId { get; internal set; }
        public Attachment Attachment { get; set; }
        public Color BannerColor { get; set; }
        public string Details { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsAlarmed { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsTimeless { get; set; }
        public int LeadMinutes { get; set; }
        public string Location { get; set; }
        // The occurrence's times are the activity's start and end.
        public DateTime OccurEndTime { get => EndTime; set => EndTime = value; }
        public DateTime OccurTime { get => StartTime; set => StartTime = value; }
        public CalendarDelegates.CalendarDelegateGrantor Organizer { get; set; }
        public ActivityPriority Priority { get; set; }
        public ActivityRecurSpec RecurSpec { get; set; }
        public string Regarding { get; set; }
        public DateTime StartTime { get; set; }
        public ActivityType Type { get; set; }

        public void SetCompanies(CompanyList companies) { Companies = companies; }
        public void SetCreateUserID(Guid userId) { CreateUserID = userId; }
        public void SetGroups(GroupList groups) { Groups = groups; }
        public void SetOpportunities(OpportunityList opportunities) { Opportunities = opportunities; }
        public void SetRecordManagerID(Guid userId) { RecordManagerID = userId; }

        // Saves the activity (the first time with a new ID) for the organizer, if one was given.
        public void Update()
        {
            if (Saved == null)
            {
                Saved = new Activity(Framework) { Template = this };
                ActivityId = Saved.ID;
            }
            Saved.ActivityId = ActivityId;
            Saved.OrganizeUserId = Organizer?.Key ?? ScheduledForID;
            Saved.Write("REGARDING", Regarding);
            Saved.Write("DETAILS", Details);
            Saved.Write("LOCATION", Location);
            Saved.Write("STARTDATETIME", StartTime);
            Saved.Write("ENDDATETIME", EndTime);
            Saved.Update();
        }
    }

    public class ActivityManager : EntityManager
    {
        private readonly Dictionary<StandardActivityType, ActivityType> types = new Dictionary<StandardActivityType, ActivityType>
        {
            [StandardActivityType.Call] = new ActivityType("Call"),
            [StandardActivityType.Meeting] = new ActivityType("Meeting"),
            [StandardActivityType.ToDo] = new ActivityType("To-Do"),
            [StandardActivityType.CallHistory] = new ActivityType("Call History"),
        };

        private readonly ActivityPriority[] priorities =
            Enum.GetValues(typeof(StandardActivityPriority)).Cast<StandardActivityPriority>().Select(p => new ActivityPriority((int)p, p.ToString())).ToArray();

        internal ActivityManager(ActFramework framework) : base(framework, "ACTIVITY") { }

        public ActivityTemplate CreateActivity() => new ActivityTemplate(Framework, Framework.CurrentUser?.ID ?? Guid.Empty);

        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid organizer) =>
            new ActivityTemplate(Framework, organizer) { Type = type, StartTime = start, EndTime = end };

        public ActivityList GetActivitiesForContact(Contact contact, FirstInstanceRestriction restriction) =>
            new ActivityList(Framework.Saved<Activity>().Where(a => a.Template.ActivityContacts.Items.Contains(contact)));

        public ActivityList GetActivityInstancesByActivityId(Guid activityId) =>
            new ActivityList(Framework.Saved<Activity>().Where(a => a.ActivityId == activityId));

        public ActivityPriority[] GetActivityPriorities(bool activeOnly) => priorities;

        public ActivityPriority GetActivityPriority(StandardActivityPriority priority) => priorities[(int)priority];

        public ActivityPriority GetActivityPriority(string name) =>
            priorities.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public ActivityType GetActivityType(StandardActivityType type) => types[type];

        public ActivityType GetActivityType(string name) =>
            types.Values.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
