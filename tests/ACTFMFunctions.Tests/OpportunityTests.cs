/*
 * Tests each ACTCreateOpportunity overload by creating an opportunity for the contact the
 * constructor saves, then reading back what the host stored. Fields are read through descriptors
 * by Stored, the note is read by SavedNote, and products, links and stage are read from the
 * opportunity itself. Beyond storing what each call is given, the tests check the rules applied on
 * the way in: process and stage names matched without regard to case with fallbacks when unknown,
 * old dates replaced, and text cut to the length the host declares for its field.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Create opportunities through every ACTCreateOpportunity overload.
    public class OpportunityTests
    {
        /// <summary>
        /// Opened with two user names. The second is passed as the manager argument, and Manager
        /// looks up its ID for comparison.
        /// </summary>
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman", "Allison Mikola");
        private readonly ACTFMFunctions functions;
        /// <summary>
        /// Saved once per test in the constructor and used by every overload, so each opportunity
        /// has this one contact.
        /// </summary>
        private readonly Contact contact;

        public OpportunityTests()
        {
            functions = new ACTFMFunctions(framework);
            contact = framework.Contacts.CreateContact();
            contact.FullName = "Mary Smith";
            contact.Update();
        }

        // What the host holds for a field, read through the host's own descriptor.
        private object Stored(Opportunity opp, string displayName) =>
            framework.Opportunities.GetOpportunityFieldDescriptors().First(f => f.DisplayName == displayName).GetValue(opp);

        /// <summary>
        /// Reads the length the host declares for the field, so the truncation tests never hardcode
        /// a number.
        /// </summary>
        private int FieldLength(string displayName) =>
            ((LengthAttribute)framework.Opportunities.GetOpportunityFieldDescriptors().First(f => f.DisplayName == displayName).Attributes[typeof(LengthAttribute)]).Length;

        private Guid Manager => framework.Users.GetUser("Allison Mikola").ID;

        // The one saved note: its text and the opportunity it is linked to.
        private (string, Opportunity) SavedNote()
        {
            // Assert.Single fails unless exactly one note exists, so creating one opportunity must
            // save exactly one note.
            var note = Assert.Single(framework.Saved<Note>());
            // The note's text is in its Regarding field, and the note must be linked to exactly
            // one opportunity.
            return ((string)framework.Notes.GetFieldDescriptors().First(f => f.DisplayName == "Regarding").GetValue(note), note.OpportunityList.Single());
        }

        // The Contact overload with what the rule tests vary; no products, no links.
        private Opportunity ForContact(string name, string process, string stage, DateTime open, DateTime estClose, string user1 = "") =>
            functions.ACTCreateOpportunity(contact, null, null, name, 0, "Open", open, estClose, false, process, stage, 0,
                null, null, null, null, null, null, "", "", user1, "", "", "", "", "", "", "", "", "", "");

        [Fact]
        public void CreateOpportunityForAContactSavesWhatItWasGiven()
        {
            var company = framework.Companies.CreateCompany();
            company.Name = "Smith & Co";
            company.Update();
            var group = framework.Groups.CreateGroup();
            group.Name = "West Region";
            group.Update();
            var widget = framework.Products.CreateProduct("Widget", "W-1", 5m, 12m);

            // The product data comes as parallel string arrays of names, IDs, quantities, a fourth
            // array, prices and discounts, one entry per product. The stage is given as "quote" in
            // lowercase.
            var opp = functions.ACTCreateOpportunity(contact, framework.Groups.GetGroupAsGroupList(group), new CompanyList(new[] { company }),
                "Acme renewal", 60, "Won", new DateTime(2026, 1, 5), new DateTime(2026, 3, 31), false, "Renewal", "quote", 135,
                new[] { "Widget", "Service plan" }, new[] { widget.ID.ToString(), "SP-100" }, new[] { "3", "1" }, new[] { "5", "0" },
                new[] { "12", "99" }, new[] { "10", "15" }, "Allison Mikola", "Call in March", "Blue", "", "", "", "", "", "", "", "Budget", "Trade show", "Globex");

            Assert.Contains(opp, framework.Opportunities.GetOpportunities(null));
            Assert.Equal("Acme renewal", Stored(opp, "Opportunity Name"));
            // The Details argument becomes the Details field and is also the text of the saved
            // note.
            Assert.Equal((OpportunityStatus.Won, 60, "Call in March"), (opp.Status, opp.Probability, Stored(opp, "Details")));
            Assert.Equal(("Call in March", opp), SavedNote());
            // The lowercase "quote" is stored under the stage's own spelling, "Quote".
            Assert.Equal(("Renewal", "Quote"), (opp.Stage.Process.Name, opp.Stage.Name));
            Assert.Equal(new DateTime(2026, 1, 5), Stored(opp, "Open Date"));
            Assert.Equal(new DateTime(2026, 3, 31), Stored(opp, "Estimated Close Date"));
            // This overload takes no actual close date, and the field holds DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, Stored(opp, "Actual Close Date"));
            // The integer total argument is stored as a decimal.
            Assert.Equal(135m, Stored(opp, "Total"));
            Assert.Equal(new object[] { "Blue", "Budget", "Trade show", "Globex" },
                new[] { "User 1", "Reason", "Referred By", "Competitor" }.Select(f => Stored(opp, f)));
            Assert.Equal(Manager, opp.RecordManagerID);
            Assert.Equal(contact, opp.GetContacts().Single());
            Assert.Equal(new[] { company.ID }, opp.CompanyIDs);
            Assert.Equal(new[] { group.ID }, opp.GroupIDs);

            // A product ID that is a product's Guid links the product; any other ID is kept as the item number.
            var lines = opp.GetProducts(null);
            Assert.Equal(2, lines.Count);
            // The first ID parses as the widget's Guid, so the line links that product and takes
            // its quantity, price and discount from the arrays.
            Assert.Equal((widget.ID, 3m, 12m, 10m), (lines[0].ProductID, lines[0].Quantity, lines[0].Price, lines[0].Discount));
            // "SP-100" is not a Guid, so the line keeps the given name and stores the ID as its
            // item number.
            Assert.Equal(("Service plan", "SP-100", 1m, 99m, 15m), (lines[1].Name, lines[1].ItemNumber, lines[1].Quantity, lines[1].Price, lines[1].Discount));
        }

        [Fact]
        public void CreateOpportunityForAContactListSavesWhatItWasGiven()
        {
            var company = framework.Companies.CreateCompany();
            company.Update();
            var group = framework.Groups.CreateGroup();
            group.Update();

            // This overload takes an actual close date between the estimated close date and the
            // private flag. "standard sales" and "PROPOSAL" differ in case from the stored names.
            var opp = functions.ACTCreateOpportunity(framework.Contacts.GetContactAsContactList(contact), framework.Groups.GetGroupAsGroupList(group),
                new CompanyList(new[] { company }), "Acme expansion", 40, "Won", new DateTime(2026, 2, 1), new DateTime(2026, 6, 30), new DateTime(2026, 7, 2), false,
                "standard sales", "PROPOSAL", 80, new[] { "Seat" }, new[] { "EXP-1" }, new[] { "2" }, new[] { "10" }, new[] { "40" }, new[] { "5" },
                "Allison Mikola", "Two more seats", "Blue", "", "", "", "", "", "", "", "Budget", "Trade show", "Globex");

            Assert.Contains(opp, framework.Opportunities.GetOpportunities(null));
            Assert.Equal("Acme expansion", Stored(opp, "Opportunity Name"));
            Assert.Equal((OpportunityStatus.Won, 40), (opp.Status, opp.Probability));
            Assert.Equal(new object[] { "Blue", "Budget", "Trade show", "Globex" },
                new[] { "User 1", "Reason", "Referred By", "Competitor" }.Select(f => Stored(opp, f)));
            Assert.Equal((contact, company.ID, group.ID), (opp.GetContacts().Single(), opp.CompanyIDs.Single(), opp.GroupIDs.Single()));
            // Both names are stored in the host's own case.
            Assert.Equal(("Standard Sales", "Proposal"), (opp.Stage.Process.Name, opp.Stage.Name));
            Assert.Equal(new DateTime(2026, 2, 1), Stored(opp, "Open Date"));
            Assert.Equal(new DateTime(2026, 6, 30), Stored(opp, "Estimated Close Date"));
            // The actual close date given is stored, unlike the Contact overload, which leaves the
            // field at DateTime.MaxValue.
            Assert.Equal(new DateTime(2026, 7, 2), Stored(opp, "Actual Close Date"));
            Assert.Equal("Two more seats", Stored(opp, "Details"));
            Assert.Equal(("Two more seats", opp), SavedNote());
            Assert.Equal(Manager, opp.RecordManagerID);
            var line = opp.GetProducts(null).Single();
            Assert.Equal(("Seat", "EXP-1", 2m, 40m, 5m), (line.Name, line.ItemNumber, line.Quantity, line.Price, line.Discount));
        }

        [Fact]
        public void CreateOpportunityWithProductObjectsSavesWhatItWasGiven()
        {
            var widget = framework.Products.CreateProduct("Widget", "W-1", 5m, 12m);
            var gadget = framework.Products.CreateProduct("Gadget", "G-7", 8m, 30m);

            // Products are passed as product objects with a parallel array of double quantities,
            // and there are no open date or status arguments.
            var opp = functions.ACTCreateOpportunity(contact, "Acme add-on", 50, new DateTime(2026, 4, 15), true, 1, 2, 72,
                new[] { widget, gadget }, new[] { 4d, 2d }, "Allison Mikola");

            Assert.Contains(opp, framework.Opportunities.GetOpportunities(null));
            Assert.Equal("Acme add-on", Stored(opp, "Opportunity Name"));
            Assert.Equal(50, opp.Probability);
            Assert.Equal(contact, opp.GetContacts().Single());
            Assert.Equal(("Renewal", "Signed"), (opp.Stage.Process.Name, opp.Stage.Name));
            Assert.Equal(new DateTime(2026, 4, 15), Stored(opp, "Estimated Close Date"));
            // Only the date part is compared, since the open date defaults to the current day and
            // may carry a time.
            Assert.Equal(DateTime.Today, ((DateTime)Stored(opp, "Open Date")).Date);
            Assert.Equal(true, Stored(opp, "Private"));
            Assert.Equal(72m, Stored(opp, "Total"));
            Assert.Equal(Manager, opp.RecordManagerID);
            // This overload adds each product at its own price, with its item number and the quantity given.
            Assert.Equal(new[] { (widget.ID, "W-1", 12m, 4m), (gadget.ID, "G-7", 30m, 2m) },
                opp.GetProducts(null).Select(p => (p.ProductID, p.ItemNumber, p.Price, p.Quantity)));
        }

        [Fact]
        public void UnknownProcessOrStageFallsBackToAFirstStage()
        {
            // One date serves as both open and estimated close, so only the process and stage
            // rules are in play.
            var date = new DateTime(2026, 5, 1);
            // Unknown process: the first stage of the first process.
            var opp = ForContact("A", "No Such Process", "Quote", date, date);
            Assert.Equal(("Standard Sales", "Lead"), (opp.Stage.Process.Name, opp.Stage.Name));
            // Unknown stage of a known process: that process's first stage.
            opp = ForContact("B", "Renewal", "No Such Stage", date, date);
            Assert.Equal(("Renewal", "Review"), (opp.Stage.Process.Name, opp.Stage.Name));
            // The ContactList overload falls back to the first stage of the first process.
            opp = functions.ACTCreateOpportunity(framework.Contacts.GetContactAsContactList(contact), null, null, "C", 0, "Open", date, date, date,
                false, "Renewal", "No Such Stage", 0, null, null, null, null, null, null, "", "", "", "", "", "", "", "", "", "", "", "", "");
            // Even though "Renewal" is a known process here, this overload goes to the first
            // process's first stage.
            Assert.Equal(("Standard Sales", "Lead"), (opp.Stage.Process.Name, opp.Stage.Name));
        }

        [Fact]
        public void DatesBefore1970AreReplaced()
        {
            // Both dates fall before the cutoff the test name states.
            var opp = ForContact("Old dates", "Renewal", "Quote", new DateTime(1960, 1, 1), new DateTime(1969, 12, 31));
            // Compared as full values, so the replacement must be today plus thirty days with no
            // time of day.
            Assert.Equal(DateTime.Today.AddDays(30), Stored(opp, "Estimated Close Date"));
            Assert.Equal(DateTime.Today, Stored(opp, "Open Date"));
        }

        [Fact]
        public void NameLongerThanItsFieldIsCut()
        {
            // Ten copies of "Renewal " make eighty characters, longer than the field allows.
            string name = string.Concat(Enumerable.Repeat("Renewal ", 10));
            var opp = ForContact(name, "Renewal", "Quote", DateTime.Today, DateTime.Today);
            // The stored name is the leading part of the input, exactly as long as the declared
            // length.
            Assert.Equal(name.Substring(0, FieldLength("Opportunity Name")), Stored(opp, "Opportunity Name"));
        }

        // The library reads the length through ACTGetFieldLength, that is ActFramework.Fields.GetFields.
        [Fact]
        public void UserFieldLongerThanItsFieldIsCut()
        {
            // Forty characters are passed as the User 1 argument of ForContact.
            string text = new string('u', 40);
            var opp = ForContact("Long user field", "Renewal", "Quote", DateTime.Today, DateTime.Today, text);
            Assert.Equal(text.Substring(0, FieldLength("User 1")), Stored(opp, "User 1"));
        }
    }
}
