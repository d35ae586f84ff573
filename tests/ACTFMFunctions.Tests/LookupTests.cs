/*
 * Tests the lookup helpers of ACTFMFunctions against a framework opened on a test database, with
 * four contacts seeded by the constructor and companies, groups or opportunities seeded inside the
 * tests that need them. Criteria reach the helpers in three forms: as single name/value pairs, as
 * parallel arrays (field names, values, joins, operators, left and right parenthesis counts), or
 * as an XML document that Xml builds. Names turns each result list into an array of names, so both
 * membership and order are checked exactly. Sort criteria from ACTGetSortCriteria or
 * ACTGetSortCriteriaDesc are passed to the array overloads, and the last argument names the record
 * type.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Find contacts, companies, groups and opportunities by criteria, and sort what is found.
    public class LookupTests
    {
        /// <summary>
        /// Opened on the test database as a named user. xUnit builds a new instance for each fact,
        /// so the constructor writes its four contacts again before every test.
        /// </summary>
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman");
        private readonly ACTFMFunctions functions;
        /// <summary>
        /// Short aliases keep the join arrays readable. joins[i] links criterion i to criterion
        /// i+1, so the last entry is always End.
        /// </summary>
        private const LogicalOperator And = LogicalOperator.And, Or = LogicalOperator.Or, End = LogicalOperator.End;
        private const OperatorEnum Equal = OperatorEnum.EqualTo;

        public LookupTests()
        {
            // The helpers share this framework, so records saved through it are the ones the
            // lookups search.
            functions = new ACTFMFunctions(framework);
            var fields = framework.Contacts.GetContactFieldDescriptors();
            // Mary Smith is the only contact with Opt Out set to true and the only one with a
            // birth date. Several tests rely on her being unique in this way.
            Save(framework.Contacts.CreateContact(), fields, "Contact", "Mary Smith", "City", "Tempe", "State", "AZ", "Opt Out", true, "Birth Date", new DateTime(1980, 3, 5));
            Save(framework.Contacts.CreateContact(), fields, "Contact", "John Jones", "City", "Phoenix", "State", "AZ", "Opt Out", false);
            // Opt Out is left unset here, which lets a test check how an unset yes/no field is
            // treated.
            Save(framework.Contacts.CreateContact(), fields, "Contact", "Ann Lee", "City", "Tempe", "State", "CA");
            // Bob Brown has a state but no city. That is what the empty-value and ContainsData
            // tests depend on.
            var bob = Save(framework.Contacts.CreateContact(), fields, "Contact", "Bob Brown", "State", "NY");
            // Writes to the same saved record a second time, this time with the secondary
            // descriptors, so Bob Brown is the only contact with a secondary e-mail.
            Save(bob, framework.Contacts.GetSecondaryContactFieldDescriptors(), "Secondary E-mail", "pat@example.com");
        }

        // Saves a record with display-name/value pairs written through the host's own descriptors.
        private static T Save<T>(T record, DBFieldDescriptor[] fields, params object[] pairs) where T : MutableEntity
        {
            // Pairs are read two at a time, with the display name at the even index and the value
            // after it. First throws if no descriptor has that display name, so a misspelt field
            // fails the setup instead of being silently skipped.
            for (int i = 0; i < pairs.Length; i += 2)
                fields.First(f => f.DisplayName == (string)pairs[i]).SetValue(record, pairs[i + 1]);
            record.Update();
            // Returns the same record so a caller can add more fields later, as the constructor
            // does for Bob Brown.
            return record;
        }

        // The names of the records found, in the order the lookup gave them.
        private static string[] Names(System.Collections.Generic.IEnumerable<MutableEntity> found) =>
            found.Select(r => r is Contact c ? c.FullName : r is Company co ? co.Name : r is Group g ? g.Name : ((Opportunity)r).Name).ToArray();

        // A criteria document as the XML variants read it, by column position:
        // left parens, table, field, operator, value, right parens, join.
        private static string Xml(params string[] rows) =>
            "<Lookup>" + string.Concat(rows.Select(r => r.Split('|')).Select(c =>
                $"<Criteria><LeftParens>{c[0]}</LeftParens><Table>x</Table><Field>{c[1]}</Field><Operator>{c[2]}</Operator>" +
                $"<Value>{c[3]}</Value><RightParens>{c[4]}</RightParens><LogicalOperator>{c[5]}</LogicalOperator></Criteria>")) + "</Lookup>";

        /// <summary>
        /// Fills the arrays the test leaves out, one entry per name. For three names that means
        /// three Equal operators and two byte arrays of three zeros, so no parentheses are added.
        /// </summary>
        private ContactList Contacts(string[] names, object[] values, LogicalOperator[] joins, OperatorEnum[] ops = null, byte[] left = null, byte[] right = null) =>
            functions.ACTGetContacts(names, values, joins, ops ?? names.Select(n => Equal).ToArray(), left ?? new byte[names.Length], right ?? new byte[names.Length]);

        [Fact]
        public void GetContactReturnsTheFirstMatch()
        {
            // Only John Jones lives in Phoenix, so the single-pair overload has exactly one
            // contact to return.
            Assert.Equal("John Jones", functions.ACTGetContact("City", "Phoenix").FullName);
            // Both pairs must hold: Mary Smith is in Tempe but in AZ, so only Ann Lee matches.
            Assert.Equal("Ann Lee", functions.ACTGetContact(new[] { "City", "State" }, new object[] { "Tempe", "CA" }).FullName);
            // A secondary field works as a lookup field in the same way as a primary one.
            Assert.Equal("Bob Brown", functions.ACTGetContact(new[] { "Secondary E-mail" }, new object[] { "pat@example.com" }).FullName);
            // A boolean value matches a yes/no field.
            Assert.Equal("Mary Smith", functions.ACTGetContact(new[] { "City", "Opt Out" }, new object[] { "Tempe", true }).FullName);
            // When nothing matches, the result is null rather than an exception.
            Assert.Null(functions.ACTGetContact("City", "Mesa"));
        }

        [Fact]
        public void GetContactsFindsTheContactsTheCriteriaSelect()
        {
            // The lowercase value still finds both Tempe contacts, so the comparison ignores case.
            // The expected order is the order the constructor saved them in.
            Assert.Equal(new[] { "Mary Smith", "Ann Lee" }, Names(functions.ACTGetContacts("City", "tempe")));
            // The same AZ contacts come back ordered by last name, so Jones comes before Smith.
            Assert.Equal(new[] { "John Jones", "Mary Smith" }, Names(functions.ACTGetContacts("State", "AZ", functions.ACTGetSortCriteria("Last Name", "Contact"))));
            Assert.Equal(new[] { "Mary Smith" }, Names(Contacts(new[] { "City", "State" }, new object[] { "Tempe", "AZ" }, new[] { And, End })));
        }

        [Fact]
        public void GetContactsCriteriaBuildsCriteriaForALookup()
        {
            // The second criterion uses DoesNotEqual, so the expected set is AZ contacts outside
            // Phoenix.
            var criteria = functions.ACTGetContactsCriteria(new[] { "State", "City" }, new object[] { "AZ", "Phoenix" }, new[] { And, End },
                new[] { Equal, OperatorEnum.DoesNotEqual }, new byte[2], new byte[2]);
            // The built criteria go straight to the framework's own lookup, which shows they work
            // without passing back through ACTFMFunctions.
            Assert.Equal(new[] { "Mary Smith" }, Names(framework.Lookups.LookupContactsReplace(criteria, true, true).GetContacts()));
        }

        [Fact]
        public void GetContactsXMLReadsTheCriteriaDocument()
        {
            // Each row is split on bars into six columns, and operators are given as display text.
            // The trace is (City = Tempe or City starts with Pho) and State ≠ CA: Mary and John
            // pass, and Ann is dropped for CA.
            string xml = Xml("(|City|Equal To|Tempe||Or", "|City|Starts With|Pho|)|And", "|State|Not Equal To|CA||End");
            // Mary Smith comes first, which matches the order the contacts were saved in.
            Assert.Equal(new[] { "Mary Smith", "John Jones" }, Names(functions.ACTGetContactsXML(xml)));
        }

        [Fact]
        public void SecondaryLookupFieldsFindContactsBySecondaryValues()
        {
            // The filter is a substring test, so "Company" (which contains "any") comes along.
            var columns = functions.ACTGetSecondaryLookupFields();
            // The four columns are compared after sorting by name, so the order
            // ACTGetSecondaryLookupFields returns them in is not tested.
            Assert.Equal(new[] { "Company", "Secondary Contact", "Secondary E-mail", "Secondary Phone" }, columns.Select(c => c.DisplayName).OrderBy(n => n));
            // Exactly one of the columns has the e-mail data type; Single fails on zero or two.
            Assert.Equal("Secondary E-mail", columns.Single(c => c.Column.DataType.DataTypeEnum == DataTypeEnum.EmailAddress).DisplayName);
            // The value is given in a different case from the stored one, so the secondary lookup
            // also ignores case.
            Assert.Equal(new[] { "Bob Brown" }, Names(Contacts(new[] { "Secondary E-mail" }, new object[] { "PAT@example.com" }, new[] { End })));
        }

        [Fact]
        public void AndAndOrJoinTwoCriteria()
        {
            // With And, Ann is dropped for CA and John for Phoenix.
            Assert.Equal(new[] { "Mary Smith" }, Names(Contacts(new[] { "City", "State" }, new object[] { "Tempe", "AZ" }, new[] { And, End })));
            // With Or, a contact needs Tempe or AZ. Bob Brown has neither, since he is in NY with
            // no city.
            Assert.Equal(new[] { "Mary Smith", "John Jones", "Ann Lee" }, Names(Contacts(new[] { "City", "State" }, new object[] { "Tempe", "AZ" }, new[] { Or, End })));
        }

        [Fact]
        public void ParenthesesChangeWhichCriteriaGoTogether()
        {
            // Two criteria on the same field only make sense when joined with Or, which is the
            // case the grouping turns on.
            string[] names = { "City", "City", "State" };
            object[] values = { "Tempe", "Phoenix", "CA" };
            var joins = new[] { Or, And, End };
            // Without parentheses AND binds first: Tempe, or (Phoenix and CA).
            Assert.Equal(new[] { "Mary Smith", "Ann Lee" }, Names(Contacts(names, values, joins)));
            // (Tempe or Phoenix) and CA.
            Assert.Equal(new[] { "Ann Lee" }, Names(Contacts(names, values, joins, null, new byte[] { 1, 0, 0 }, new byte[] { 0, 1, 0 })));
        }

        [Fact]
        public void AnEmptyValueTestsWhetherTheFieldHasData()
        {
            // An empty value under Equal matches a field with no data, and Bob Brown is the only
            // contact without a city.
            Assert.Equal(new[] { "Bob Brown" }, Names(Contacts(new[] { "State", "City" }, new object[] { "NY", "" }, new[] { And, End })));
            var ops = new[] { Equal, OperatorEnum.ContainsData };
            // ContainsData with an empty value keeps contacts whose city is set. Both AZ contacts
            // have one, so Bob (NY) and Ann (CA) are excluded by State.
            Assert.Equal(new[] { "Mary Smith", "John Jones" }, Names(Contacts(new[] { "State", "City" }, new object[] { "AZ", "" }, new[] { And, End }, ops)));
        }

        [Fact]
        public void YesNoFieldsMatchTrueAndFalse()
        {
            // The text "yes" is matched against the yes/no field as true.
            Assert.Equal(new[] { "Mary Smith" }, Names(functions.ACTGetContacts("Opt Out", "yes")));
            // A contact whose yes/no field was never set counts as "no".
            Assert.Equal(new[] { "Ann Lee" }, Names(Contacts(new[] { "City", "Opt Out" }, new object[] { "Tempe", false }, new[] { And, End })));
        }

        [Fact]
        public void DatesAndNumbersCompareAsTheirType()
        {
            // A DateTime value finds the contact with that birth date.
            Assert.Equal(new[] { "Mary Smith" }, Names(functions.ACTGetContacts("Birth Date", new DateTime(1980, 3, 5))));
            var companies = framework.Companies.GetCompanyFieldDescriptors();
            // These companies are only for this test, so no other company has the Number of
            // Employees field set.
            Save(framework.Companies.CreateCompany(), companies, "Company", "Small", "Number of Employees", 9);
            Save(framework.Companies.CreateCompany(), companies, "Company", "Large", "Number of Employees", 200);
            // As text "200" < "9"; as numbers it is greater.
            Assert.Equal(new[] { "Large" }, Names(functions.ACTGetCompanies("Number of Employees", "10", OperatorEnum.GreaterThan)));
        }

        [Fact]
        public void FieldNamesThatDoNotExist()
        {
            // ACTGetContacts leaves out a criterion whose field is unknown.
            Assert.Equal(new[] { "John Jones" }, Names(Contacts(new[] { "City", "No Such Field" }, new object[] { "Phoenix", "x" }, new[] { And, End })));
            // An empty value on an unknown field is dropped too, instead of turning into a "has no
            // data" test.
            Assert.Equal(new[] { "John Jones" }, Names(Contacts(new[] { "City", "No Such Field" }, new object[] { "Phoenix", "" }, new[] { And, End })));
            // A secondary-looking name that is not among the secondary lookup fields is handled
            // like any unknown field.
            Assert.Equal(new[] { "John Jones" }, Names(Contacts(new[] { "City", "Secondary Fax" }, new object[] { "Phoenix", "x" }, new[] { And, End })));
            // When every criterion is left out, ACTGetContacts returns null instead of running an
            // empty lookup.
            Assert.Null(functions.ACTGetContacts("No Such Field", "x"));
            // A criterion without a column fails when the lookup runs.
            Assert.ThrowsAny<Exception>(() => functions.ACTGetGroups("No Such Field", "x"));
            // ACTGetContactsCriteria keeps the unknown field in the criteria, unlike
            // ACTGetContacts.
            var criteria = functions.ACTGetContactsCriteria(new[] { "State", "No Such Field" }, new object[] { "AZ", "" }, new[] { And, End },
                new[] { Equal, Equal }, new byte[2], new byte[2]);
            // The error surfaces only when the framework runs the lookup.
            Assert.ThrowsAny<Exception>(() => framework.Lookups.LookupContactsReplace(criteria, true, true).GetContacts());
        }

        /// <summary>
        /// Saves four companies in the order Delta, Birch, Acme, Cedar, with cities Anaheim,
        /// Phoenix, Tempe and Mesa. Only Delta is outside AZ, and the industries alternate
        /// Software, Retail, Software, Retail, so every sort key in SortCriteriaOrderALookup gives
        /// a different order.
        /// </summary>
        private void SaveCompanies()
        {
            var fields = framework.Companies.GetCompanyFieldDescriptors();
            Save(framework.Companies.CreateCompany(), fields, "Company", "Delta", "State", "CA", "City", "Anaheim", "Industry", "Software");
            Save(framework.Companies.CreateCompany(), fields, "Company", "Birch", "State", "AZ", "City", "Phoenix", "Industry", "Retail");
            Save(framework.Companies.CreateCompany(), fields, "Company", "Acme", "State", "AZ", "City", "Tempe", "Industry", "Software");
            Save(framework.Companies.CreateCompany(), fields, "Company", "Cedar", "State", "AZ", "City", "Mesa", "Industry", "Retail");
        }

        [Fact]
        public void GetCompaniesFindsTheCompaniesTheCriteriaSelect()
        {
            SaveCompanies();
            // The single-pair overload returns the companies in save order (Delta before Acme),
            // not by name.
            Assert.Equal(new[] { "Delta", "Acme" }, Names(functions.ACTGetCompanies("Industry", "Software")));
            // Without sort criteria the list is sorted by company name.
            var found = functions.ACTGetCompanies(new[] { "State", "Industry" }, new[] { "AZ", "Retail" }, new[] { Or, End }, new[] { Equal, Equal }, new byte[2], new byte[2]);
            // Or gives AZ or Retail, so Delta (CA, Software) is the only company left out.
            Assert.Equal(new[] { "Acme", "Birch", "Cedar" }, Names(found));
            Assert.Equal(new[] { "Birch", "Cedar" }, Names(functions.ACTGetCompaniesXML(Xml("|Industry|Equal To|Retail||End"))));
        }

        [Fact]
        public void SortCriteriaOrderALookup()
        {
            SaveCompanies();
            // ContainsData on Company with an empty value selects every named company, so the sort
            // alone decides the order.
            CompanyList Sorted(SortCriteria[] sort) =>
                functions.ACTGetCompanies(new[] { "Company" }, new[] { "" }, new[] { End }, new[] { OperatorEnum.ContainsData }, new byte[1], new byte[1], sort);
            // Ascending by city: Anaheim, Mesa, Phoenix, Tempe.
            Assert.Equal(new[] { "Delta", "Cedar", "Birch", "Acme" }, Names(Sorted(functions.ACTGetSortCriteria("City", "Company"))));
            // The descending variant reverses the city order.
            Assert.Equal(new[] { "Acme", "Birch", "Cedar", "Delta" }, Names(Sorted(functions.ACTGetSortCriteriaDesc("City", "Company"))));
            // State comes first and City breaks ties: the three AZ companies by city (Mesa,
            // Phoenix, Tempe), then Delta from CA.
            Assert.Equal(new[] { "Cedar", "Birch", "Acme", "Delta" }, Names(Sorted(functions.ACTGetSortCriteria("State", "City", "Company"))));
            // Retail first by city (Cedar in Mesa, Birch in Phoenix), then Software by city (Delta
            // in Anaheim, Acme in Tempe). State never decides anything here.
            Assert.Equal(new[] { "Cedar", "Birch", "Delta", "Acme" }, Names(Sorted(functions.ACTGetSortCriteria("Industry", "City", "State", "Company"))));
            // Company sorts before City, so in AZ Retail Birch precedes Cedar; if sorted by city,
            // Cedar would come first. Then comes AZ Software Acme, and last CA Delta.
            Assert.Equal(new[] { "Birch", "Cedar", "Acme", "Delta" }, Names(Sorted(functions.ACTGetSortCriteria("State", "Industry", "Company", "City", "Company"))));
        }

        [Fact]
        public void GetGroupsFindsTheGroupsTheCriteriaSelect()
        {
            var fields = framework.Groups.GetGroupFieldDescriptors();
            // Groups are saved in the order West Region, East Region, West Partners, and only West
            // Partners has no description.
            Save(framework.Groups.CreateGroup(), fields, "Group Name", "West Region", "Region", "West", "Description", "Customers");
            Save(framework.Groups.CreateGroup(), fields, "Group Name", "East Region", "Region", "East", "Description", "Customers");
            Save(framework.Groups.CreateGroup(), fields, "Group Name", "West Partners", "Region", "West");
            Assert.Equal(new[] { "West Region", "West Partners" }, Names(functions.ACTGetGroups("Region", "West")));
            // The group overload takes the fl-prefixed operator and join members. An empty value
            // with flEquals picks out the West group that has no description.
            var found = functions.ACTGetGroups(new[] { "Region", "Description" }, new[] { "West", "" }, new[] { LogicalOperator.flAnd, LogicalOperator.flEnd },
                new[] { OperatorEnum.flEquals, OperatorEnum.flEquals }, new byte[2], new byte[2]);
            Assert.Equal(new[] { "West Partners" }, Names(found));
            // Ends With selects West Partners and Or adds East Region. The result keeps save
            // order, with East Region saved before West Partners.
            Assert.Equal(new[] { "East Region", "West Partners" }, Names(functions.ACTGetGroupsXML(Xml("|Group Name|Ends With|Partners||Or", "|Region|Equal To|East||End"))));
        }

        [Fact]
        public void GetOpportunitiesFindsTheOpportunitiesTheCriteriaSelect()
        {
            var fields = framework.Opportunities.GetOpportunityFieldDescriptors();
            Save(framework.Opportunities.CreateOpportunity(), fields, "Opportunity Name", "Big Deal", "Competitor", "Acme", "Total", 5000m);
            Save(framework.Opportunities.CreateOpportunity(), fields, "Opportunity Name", "Small Deal", "Competitor", "Acme", "Total", 500m);
            Save(framework.Opportunities.CreateOpportunity(), fields, "Opportunity Name", "Lost Deal", "Competitor", "Zenith", "Total", 9000m);
            // The two-array overload is called with no joins or operators at all.
            Assert.Equal(new[] { "Big Deal", "Small Deal" }, Names(functions.ACTGetOpportunities(new[] { "Competitor" }, new object[] { "Acme" })));
            // All three names contain "Deal", and the lowercase "acme" still matches the Acme
            // competitor.
            var found = functions.ACTGetOpportunities(new[] { "Competitor", "Opportunity Name" }, new object[] { "acme", "Deal" }, new[] { And, End },
                new[] { Equal, OperatorEnum.Contains }, new byte[2], new byte[2], functions.ACTGetSortCriteria("Total", "Opportunity"));
            // Sorting by Total ascending puts 500 before 5000.
            Assert.Equal(new[] { "Small Deal", "Big Deal" }, Names(found));
            Assert.Equal(new[] { "Small Deal" }, Names(functions.ACTGetOpportunitiesXML(Xml("|Competitor|Equal To|Acme||And", "|Opportunity Name|Starts With|Small||End"))));
            // A lookup that fails (here no parentheses arrays are passed) gives its error to the caller, with no message box.
            var error = Assert.Throws<Exception>(() => functions.ACTGetOpportunities(new[] { "Competitor" }, new object[] { "Acme" }, new[] { End }, new[] { Equal }, null, null));
            // The message names the criterion index being set, here 0, the only one.
            Assert.Contains("Error occurred while Setting lCriteria(0)", error.Message);
        }

        [Fact]
        public void OpportunityCriteriaOnYesNoAndNumberFieldsCompareTheConvertedValue()
        {
            var fields = framework.Opportunities.GetOpportunityFieldDescriptors();
            Save(framework.Opportunities.CreateOpportunity(), fields, "Opportunity Name", "Big Deal", "Private", true, "Total", 5000m);
            Save(framework.Opportunities.CreateOpportunity(), fields, "Opportunity Name", "Small Deal", "Private", false, "Total", 500m);
            // The value reaches the host as text, so these checks need it converted to the field's
            // type.
            OpportunityList Find(string field, string value) =>
                functions.ACTGetOpportunities(new[] { field }, new object[] { value }, new[] { End }, new[] { Equal }, new byte[1], new byte[1]);
            // The text "Yes" matches the opportunity whose Private flag is true.
            Assert.Equal(new[] { "Big Deal" }, Names(Find("Private", "Yes")));
            // The text "500" equals the decimal total of 500 once converted to a number.
            Assert.Equal(new[] { "Small Deal" }, Names(Find("Total", "500")));
        }
    }
}
