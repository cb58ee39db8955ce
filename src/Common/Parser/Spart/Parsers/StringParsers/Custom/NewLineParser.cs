/*
 * Matches exactly a carriage return followed by a line feed.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class NewLineParser : TerminalParser<char, string>
    {
        public NewLineParser()
        {
        }

        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            int length = 0;
            if (scanner.Peek() == '\r')
            {
                scanner.Read();
                length++;
            }
            if (scanner.Peek() == '\n')
            {
                scanner.Read();
                length++;
            }
            // Both characters are required: "\r\n" gives length 2, while a lone "\r" or "\n" gives
            // 1 and fails.
            if (length == 2)
            {
                return ParserMatch<char, string>.CreateSuccessfulMatch(scanner, offset, length);
            }
            // Rewinding drops a lone character read above, so a failure consumes nothing.
            scanner.Seek(offset);
            return ParserMatch<char, string>.CreateFailureMatch(scanner);
        }
    }
}
