/*
 * Checks that each history and note entry point of ACTFMFunctions saves what it is given:
 * regarding text, details, times, type, owner, privacy, attachment and linked contacts, companies,
 * groups and opportunities. It also checks where a record is filed when no contacts are passed.
 * The company, group and opportunity lists are built once per instance and passed to many calls,
 * so the assertions compare them by reference. Recorded and Noted find the single saved record by
 * its text, so every call in a test uses different text; a repeated text would make Assert.Single
 * fail.
 */
using System;
using System.IO;
using System.Linq;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Recording histories and adding notes, and the rules they rest on.
    public class HistoryNoteTests
    {
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman", "Allison Mikola");
        private readonly ACTFMFunctions functions;
        private readonly DateTime start = new DateTime(2026, 3, 2, 9, 0, 0);
        /// <summary>
        /// Histories run twenty minutes. Recorded checks both times exactly.
        /// </summary>
        private readonly DateTime end = new DateTime(2026, 3, 2, 9, 20, 0);
        private readonly HistoryType type;
        private readonly User chris, allison;
        private readonly CompanyList companies;
        private readonly GroupList groups;
        private readonly OpportunityList opportunities;
        /// <summary>
        /// Used only as an attachment path and name. The tests never create this file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "call-notes.txt");

        public HistoryNoteTests()
        {
            functions = new ACTFMFunctions(framework);
            // The history type is looked up by its display name, and Recorded checks each history
            // for this exact instance.
            type = framework.Histories.GetHistoryType("Call Completed");
            chris = framework.Users.GetUser("Chris Huffman");
            allison = framework.Users.GetUser("Allison Mikola");
            companies = new CompanyList(new[] { framework.Companies.CreateCompany() });
            groups = framework.Groups.GetGroupAsGroupList(framework.Groups.CreateGroup());
            opportunities = framework.Opportunities.GetOpportunityAsOpportunityList(framework.Opportunities.CreateOpportunity());
        }

        private ContactList NewContacts(string name)
        {
            var contact = framework.Contacts.CreateContact();
            contact.FullName = name;
            contact.Update();
            return framework.Contacts.GetContactAsContactList(contact);
        }

        // The one saved history with this regarding, its details, times and type, linked to the contacts.
        private History Recorded(string regarding, ContactList contacts)
        {
            // Saved<History> lists the histories the framework has saved. Assert.Single fails if
            // none, or more than one, has this regarding text.
            var history = Assert.Single(framework.Saved<History>(), h => h.Regarding == regarding);
            Assert.Equal("Talked it over", history.Details);
            Assert.Equal(start, history.StartTime);
            Assert.Equal(end, history.EndTime);
            Assert.Same(type, history.HistoryType);
            // The null-conditional operators on both sides let the group-only case pass null
            // contacts: the check passes when both the expected list and the history's contact
            // list are null.
            Assert.Equal(contacts?.Single(), history.Contacts?.Single());
            return history;
        }

        // The one saved note with this text and date, linked to the contacts.
        private Note Noted(string text, ContactList contacts)
        {
            var fields = framework.Notes.GetFieldDescriptors();
            // A note's text is read through the Regarding field descriptor, and its date through
            // Date.
            var note = Assert.Single(framework.Saved<Note>(), n => (string)fields.First(f => f.DisplayName == "Regarding").GetValue(n) == text);
            Assert.Equal(start, fields.First(f => f.DisplayName == "Date").GetValue(note));
            Assert.Same(contacts.Single(), note.ContactList.Single());
            return note;
        }

        [Fact]
        public void EveryHistoryEntryPointRecordsWhatItWasGiven()
        {
            var c1 = NewContacts("Ann One");
            // The single-contact overload leaves the logged-on user as manager.
            Assert.True(functions.ACTCreateHistory(c1[0], type, "H1", start, end, "Talked it over"));
            Assert.Equal(chris.ID, Recorded("H1", c1).ManageUserID);

            // A group alone is a valid target. The history has no contacts, so Recorded is given
            // null.
            Assert.True(functions.ACTCreateHistory(groups[0], type, "H2", start, end, "Talked it over"));
            Assert.Same(groups[0], Assert.Single(Recorded("H2", null).GroupList));

            var c3 = NewContacts("Cid Three");
            // The history must hold the very list objects that were passed in.
            Assert.True(functions.ACTCreateHistory(c3, type, "H3", start, end, "Talked it over", companies, groups));
            var h3 = Recorded("H3", c3);
            Assert.Same(companies, h3.CompanyList);
            Assert.Same(groups, h3.GroupList);

            var c4 = NewContacts("Dee Four");
            Assert.True(functions.ACTCreateHistory(c4, type, "H4", start, end, "Talked it over", companies, groups, opportunities));
            Assert.Same(opportunities, Recorded("H4", c4).OpportunityList);

            var c5 = NewContacts("Eve Five");
            // The user ID passed becomes the history's manager.
            Assert.True(functions.ACTCreateHistory(c5, type, "H5", start, end, "Talked it over", allison.ID));
            Assert.Equal(allison.ID, Recorded("H5", c5).ManageUserID);

            var c6 = NewContacts("Fay Six");
            Assert.True(functions.ACTCreateHistory(c6, type, "H6", start, end, "Talked it over", allison.ID, true));
            Assert.True(Recorded("H6", c6).IsPrivate);

            var c7 = NewContacts("Gus Seven");
            Assert.True(functions.ACTCreateHistory(c7, type, "H7", start, end, "Talked it over", allison.ID, true, companies));
            Assert.Same(companies, Recorded("H7", c7).CompanyList);

            var c8 = NewContacts("Hal Eight");
            Assert.True(functions.ACTCreateHistory(c8, type, "H8", start, end, "Talked it over", allison.ID, false, groups));
            Assert.Same(groups, Recorded("H8", c8).GroupList);

            var c9 = NewContacts("Ida Nine");
            // The argument order changes here: groups come before companies. Given a file path,
            // the attachment takes that path, uses the file name as its display name and is marked
            // with the histories mate.
            Assert.True(functions.ACTCreateHistory(c9, type, "H9", start, end, "Talked it over", allison.ID, true, groups, companies, file, true));
            var h9 = Recorded("H9", c9);
            Assert.Equal(allison.ID, h9.ManageUserID);
            Assert.True(h9.IsPrivate);
            Assert.Equal(file, h9.Attachment.Path);
            Assert.Equal("call-notes.txt", h9.Attachment.DisplayName);
            Assert.Equal(AttachmentMate.miHistories, h9.Attachment.Mate);

            var c10 = NewContacts("Jon Ten");
            Assert.True(functions.ACTCreateHistory(c10, type, "H10", start, end, "Talked it over", allison.ID, false, groups, companies, opportunities, file, true));
            var h10 = Recorded("H10", c10);
            Assert.Equal(allison.ID, h10.ManageUserID);
            Assert.Same(opportunities, h10.OpportunityList);
            Assert.Equal(file, h10.Attachment.Path);

            var c11 = NewContacts("Kim Eleven");
            // Returns the new history's ID, which must equal the saved record's ID.
            var id = functions.ACTCreateHistoryReturnID(c11, type, "H11", start, end, "Talked it over", companies);
            Assert.Equal(id, Recorded("H11", c11).ID);

            var c12 = NewContacts("Lou Twelve");
            // Returns the saved history itself, and the manager ID given also becomes its creator.
            var h12 = functions.ACTCreateHistoryReturnHistory(c12, type, "H12", start, end, "Talked it over", allison.ID, true, null, null, null, "", false);
            Assert.Same(h12, Recorded("H12", c12));
            Assert.Equal(allison.ID, h12.CreateUserID);
        }

        [Fact]
        public void AHistoryWithoutContactsIsFiledAgainstItsListsOrTheRecordManagersOwnContact()
        {
            // With no contacts but a group, the history is filed under the group alone.
            Assert.True(functions.ACTCreateHistory(null, type, "Lists only", start, end, "Talked it over", allison.ID, false, groups, null, null, "", false));
            Assert.Same(groups, Recorded("Lists only", null).GroupList);

            var own = framework.Contacts.GetContactsByID(null, allison.MyRecord);
            // With no contacts and no lists, the history falls back to the record manager's own
            // contact, found through MyRecord.
            Assert.True(functions.ACTCreateHistory(null, type, "Nothing given", start, end, "Talked it over", allison.ID, false, null, null, null, "", false));
            Assert.Equal(allison.ID, Recorded("Nothing given", own).ManageUserID);
        }

        [Fact]
        public void EveryNoteEntryPointAddsWhatItWasGiven()
        {
            var c1 = NewContacts("Ann One");
            // The single-contact note overload uses the Note type, attaches the file under the
            // display name given and leaves the logged-on user as manager.
            Assert.True(functions.ACTCreateNote(c1[0], start, "N1", file, "Minutes"));
            var n1 = Noted("N1", c1);
            Assert.Equal("Note", n1.Type.Name);
            Assert.Equal(file, n1.Attachment.Path);
            Assert.Equal("Minutes", n1.Attachment.DisplayName);
            Assert.Equal(chris.ID, n1.ManageUserID);

            var c2 = NewContacts("Bob Two");
            // The user ID passed becomes both the creator and the manager of the note.
            Assert.True(functions.ACTCreateNote(c2, start, "N2", allison.ID));
            var n2 = Noted("N2", c2);
            Assert.Equal(allison.ID, n2.CreateUserID);
            Assert.Equal(allison.ID, n2.ManageUserID);

            var c3 = NewContacts("Cid Three");
            // Groups come before companies in this overload too.
            Assert.True(functions.ACTCreateNote(c3, groups, companies, start, "N3", allison.ID));
            var n3 = Noted("N3", c3);
            Assert.Same(groups, n3.GroupList);
            Assert.Same(companies, n3.CompanyList);

            var c4 = NewContacts("Dee Four");
            Assert.True(functions.ACTCreateNote(c4, groups, companies, opportunities, start, "N4", allison.ID));
            Assert.Same(opportunities, Noted("N4", c4).OpportunityList);

            var c5 = NewContacts("Eve Five");
            Assert.True(functions.ACTCreateNote(c5, groups, companies, opportunities, start, "N5", allison.ID, true));
            Assert.True(Noted("N5", c5).IsPrivate);

            var c6 = NewContacts("Fay Six");
            // Returns the saved note itself. Unlike the single-contact overload, it types the note
            // as Call rather than Note.
            var n6 = functions.ACTCreateNoteReturnNote(c6, groups, companies, opportunities, start, "N6", allison.ID);
            Assert.Same(n6, Noted("N6", c6));
            Assert.Equal("Call", n6.Type.Name);
            Assert.Equal(allison.ID, n6.ManageUserID);
        }

        [Fact]
        public void ANoteOnAnOpportunityIsLinkedToTheOpportunityAlone()
        {
            var contacts = NewContacts("Gus Seven");
            var opportunity = framework.Opportunities.CreateOpportunity();
            // The opportunity gets a contact, which shows that the note still links only to the
            // opportunity and not to that contact.
            opportunity.UpdateContacts(new[] { contacts[0].ID }, new Guid[0]);
            Assert.True(functions.ACTCreateNote(opportunity, start, "N7", file, "Minutes", true));
            // Single without a predicate works because a fresh instance has saved no other note.
            var note = Assert.Single(framework.Saved<Note>());
            Assert.Same(opportunity, Assert.Single(note.OpportunityList));
            Assert.Null(note.ContactList);
            Assert.True(note.IsPrivate);
            Assert.Equal("Call", note.Type.Name);
            Assert.Equal(file, note.Attachment.Path);
        }
    }
}
