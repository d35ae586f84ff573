/*
 * Checks that each activity-scheduling entry point of ACTFMFunctions stores the regarding text,
 * times, users, priority, attachment and linked records it is given. It also checks how unknown
 * record-manager names, unknown priority words, taken attachment names and missing contacts are
 * handled. Each case builds a fresh contact through NewContact, so Scheduled can demand exactly
 * one activity for that contact; reusing a contact across two calls would make Assert.Single fail.
 * The last two tests cover looking up users by name, ID and blank or placeholder text, and setting
 * record managers on contacts, companies and notes. xUnit builds a new instance for each fact, so
 * every test starts with an empty framework.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Scheduling activities, users and record managers, and the rules they rest on.
    public class ActivityTests
    {
        /// <summary>
        /// The framework over a test database with two users. The entry points leave activities
        /// with the first user when no user, or an unknown one, is given, so it acts as the
        /// logged-on user. The second user is the other record manager and scheduled-for user
        /// throughout.
        /// </summary>
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman", "Allison Mikola");
        private readonly ACTFMFunctions functions;
        /// <summary>
        /// Every activity runs from the start to the end ninety minutes later. Scheduled compares
        /// the stored Start Time and End Time with these exact values, so any rounding or shift
        /// made by an entry point fails the test.
        /// </summary>
        private readonly DateTime start = new DateTime(2026, 3, 2, 9, 0, 0);
        private readonly DateTime end = new DateTime(2026, 3, 2, 10, 30, 0);
        private readonly ActivityType call;
        private readonly User chris, allison;

        public ActivityTests()
        {
            functions = new ACTFMFunctions(framework);
            // The Call type is resolved once and passed to most entry points. The meeting case
            // instead passes a StandardActivityType value.
            call = framework.Activities.GetActivityType(StandardActivityType.Call);
            chris = framework.Users.GetUser("Chris Huffman");
            allison = framework.Users.GetUser("Allison Mikola");
        }

        /// <summary>
        /// Each call creates and saves a new contact under its own name, so every scheduled
        /// activity can be found alone by its contact.
        /// </summary>
        private Contact NewContact(string name)
        {
            var contact = framework.Contacts.CreateContact();
            contact.FullName = name;
            contact.Update();
            return contact;
        }

        /// <summary>
        /// Wraps a single contact for the entry points that take a ContactList.
        /// </summary>
        private ContactList ListOf(Contact contact) => framework.Contacts.GetContactAsContactList(contact);

        /// <summary>
        /// Reads a stored field through the activity field descriptor with that display name, so
        /// assertions check the value the host holds rather than an object property. First throws
        /// if the display name is unknown.
        /// </summary>
        private object Stored(Activity activity, string displayName) =>
            framework.Activities.GetFieldDescriptors().First(f => f.DisplayName == displayName).GetValue(activity);

        // The one activity the host holds for the contact, with the regarding and times given.
        private Activity Scheduled(Contact contact, string regarding)
        {
            // Assert.Single fails if the entry point scheduled nothing, or more than one activity,
            // for this contact.
            var activity = Assert.Single(framework.Activities.GetActivitiesForContact(contact, FirstInstanceRestriction.FirstInstanceOnly));
            Assert.Equal(regarding, Stored(activity, "Regarding"));
            Assert.Equal(start, Stored(activity, "Start Time"));
            Assert.Equal(end, Stored(activity, "End Time"));
            return activity;
        }

        [Fact]
        public void EveryActivityEntryPointSchedulesWhatItWasGiven()
        {
            var c1 = NewContact("Ann One");
            // A record manager given by full name becomes the organizer, and the priority word is
            // stored as the priority's name.
            Assert.True(functions.ACTCreateActivity(c1, start, end, call, "Call Ann", RecordManager: "Allison Mikola", Priority: "High"));
            var a1 = Scheduled(c1, "Call Ann");
            Assert.Equal(allison.ID, a1.OrganizeUserId);
            Assert.Equal("High", a1.Template.Priority.Name);

            var c2 = NewContact("Bob Two");
            // This overload takes the framework and returns the new activity's ID rather than a
            // bool. The positional string after the regarding text is the location.
            var id = functions.ACTCreateActivity(framework, c2, start, end, call, "Call Bob", "Phoenix", Details: "Ask about renewal");
            var a2 = Scheduled(c2, "Call Bob");
            Assert.Equal(id, a2.ActivityId);
            Assert.Equal("Phoenix", Stored(a2, "Location"));
            Assert.Equal("Ask about renewal", Stored(a2, "Details"));

            var c3 = NewContact("Cid Three");
            // The first flag false and the second true give an alarmed, timed activity with 15
            // lead minutes. The returned object must be the very activity the host holds.
            var a3 = functions.ACTGetNewActivity(c3, start, end, call, "Call Cid", false, true, 15, "");
            Assert.Same(a3, Scheduled(c3, "Call Cid"));
            Assert.True(a3.Template.IsAlarmed);
            Assert.Equal(15, a3.Template.LeadMinutes);

            var c4 = NewContact("Dee Four");
            // The template variant saves nothing: the contact has no activity until Update is
            // called on the returned template. Here the first flag set to true makes the activity
            // timeless.
            var template = functions.ACTGetNewActivityTemplate(c4, start, end, call, "Call Dee", true, false, 0, "");
            Assert.Empty(framework.Activities.GetActivitiesForContact(c4, FirstInstanceRestriction.FirstInstanceOnly));
            template.Update();
            Assert.True(Scheduled(c4, "Call Dee").Template.IsTimeless);

            var c5 = NewContact("Eve Five");
            // A GUID in the name keeps this file from clashing with any file already in the shared
            // temp folder, which would set off the renaming tested below.
            string fileName = "agenda-" + Guid.NewGuid().ToString("N") + ".txt";
            // Given bytes and a file name, the entry point writes the bytes under that name in the
            // temp folder and attaches the file. The bytes 65 and 66 read back as the text AB.
            Assert.True(functions.ACTCreateActivity(ListOf(c5), start, end, call, "Call Eve", IsPrivate: true, FileBytes: new byte[] { 65, 66 }, FileName: fileName));
            var attachment = Scheduled(c5, "Call Eve").Template.Attachment;
            Assert.Equal(Path.Combine(Path.GetTempPath(), fileName), attachment.Path);
            Assert.Equal(fileName, attachment.DisplayName);
            Assert.Equal("AB", File.ReadAllText(attachment.Path));
            File.Delete(attachment.Path);

            var c6 = NewContact("Fay Six");
            var company = framework.Companies.CreateCompany();
            var group = framework.Groups.CreateGroup();
            var opportunity = framework.Opportunities.CreateOpportunity();
            // The company, group and opportunity lists are each linked to the activity. The banner
            // color is compared as an ARGB integer because Color equality also compares the
            // color's name, so a named Red would not equal the same color rebuilt from its value.
            Assert.True(functions.ACTCreateActivity(ListOf(c6), new CompanyList(new[] { company }), framework.Groups.GetGroupAsGroupList(group),
                framework.Opportunities.GetOpportunityAsOpportunityList(opportunity), start, end, call, "Call Fay", Color: Color.Red.ToArgb()));
            var a6 = Scheduled(c6, "Call Fay").Template;
            Assert.Same(company, Assert.Single(a6.Companies));
            Assert.Same(group, Assert.Single(a6.Groups));
            Assert.Same(opportunity, Assert.Single(a6.Opportunities));
            Assert.Equal(Color.Red.ToArgb(), a6.BannerColor.ToArgb());

            var c7 = NewContact("Gus Seven");
            // Without a record manager this overload schedules for the logged-on user; with one,
            // as in the next case, it schedules for that user.
            Assert.True(functions.ACTCreateActivityWithUser(ListOf(c7), start, end, call, "Call Gus"));
            Assert.Equal(chris.ID, Scheduled(c7, "Call Gus").OrganizeUserId);
            var c14 = NewContact("Nan Fourteen");
            Assert.True(functions.ACTCreateActivityWithUser(ListOf(c14), start, end, call, "Call Nan", RecordManager: "Allison Mikola"));
            Assert.Equal(allison.ID, Scheduled(c14, "Call Nan").OrganizeUserId);

            var c8 = NewContact("Hal Eight");
            // Scheduled-for sets the organizer and record manager sets the template's
            // RecordManagerID. The next case passes two different User objects to show the two are
            // not swapped.
            Assert.True(functions.ACTCreateActivity(ListOf(c8), null, null, start, end, call, "Call Hal", RecordManager: "Allison Mikola", ScheduledFor: "Allison Mikola"));
            var a8 = Scheduled(c8, "Call Hal");
            Assert.Equal(allison.ID, a8.OrganizeUserId);
            Assert.Equal(allison.ID, a8.Template.RecordManagerID);
            var c15 = NewContact("Ola Fifteen");
            Assert.True(functions.ACTCreateActivity(ListOf(c15), null, null, start, end, call, "Call Ola", ScheduledForUser: chris, RecordManagerUser: allison));
            var a15 = Scheduled(c15, "Call Ola");
            Assert.Equal(chris.ID, a15.OrganizeUserId);
            Assert.Equal(allison.ID, a15.Template.RecordManagerID);

            var c9 = NewContact("Ida Nine");
            // Returns the saved activity object itself, organized by the scheduled-for user named.
            var a9 = functions.ACTCreateActivityReturnActivity(ListOf(c9), null, null, start, end, call, "Call Ida", ScheduledFor: "Allison Mikola");
            Assert.Same(a9, Scheduled(c9, "Call Ida"));
            Assert.Equal(allison.ID, a9.OrganizeUserId);

            var c10 = NewContact("Jon Ten");
            var a10 = functions.ACTCreateActivityReturnActivity2(ListOf(c10), null, null, start, end, call, "Call Jon", false);
            Assert.Same(a10, Scheduled(c10, "Call Jon"));

            var c11 = NewContact("Kim Eleven");
            // A record-manager name as the positional argument after the regarding text sets the
            // organizer. The three cases cover the second user, the logged-on user and an
            // all-lower-case spelling.
            Assert.True(functions.ACTCreateActivity(ListOf(c11), start, end, call, "Call Kim", "Allison Mikola"));
            Assert.Equal(allison.ID, Scheduled(c11, "Call Kim").OrganizeUserId);
            var c13 = NewContact("Mo Thirteen");
            Assert.True(functions.ACTCreateActivity(ListOf(c13), start, end, call, "Call Mo", "Chris Huffman"));
            Assert.Equal(chris.ID, Scheduled(c13, "Call Mo").OrganizeUserId);
            var c16 = NewContact("Pia Sixteen");
            // The lower-case name still matches here, whereas ACTGetRecordManagerID given the same
            // text returns Guid.Empty in the last test.
            Assert.True(functions.ACTCreateActivity(ListOf(c16), start, end, call, "Call Pia", "allison mikola"));
            Assert.Equal(allison.ID, Scheduled(c16, "Call Pia").OrganizeUserId);

            var c12 = NewContact("Lou Twelve");
            // A StandardActivityType value resolves to the host's Meeting type, and the record
            // manager named also becomes the template's creating user.
            Assert.True(functions.ACTCreateActivity(c12, start, end, StandardActivityType.Meeting, "Meet Lou", RecordManager: "Allison Mikola"));
            var a12 = Scheduled(c12, "Meet Lou").Template;
            Assert.Same(framework.Activities.GetActivityType("Meeting"), a12.Type);
            Assert.Equal(allison.ID, a12.CreateUserID);
        }

        [Fact]
        public void ARecordManagerMatchingNoUserLeavesTheActivityWithTheLoggedOnUser()
        {
            var first = NewContact("Max Unknown");
            // Across three overloads, a record manager that names no user still returns true, and
            // the organizer stays the logged-on user.
            Assert.True(functions.ACTCreateActivity(first, start, end, call, "Call Max", RecordManager: "Nobody Here"));
            Assert.Equal(chris.ID, Scheduled(first, "Call Max").OrganizeUserId);

            var second = NewContact("Nia Unknown");
            Assert.True(functions.ACTCreateActivity(ListOf(second), start, end, call, "Call Nia", RecordManager: "Nobody Here"));
            Assert.Equal(chris.ID, Scheduled(second, "Call Nia").OrganizeUserId);

            var third = NewContact("Ned Unknown");
            Assert.True(functions.ACTCreateActivity(ListOf(third), start, end, call, "Call Ned", "Nobody Here"));
            Assert.Equal(chris.ID, Scheduled(third, "Call Ned").OrganizeUserId);
        }

        [Fact]
        public void APriorityWordTheCodeDoesNotKnowIsNotApplied()
        {
            // Medium is the priority that the single-contact overload and
            // ACTCreateActivityReturnActivity keep when the word is unknown.
            var medium = framework.Activities.GetActivityPriority(StandardActivityPriority.Medium);

            var first = NewContact("Oli Urgent");
            Assert.True(functions.ACTCreateActivity(first, start, end, call, "Call Oli", Priority: "Urgent"));
            Assert.Same(medium, Scheduled(first, "Call Oli").Template.Priority);

            var second = NewContact("Pat Urgent");
            Assert.True(functions.ACTCreateActivity(ListOf(second), start, end, call, "Call Pat", Priority: "Urgent"));
            // The list overload differs: an unknown word leaves no priority at all rather than
            // Medium.
            Assert.Null(Scheduled(second, "Call Pat").Template.Priority);

            var third = NewContact("Quin Urgent");
            Assert.Same(medium, functions.ACTCreateActivityReturnActivity(ListOf(third), null, null, start, end, call, "Call Quin", Priority: "Urgent").Template.Priority);
        }

        [Fact]
        public void AnAttachmentWhoseNameIsTakenInTheTempFolderGetsANewName()
        {
            string name = "minutes-" + Guid.NewGuid().ToString("N");
            string taken = Path.Combine(Path.GetTempPath(), name + ".txt");
            // Occupies the exact name the attachment will ask for, so the entry point has to
            // choose another one.
            File.WriteAllText(taken, "old");
            var contact = NewContact("Ray Minutes");
            Assert.True(functions.ACTCreateActivity(ListOf(contact), start, end, call, "Call Ray", FileBytes: new byte[] { 78 }, FileName: name + ".txt"));
            var attachment = Scheduled(contact, "Call Ray").Template.Attachment;
            // The taken name gets " - 1" before the extension, so minutes-x.txt becomes minutes-x
            // - 1.txt. The older file keeps its text, old.
            Assert.Equal(Path.Combine(Path.GetTempPath(), name + " - 1.txt"), attachment.Path);
            Assert.Equal(AttachmentMate.Attachment, attachment.Mate);
            Assert.Equal("N", File.ReadAllText(attachment.Path));
            Assert.Equal("old", File.ReadAllText(taken));
            File.Delete(taken);
            File.Delete(attachment.Path);
        }

        [Fact]
        public void AnActivityWithoutContactsIsTiedToTheSchedulingUsersOwnContact()
        {
            // The logged-on user's own contact, found through the user's MyRecord ID. An activity
            // given no contacts, companies, groups or opportunities is tied to this contact.
            var mine = framework.Contacts.GetContactsByID(null, chris.MyRecord)[0];
            Assert.True(functions.ACTCreateActivity(null, null, null, null, start, end, call, "Plan the week"));
            Scheduled(mine, "Plan the week");

            var hers = framework.Contacts.GetContactsByID(null, allison.MyRecord)[0];
            // When a scheduled-for user is named, that user's own contact takes the activity
            // instead.
            functions.ACTCreateActivityReturnActivity(null, null, null, start, end, call, "Plan her week", ScheduledFor: "Allison Mikola");
            Assert.Equal(allison.ID, Scheduled(hers, "Plan her week").OrganizeUserId);

            // Extra attendees named after the scheduled-for user are the only contacts.
            var guest = NewContact("Ann Extra");
            // The first name before the semicolon picks the organizer, and the name after it finds
            // the contact created just above by its full name.
            Assert.True(functions.ACTCreateActivity(null, null, null, start, end, call, "Plan with Ann", ScheduledFor: "Allison Mikola;Ann Extra"));
            Assert.Equal(allison.ID, Scheduled(guest, "Plan with Ann").OrganizeUserId);
        }

        [Fact]
        public void UsersAndRecordManagersAreFoundByName()
        {
            // ACTGetUser matches a name with the space removed and in lower case, and also a user
            // ID written as text.
            Assert.Same(allison, functions.ACTGetUser("allisonmikola"));
            Assert.Same(allison, functions.ACTGetUser(allison.ID.ToString()));
            Assert.Equal(allison.ID, functions.ACTGetRecordManagerID("Allison Mikola"));

            var contact = NewContact("Sue Managed");
            // SetRecordManager turns the name into the user's ID on the contact.
            functions.SetRecordManager(contact, "Allison Mikola");
            Assert.Equal(allison.ID, contact.RecordManagerID);

            var company = framework.Companies.CreateCompany();
            // SetData given the Record Manager field turns the name into a user ID on a company as
            // well.
            functions.SetData(company, "Record Manager", "Allison Mikola");
            Assert.Equal(allison.ID, company.RecordManagerID);
        }

        [Fact]
        public void BlankCurrentAndUnknownUserNames()
        {
            // A blank name gives the logged-on user, and a name matching no user gives null rather
            // than throwing.
            Assert.Same(chris, functions.ACTGetUser(" "));
            Assert.Null(functions.ACTGetUser("Nobody Here"));
            // Current User is taken as the logged-on user. The all-lower-case full name gives
            // Guid.Empty, so this lookup does not match the way the scheduling overload did.
            Assert.Equal(chris.ID, functions.ACTGetRecordManagerID("Current User"));
            Assert.Equal(Guid.Empty, functions.ACTGetRecordManagerID("allison mikola"));

            // A note keeps its record manager when the name given matches no user.
            var note = functions.ACTCreateNoteReturnNote(ListOf(NewContact("Sue Noted")), null, null, null, start, "Sent the brochure", allison.ID);
            functions.SetRecordManager(note, "Nobody Here");
            Assert.Equal(allison.ID, note.ManageUserID);
        }
    }
}
