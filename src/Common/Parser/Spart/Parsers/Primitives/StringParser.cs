using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Primitives
{
    [ComVisible(false)]
    public sealed class StringParser : TerminalParser<char, string>
    {
        private readonly string _str;

        public StringParser(string str)
        {
            _str = str;
        }

        /// <summary>
        /// Matches the literal exactly, case included; a partial match rewinds.
        /// </summary>
        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            foreach (char expected in _str)
            {
                if (scanner.AtEnd || expected != scanner.Peek())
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
