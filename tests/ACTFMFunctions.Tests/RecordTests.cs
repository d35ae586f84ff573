/*
 * Creates contacts, companies and groups through ACTFMFunctions from ACTContact, ACTCompany and
 * ACTGroup holders filled with SetField. It reads them back through GetData and GetDataNow or
 * straight from the host's field descriptors, so a test fails when the wrapper and the host
 * disagree. The holders take short names such as "Zip" and "Mobile", while the host's display
 * names are "ZIP Code" and "Mobile Phone", and the checks rely on that mapping. The SetData tests
 * cover cutting values to field length, rebuilding full names, read-only fields, unknown names and
 * clearing. xUnit creates a new instance for each test, so each one gets a fresh framework.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Xunit;

// Each framework writes the host's install state to the registry, which Mono keeps in files that
// two writers at once can corrupt: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACTFMFunctions.Tests
{
    // Create contacts, companies and groups, read and write their fields.
    public class RecordTests
    {
        /// <summary>
        /// Built with two user names. The functions object below wraps this same framework, so
        /// records it saves can be read back through the framework's own managers.
        /// </summary>
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman", "Allison Mikola");
        private readonly ACTFMFunctions functions;

        public RecordTests() { functions = new ACTFMFunctions(framework); }

        // What the host holds for a field, read through the host's own descriptor.
        private static object Stored(MutableEntity record, DBFieldDescriptor[] fields, string displayName) =>
            fields.First(f => f.DisplayName == displayName).GetValue(record);

        /// <summary>
        /// Several tests start from this contact and rely on City being "Scottsdale". The ZIP and
        /// mobile values go in under the holder's short names.
        /// </summary>
        private Contact NewContact()
        {
            var contact = new ACTContact(framework) { FullName = "Mary Smith" };
            contact.SetField("City", "Scottsdale");
            contact.SetField("Zip", "85251");
            contact.SetField("Mobile", "480-555-0199");
            return functions.ACTCreateContact(contact);
        }

        [Fact]
        public void CreateContactSavesTheFieldsGiven()
        {
            var contact = NewContact();
            var fields = framework.Contacts.GetContactFieldDescriptors();
            // Looking the saved ID up again through the host, with a null first argument, must
            // return this same contact.
            Assert.Equal(contact, framework.Contacts.GetContactsByID(null, contact.ID)[0]);
            Assert.Equal("Mary Smith", contact.FullName);
            Assert.Equal("Scottsdale", Stored(contact, fields, "City"));
            Assert.Equal("85251", Stored(contact, fields, "ZIP Code"));
            Assert.Equal("480-555-0199", Stored(contact, fields, "Mobile Phone"));

            // The holder gives back a value by the name it was set under.
            var holder = new ACTContact(framework);
            // Before any save, the holder alone gives values back under the short names it was
            // given.
            holder.SetField("Zip", "85251");
            holder.SetField("Mobile", "480-555-0199");
            Assert.Equal("85251", holder.GetField("Zip"));
            Assert.Equal("480-555-0199", holder.GetField("Mobile"));
        }

        [Fact]
        public void CreateCompanySavesTheFieldsGiven()
        {
            // City, Fax and Website are set as properties while Industry goes through SetField.
            // Setting Industry twice keeps only the last value.
            var company = new ACTCompany(framework) { Name = "Smith & Co", City = "Tempe", Fax = "480-555-0100", Website = "smith.example" };
            company.SetField("Industry", "Retail");
            company.SetField("Industry", "Software");
            Assert.Equal("Software", company.GetField("Industry"));
            var saved = functions.ACTCreateCompany(company);
            var fields = framework.Companies.GetCompanyFieldDescriptors();
            Assert.Equal("Smith & Co", saved.Name);
            Assert.Equal("Tempe", Stored(saved, fields, "City"));
            Assert.Equal("480-555-0100", Stored(saved, fields, "Fax"));
            Assert.Equal("smith.example", Stored(saved, fields, "Web Site"));
            Assert.Equal("Software", Stored(saved, fields, "Industry"));
        }

        [Fact]
        public void CreateGroupSavesTheFieldsGiven()
        {
            var group = new ACTGroup(framework) { Name = "West Region", Description = "Customers west of the Rockies" };
            group.SetField("Region", "West");
            Assert.Equal("West", group.GetField("Region"));
            var saved = functions.ACTCreateGroup(group);
            var fields = framework.Groups.GetGroupFieldDescriptors();
            Assert.Equal("West Region", saved.Name);
            Assert.Equal("Customers west of the Rockies", Stored(saved, fields, "Description"));
            Assert.Equal("West", Stored(saved, fields, "Region"));
        }

        [Fact]
        public void GetDataAndGetDataNowReadAField()
        {
            var contact = NewContact();
            // Both readers return text. The ID is compared as a string, and Create Date parses
            // back to today's date.
            Assert.Equal("Scottsdale", functions.GetData(contact, "City"));
            Assert.Equal("Scottsdale", functions.GetDataNow(contact, "City"));
            Assert.Equal(contact.ID.ToString(), functions.GetData(contact, "ID"));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(functions.GetData(contact, "Create Date")).Date);
            Assert.Equal(contact.ID.ToString(), functions.GetDataNow(contact, "ID"));

            // The same instance then reads a company's and a group's own fields.
            var company = new ACTCompany(framework) { Name = "Smith & Co" };
            company.SetField("Industry", "Software");
            var savedCompany = functions.ACTCreateCompany(company);
            var group = new ACTGroup(framework) { Name = "West Region" };
            group.SetField("Region", "West");
            var savedGroup = functions.ACTCreateGroup(group);
            // One ACTFMFunctions instance reads contact, company and group fields in turn. On a
            // company, "Company" gives the record's name.
            Assert.Equal("Software", functions.GetDataNow(savedCompany, "Industry"));
            Assert.Equal("West", functions.GetData(savedGroup, "Region"));
            Assert.Equal("Smith & Co", functions.GetData(savedCompany, "Company"));
            Assert.Equal("West", functions.GetDataNow(savedGroup, "Region"));

            // A note's and an activity's own fields, on this instance and as the first read of a new one.
            var start = new DateTime(2026, 3, 2, 9, 0, 0);
            var contacts = framework.Contacts.GetContactAsContactList(contact);
            // The note is created with the current user's ID and the activity with a Call type.
            // Both are then read through their own fields.
            var note = functions.ACTCreateNoteReturnNote(contacts, null, null, null, start, "Sent the brochure", framework.CurrentUser.ID);
            var activity = functions.ACTCreateActivityReturnActivity(contacts, null, null, start, start.AddHours(1),
                framework.Activities.GetActivityType(Act.Framework.Activities.StandardActivityType.Call), "Call Mary", Location: "Phoenix");
            Assert.Equal("Sent the brochure", functions.GetDataNow(note, "Regarding"));
            Assert.Equal("Phoenix", functions.GetData(activity, "Location"));
            // A new ACTFMFunctions, with Silent set, reads an activity field as its first call, so
            // that path must work with no earlier reads on the instance.
            Assert.Equal("Call Mary", new ACTFMFunctions(framework).GetDataNow(activity, "Regarding", Silent: true));

            // A custom sub-entity's own ID.
            var vehicle = framework.CustomEntities.GetSubEntityManager<CustomSubEntity>("Vehicle").CreateCustomEntity();
            // The custom sub-entity is saved before its ID is read through both readers.
            vehicle.Update();
            Assert.Equal(vehicle.ID.ToString(), functions.GetData(vehicle, "ID"));
            Assert.Equal(vehicle.ID.ToString(), functions.GetDataNow(vehicle, "ID"));
        }

        [Fact]
        public void SetDataWritesAndCutsAValueTooLongForItsField()
        {
            var contact = NewContact();
            var fields = framework.Contacts.GetContactFieldDescriptors();
            functions.SetData(contact, "City", "Tempe");
            Assert.Equal("Tempe", Stored(contact, fields, "City"));

            // This name is 39 characters long and is cut to 30, the City field's length. It is
            // passed by reference because SetDataWithField takes a ref argument, but only the
            // stored value is checked.
            object longName = "Llanfairpwllgwyngyllgogerychwyrndrobwll";
            functions.SetDataWithField(contact, fields.First(f => f.DisplayName == "City"), ref longName);
            Assert.Equal("Llanfairpwllgwyngyllgogerychwy", Stored(contact, fields, "City"));

            // Changing First Name rebuilds FullName from its parts.
            functions.SetData(contact, "First Name", "Maria");
            Assert.Equal("Maria Smith", contact.FullName);

            // A last name that begins with the first name keeps all its letters.
            var will = functions.ACTCreateContact(new ACTContact(framework) { FullName = "Will Williams" });
            // The last name "Williams" starts with the first name "Will". Changing either part
            // must not eat those shared letters, so the result is "Bill Williamson".
            functions.SetData(will, "Last Name", "Williamson");
            Assert.Equal("Will Williamson", will.FullName);
            functions.SetData(will, "First Name", "Bill");
            Assert.Equal("Bill Williamson", will.FullName);

            // After the contact's fields, a company value is cut to the company field's length.
            var company = functions.ACTCreateCompany(new ACTCompany(framework) { Name = "Smith & Co" });
            // 70 characters are cut to 64, the company Industry field's length. The limit comes
            // from the company's descriptors, even though this instance read contact fields
            // earlier.
            functions.SetData(company, "Industry", new string('x', 70));
            Assert.Equal(new string('x', 64), Stored(company, framework.Companies.GetCompanyFieldDescriptors(), "Industry"));
        }

        [Fact]
        public void SetDataWritesAReadOnlyFieldAndLeavesItReadOnly()
        {
            var contact = NewContact();
            var fields = framework.Contacts.GetContactFieldDescriptors();
            // City is marked read-only for contacts, yet SetData still writes it. Afterwards the
            // descriptor still reports IsReadOnly, so the flag is in place once the write is done.
            functions.SetIsReadOnly("City", EntityType.Contact, true);
            functions.SetData(contact, "City", "Mesa");
            Assert.Equal("Mesa", Stored(contact, fields, "City"));
            Assert.True(fields.First(f => f.DisplayName == "City").IsReadOnly);
        }

        [Fact]
        public void GetDataAsTypeForFieldConvertsToTheFieldsType()
        {
            var fields = framework.Contacts.GetContactFieldDescriptors();
            // GetDataAsTypeForField is static. Birth Date is a date field, so the text becomes a
            // DateTime.
            Assert.Equal(new DateTime(2024, 3, 5), ACTFMFunctions.GetDataAsTypeForField(fields.First(f => f.DisplayName == "Birth Date"), "2024-03-05"));
        }

        [Fact]
        public void UnknownFieldNamesAreIgnored()
        {
            var contact = NewContact();
            // With NoErrors set, an unknown name is skipped without an error. Reading it back
            // gives "", and the descriptor lookup gives null.
            functions.SetData(contact, "No Such Field", "x", NoErrors: true);
            Assert.Equal("", functions.GetDataNow(contact, "No Such Field"));
            Assert.Null(functions.ACTGetDBFieldObject("No Such Field", "Contact"));
        }

        [Fact]
        public void EmptyValuesClearTheField()
        {
            var contact = NewContact();
            var fields = framework.Contacts.GetContactFieldDescriptors();
            // Clearing a text field stores "", but clearing a date field stores null. GetDataNow
            // still shows the cleared date as "".
            functions.SetData(contact, "City", "");
            Assert.Equal("", Stored(contact, fields, "City"));
            functions.SetData(contact, "Birth Date", "2024-03-05");
            functions.SetData(contact, "Birth Date", "");
            Assert.Null(Stored(contact, fields, "Birth Date"));
            Assert.Equal("", functions.GetDataNow(contact, "Birth Date"));
        }
    }
}
