using Act.Framework;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // J19: text and parsing helpers.
    public class ParserTests
    {
        [Fact]
        public void TextHelpersStripTrimReverseFindAndHash()
        {
            var functions = new ACTFMFunctions(new ActFramework("TestDB", "Chris Huffman"));
            Assert.Equal("4805550199ext7", functions.JustText("(480) 555-0199 ext. 7"));
            Assert.Equal("ab", functions.JustText("a^b"));
            Assert.Equal("", functions.JustText(null));
            Assert.Equal("Mary Smith", Parser.GetString("  Mary Smith "));
            Assert.Equal("cba", Parser.strrev("abc"));
            Assert.True(Parser.IsInStr("Scottsdale", "DALE"));
            Assert.True(Parser.IsInStr("a,b,c", ",", 2));
            Assert.False(Parser.IsInStr("a,b,c", ",", 3));
            Assert.True(Parser.IsInStr("Scottsdale", new[] { "Tempe", "scott" }));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Parser.MD5("abc"));
            Assert.True(Parser.GetBool("Yes"));
            Assert.Equal(42d, Parser.GetDouble("42"));
            Assert.Equal(42m, Parser.GetDecimal(" 42 "));
        }

        [Fact]
        public void TextThatIsNoNumberOrYesNoWordGivesFalseOrZero()
        {
            Assert.False(Parser.GetBool("maybe"));
            Assert.False(Parser.GetBool(" yes"));
            Assert.Equal(0d, Parser.GetDouble("forty-two"));
            Assert.Equal(0d, Parser.GetDouble(null));
            Assert.Equal(0m, Parser.GetDecimal("12abc"));
            Assert.Equal(0m, Parser.GetDecimal(""));
        }
    }
}
