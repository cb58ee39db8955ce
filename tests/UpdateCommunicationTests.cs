using PellaLor.Common.Parser.Spart.Parsers.Composite;
using PellaLor.Common.Parser.Spart.Parsers.Primitives;
using PellaLor.Common.Parser.Spart.Scanners;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class UpdateCommunicationTests
    {
        [Fact]
        public void RepetitionMatchesCountOrRangeAndRewindsOnFailure()
        {
            var scanner = new StringScanner("xxababab", 2);
            var match = new RepetitionParser<char, string>(new StringParser("ab"), 2).Parse(scanner);
            Assert.Equal("abab", match.Value);
            Assert.Equal(6, scanner.Offset);

            scanner = new StringScanner("ababa");
            match = new RepetitionParser<char, string>(new StringParser("ab"), 1, 5).Parse(scanner);
            Assert.Equal(4, match.Length);
            Assert.Equal(4, scanner.Offset);

            scanner = new StringScanner("xxabab", 2);
            match = new RepetitionParser<char, string>(new StringParser("ab"), 3, 4).Parse(scanner);
            Assert.False(match.Success);
            Assert.Equal(2, match.Offset);
            Assert.Equal(2, scanner.Offset);
        }
    }
}
