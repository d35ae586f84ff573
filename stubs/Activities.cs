// Stand-in for the CRM host framework (not the host itself): activities and calendar delegates.
using System;
using System.Collections.Generic;
using System.Drawing;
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

        public CalendarDelegateGrantor GetCalendarDelegateGrantorByAccessorId(Guid accessorId) => throw new NotImplementedException();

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

    public class ActivityRecurSpec
    {
        internal ActivityRecurSpec() { }
    }

    // A scheduled activity as the host reads it back.
    public class Activity : MutableEntity
    {
        internal Activity(ActFramework framework) : base(framework, "Activity") { }

        public Guid ActivityId { get; internal set; }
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

    // A new activity being filled in; Update schedules it.
    public class ActivityTemplate
    {
        internal readonly ActFramework Framework;
        internal CompanyList Companies;
        internal GroupList Groups;
        internal OpportunityList Opportunities;
        internal Guid CreateUserID;
        internal Guid RecordManagerID;

        internal ActivityTemplate(ActFramework framework)
        {
            Framework = framework;
            ActivityContacts = new ActivityContactCollection();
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
        public DateTime OccurEndTime { get; set; }
        public DateTime OccurTime { get; set; }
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

        public void Update() => throw new NotImplementedException();
    }

    public class ActivityManager : EntityManager
    {
        internal ActivityManager(ActFramework framework) : base(framework, "ACTIVITY") { }

        public ActivityTemplate CreateActivity() => throw new NotImplementedException();
        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid organizer) => throw new NotImplementedException();
        public ActivityList GetActivitiesForContact(Contact contact, FirstInstanceRestriction restriction) => throw new NotImplementedException();
        public ActivityList GetActivityInstancesByActivityId(Guid activityId) => throw new NotImplementedException();
        public ActivityPriority[] GetActivityPriorities(bool activeOnly) => throw new NotImplementedException();
        public ActivityPriority GetActivityPriority(StandardActivityPriority priority) => throw new NotImplementedException();
        public ActivityPriority GetActivityPriority(string name) => throw new NotImplementedException();
        public ActivityType GetActivityType(StandardActivityType type) => throw new NotImplementedException();
        public ActivityType GetActivityType(string name) => throw new NotImplementedException();
    }
}
