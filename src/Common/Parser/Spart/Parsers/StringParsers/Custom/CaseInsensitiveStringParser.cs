/*
 * Matches a fixed text while ignoring letter case, by lowering both the stored text and each input
 * character with invariant culture rules.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class CaseInsensitiveStringParser : NegatableParser<char, string>
    {
        private readonly string _str;

        public CaseInsensitiveStringParser(string str)
        {
            // Lowering the text once here means only the input must be lowered for each character;
            // a null str throws NullReferenceException.
            _str = str.ToLowerInvariant();
        }

        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            foreach (char expected in _str)
            {
                // Running out of input counts as a mismatch. Any failure rewinds to the start so
                // nothing partial is consumed, and an empty text matches with length 0.
                if (scanner.AtEnd || expected != char.ToLowerInvariant(scanner.Peek()))
                {
                    scanner.Seek(offset);
                    return ParserMatch<char, string>.CreateFailureMatch(scanner, offset);
                }
                scanner.Read();
            }
            return ParserMatch<char, string>.CreateSuccessfulMatch(scanner, offset, _str.Length);
        }
    }
}
