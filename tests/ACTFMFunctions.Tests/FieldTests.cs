/*
 * Checks how ACTFMFunctions reports field metadata from the host's schema: field lists, lengths,
 * picklist, default, precision, format, history and blank settings. It also covers lookups by
 * display, alias or column name, and what each call gives for a field without the setting or for
 * an unknown name. One test sets a field's read-only flag and then clears it, and another parses
 * the connection string the functions build. The static helpers take the framework as an argument,
 * while instance members use the one passed to the constructor.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Act.Framework;
using Act.Framework.ComponentModel;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Field metadata and the database connection string.
    public class FieldTests
    {
        private readonly ActFramework framework = new ActFramework("TestDB", "Chris Huffman");
        private readonly ACTFMFunctions functions;

        public FieldTests() { functions = new ACTFMFunctions(framework); }

        private DBFieldDescriptor ContactField(string displayName) =>
            framework.Contacts.GetContactFieldDescriptors().First(f => f.DisplayName == displayName);

        [Fact]
        public void FieldListAndCheckFieldFollowTheSchema()
        {
            // FieldObject asks for ACTField entries, each carrying its descriptor with alias,
            // column, table and length. Their count must equal the number of opportunity
            // descriptors the host has.
            var fields = functions.ACTGetFieldListAsActField("Opportunity", ReturnDataType.FieldObject);
            var user1 = fields.Single(f => f.DisplayName == "User 1");
            Assert.Equal(framework.Opportunities.GetFieldDescriptors().Length, fields.Length);
            Assert.Equal("OPPORTUNITY FIELD 1", user1.AliasName);
            Assert.Equal("OPPORTUNITY_FIELD_1", user1.ColumnName);
            Assert.Equal("TBL_OPPORTUNITY", user1.TableName);
            Assert.Equal(32, user1.Length);
            Assert.Same(framework.Opportunities.GetFieldDescriptors().First(f => f.DisplayName == "User 1"), user1.Field);
            // For a secondary contact, Secondary E-mail is the only e-mail field.
            Assert.Equal(new[] { "Secondary E-mail" }, functions.ACTGetEmailFieldsForEntity(EntityType.SecondaryContact).Select(f => f.DisplayName));

            // CheckField accepts either an entity name as text or an ACTField built from a display
            // name and an entity name.
            Assert.True(functions.CheckField("CONTACT"));
            Assert.True(functions.CheckField(new ACTField(framework, "Zip Code", "Contact")));
        }

        [Fact]
        public void FieldLengthsComeFromTheSchema()
        {
            // The names as ACTCreateOpportunity passes them: the user fields by alias, the others by display name.
            Assert.Equal(32, functions.ACTGetFieldLength("OPPORTUNITY FIELD 1", EntityType.Opportunity));
            Assert.Equal(32, functions.ACTGetFieldLength("Referred By", EntityType.Opportunity));
            // Display names match without regard to case, so lower-case city gives the company
            // City length of 30.
            Assert.Equal(30, functions.ACTGetFieldLength("city", EntityType.Company));
            Assert.Equal(64, ACTFMFunctions.GetFieldLength(framework, "Group Name", EntityType.Group));
        }

        [Fact]
        public void FieldSettingsAndAttributesAreReported()
        {
            // Each setting is read from the descriptor of the named field for that entity.
            Assert.True(ACTFMFunctions.GetPrimary(framework, "City", EntityType.Contact));
            Assert.Equal("ID/Status", ACTFMFunctions.GetPicklistName(framework, "ID/Status", EntityType.Contact));
            Assert.Equal("Prospect", ACTFMFunctions.GetDefaultValue(framework, "ID/Status", EntityType.Contact));
            Assert.Equal(10, ACTFMFunctions.GetPrecisionLeft(framework, "Salary", EntityType.Contact));
            Assert.Equal(2, ACTFMFunctions.GetPrecisionRight(framework, "Salary", EntityType.Contact));
            Assert.Equal("(###) ###-####", ACTFMFunctions.GetFieldFormat(framework, "Phone", EntityType.Contact));
            Assert.True(ACTFMFunctions.GetGenerateHistory(framework, "ID/Status", EntityType.Contact));
            // The company Company field refuses blanks, while the company City field allows them.
            Assert.False(ACTFMFunctions.GetAllowBlank(framework, "Company", EntityType.Company));
            Assert.True(ACTFMFunctions.GetAllowBlank(framework, "City", EntityType.Company));
        }

        [Fact]
        public void FieldsWithoutTheAttributeAskedForGiveTheEmptyAnswer()
        {
            // Fields without the setting asked for give false, empty text or zero rather than
            // null.
            Assert.False(ACTFMFunctions.GetPrimary(framework, "E-mail", EntityType.Contact));
            Assert.Equal("", ACTFMFunctions.GetPicklistName(framework, "City", EntityType.Contact));
            Assert.Equal("", ACTFMFunctions.GetDefaultValue(framework, "City", EntityType.Contact));
            Assert.Equal(0, ACTFMFunctions.GetPrecisionLeft(framework, "City", EntityType.Contact));
            Assert.Equal(0, ACTFMFunctions.GetPrecisionRight(framework, "City", EntityType.Contact));
            Assert.Equal("", ACTFMFunctions.GetFieldFormat(framework, "City", EntityType.Contact));
            Assert.False(ACTFMFunctions.GetGenerateHistory(framework, "City", EntityType.Contact));
            // Notes also gives 0, so a length of 0 does not tell a field without a length apart
            // from an unknown name.
            Assert.Equal(0, ACTFMFunctions.GetFieldLength(framework, "Notes", EntityType.Contact));
        }

        [Fact]
        public void UnknownFieldNamesGiveZeroTrueOrNull()
        {
            Assert.Equal(0, functions.ACTGetFieldLength("No Such Field", EntityType.Opportunity));
            // An unknown name still gives true for allow-blank, so true does not show that a field
            // exists. CheckField gives false, and the DB name lookups give null.
            Assert.True(ACTFMFunctions.GetAllowBlank(framework, "No Such Field", EntityType.Contact));
            Assert.False(functions.CheckField(new ACTField(framework, "No Such Field", "Contact")));
            Assert.Null(functions.ACTGetDBFieldName("No Such Field", "Company"));
            Assert.Null(functions.ACTGetDBTableName("No Such Field", "Company"));
        }

        [Fact]
        public void SetIsReadOnlyMakesTheFieldRefuseWritesUntilCleared()
        {
            var city = ContactField("City");
            var contact = framework.Contacts.CreateContact();

            // SetIsReadOnly returns the flag it has just set: true here and false below. While the
            // flag is set, SetValue throws InvalidOperationException.
            Assert.True(functions.SetIsReadOnly("City", EntityType.Contact, true));
            Assert.True(city.IsReadOnly);
            Assert.Throws<InvalidOperationException>(() => city.SetValue(contact, "Tempe"));

            Assert.False(functions.SetIsReadOnly("City", EntityType.Contact, false));
            city.SetValue(contact, "Tempe");
            Assert.Equal("Tempe", city.GetValue(contact));
        }

        [Fact]
        public void DBFieldLookupsTakeDisplayAliasOrColumnNames()
        {
            var user1 = framework.Opportunities.GetFieldDescriptors().First(f => f.DisplayName == "User 1");
            Assert.Same(user1, functions.ACTGetDBFieldObject("User 1", "Opportunity"));
            // The two trailing flags change the matching. With the second flag set, the partial
            // name Mobile finds Mobile Phone, and the column name business_city finds City without
            // regard to case.
            Assert.Same(user1, functions.ACTGetDBFieldObject("OPPORTUNITY FIELD 1", "Opportunity", false, false));
            Assert.Same(ContactField("City"), functions.ACTGetDBFieldObject("business_city", "Contact"));
            Assert.Same(ContactField("City"), functions.ACTGetDBFieldObject("CITY", "Contact", true, false));
            Assert.Same(ContactField("Mobile Phone"), functions.ACTGetDBFieldObject("Mobile", "Contact", false, true));
            Assert.Equal("BUSINESS_CITY", functions.ACTGetDBFieldName("City", "Contact"));
            Assert.Equal("TBL_COMPANY", functions.ACTGetDBTableName("City", "Company", false, false, false));
        }

        [Fact]
        public void ConnectionStringIsTheHostsWithoutTheProvider()
        {
            string connection = functions.GetConnectionString();
            // SqlConnectionStringBuilder throws on keywords it does not know, such as Provider, so
            // parsing also checks that no provider part is left. The server and catalog must be
            // the host's.
            var parts = new SqlConnectionStringBuilder(connection);
            Assert.DoesNotContain("provider", connection, StringComparison.OrdinalIgnoreCase);
            Assert.Equal("127.0.0.1", parts.DataSource);
            Assert.Equal(framework.CurrentDatabase, parts.InitialCatalog);
        }
    }
}
