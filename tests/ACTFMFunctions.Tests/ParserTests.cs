/*
 * Exercises the static Parser helpers and several ACTFMFunctions calls: stripping, trimming,
 * reversing, searching and hashing text, parsing numbers and yes/no words, filtering opportunities
 * by dates given as digits, and saving a history with an attachment. Each test builds its own
 * ActFramework and ACTFMFunctions. The only state shared across tests is the TZ environment
 * variable, which the date test changes and then restores.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.Opportunities;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Text and parsing helpers.
    public class ParserTests
    {
        [Fact]
        public void TextHelpersStripTrimReverseFindAndHash()
        {
            var functions = new ACTFMFunctions(new ActFramework("TestDB", "Chris Huffman"));
            // JustText keeps only letters and digits. The parentheses, spaces, hyphen and period
            // all go, leaving the 14 characters expected here, and a null input gives an empty
            // string rather than an exception.
            Assert.Equal("4805550199ext7", functions.JustText("(480) 555-0199 ext. 7"));
            Assert.Equal("ab", functions.JustText("a^b"));
            Assert.Equal("", functions.JustText(null));
            Assert.Equal("Mary Smith", Parser.GetString("  Mary Smith "));
            Assert.Equal("cba", Parser.strrev("abc"));
            // Matching ignores case, since "DALE" is found in "Scottsdale". The array form passes
            // when any one element matches, here "scott".
            Assert.True(Parser.IsInStr("Scottsdale", "DALE"));
            // The two commas in "a,b,c" satisfy a third argument of 2 but not 3.
            Assert.True(Parser.IsInStr("a,b,c", ",", 2));
            Assert.False(Parser.IsInStr("a,b,c", ",", 3));
            Assert.True(Parser.IsInStr("Scottsdale", new[] { "Tempe", "scott" }));
            // The digest comes back as 32 lowercase hex digits.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Parser.MD5("abc"));
            Assert.True(Parser.GetBool("Yes"));
            Assert.Equal(42d, Parser.GetDouble("42"));
            Assert.Equal(42m, Parser.GetDecimal(" 42 "));
        }

        [Fact]
        public void TextThatIsNoNumberOrYesNoWordGivesFalseOrZero()
        {
            // GetBool does not trim its input, so " yes" is false although "Yes" is true.
            // GetDecimal does trim, as " 42 " showed above.
            Assert.False(Parser.GetBool("maybe"));
            Assert.False(Parser.GetBool(" yes"));
            // Text that is not wholly a number, such as "forty-two" or "12abc", gives zero rather
            // than throwing. So do null and the empty string.
            Assert.Equal(0d, Parser.GetDouble("forty-two"));
            Assert.Equal(0d, Parser.GetDouble(null));
            Assert.Equal(0m, Parser.GetDecimal("12abc"));
            Assert.Equal(0m, Parser.GetDecimal(""));
        }

        [Fact]
        public void DatesGivenAsDigitsFindTheDayTheyName()
        {
            var framework = new ActFramework("TestDB", "Chris Huffman");
            var functions = new ACTFMFunctions(framework);
            const long millis = 1709647200000; // 2024-03-05 14:00 UTC
            var deal = framework.Opportunities.CreateOpportunity();
            deal.Name = "Big Deal";
            deal.EstimatedCloseDate = new DateTime(2024, 3, 5);
            // The actual close date is stored as the local-time form of the millisecond value. The
            // 13-digit filter below must convert the same way to match on any machine.
            deal.ActualCloseDate = DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;
            deal.OpenDate = new DateTime(2024, 3, 5, 14, 0, 0);
            deal.Update();
            // Runs a one-condition lookup, the field equal to the given text, with End as the only
            // logical operator. It returns the names of the matching opportunities, and the
            // one-element byte arrays fill the remaining per-condition parameters.
            string[] NamesWhere(string field, string when) =>
                functions.ACTGetOpportunities(new[] { field }, new object[] { when }, new[] { LogicalOperator.End }, new[] { OperatorEnum.EqualTo }, new byte[1], new byte[1])
                    .Cast<Opportunity>().Select(o => o.Name).ToArray();

            // A Unix time in milliseconds, as most systems give it, is 13 digits.
            Assert.Equal(new[] { "Big Deal" }, NamesWhere("Actual Close Date", millis.ToString()));

            // An eight-digit date names a day, whatever the machine's time zone; a time marked Z
            // is in UTC, seven hours ahead of Phoenix.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // ClearCachedData drops the cached local zone so the new TZ takes effect. The finally
            // block puts back the old value, which may be null, and clears the cache again so
            // later tests see the machine's own zone.
            Environment.SetEnvironmentVariable("TZ", "America/Phoenix");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(new[] { "Big Deal" }, NamesWhere("Estimated Close Date", "20240305"));
                // Year-first and month-first eight-digit forms must name the same day.
                Assert.Equal(new[] { "Big Deal" }, NamesWhere("Estimated Close Date", "03052024"));
                // 21:00 UTC less seven hours is 14:00 in Phoenix, the stored open time. So a Z
                // value is converted to local time before the comparison.
                Assert.Equal(new[] { "Big Deal" }, NamesWhere("Open Date", "2024-03-05T21:00:00Z"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void AnAttachmentGivenByABareFileNameKeepsItsName()
        {
            var framework = new ActFramework("TestDB", "Chris Huffman");
            var functions = new ACTFMFunctions(framework);
            var contact = framework.Contacts.CreateContact();
            contact.FullName = "Mary Smith";
            contact.Update();
            var start = new DateTime(2026, 3, 2, 9, 0, 0);
            // The attachment argument is a bare file name with no directory. The test checks only
            // that the saved history's attachment keeps that name for display.
            Assert.True(functions.ACTCreateHistory(framework.Contacts.GetContactAsContactList(contact), framework.Histories.GetHistoryType("Call Completed"),
                "Sent the quote", start, start.AddMinutes(20), "", Guid.Empty, false, null, null, "quote.pdf", true));
            // Assert.Single also fails if two saved histories carry this regarding text.
            var history = Assert.Single(framework.Saved<History>(), h => h.Regarding == "Sent the quote");
            Assert.Equal("quote.pdf", history.Attachment.DisplayName);
        }
    }
}
