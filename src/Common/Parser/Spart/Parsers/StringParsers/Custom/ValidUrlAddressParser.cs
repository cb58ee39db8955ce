/*
 * Consumes the longest run of ASCII letters, digits and the characters / % . = & ? - _ and
 * succeeds if it read at least one character.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class ValidUrlAddressParser : TerminalParser<char, string>
    {
        public ValidUrlAddressParser()
        {
        }

        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            while (!scanner.AtEnd)
            {
                char current = scanner.Peek();
                if ((current < 'a' || current > 'z') && (current < 'A' || current > 'Z') && (current < '0' || current > '9') &&
                    current != '/' && current != '%' && current != '.' && current != '=' && current != '&' && current != '?' && current != '-' && current != '_')
                {
                    // Any other character ends the run without being consumed, so "host:8080"
                    // stops at ':' after four characters.
                    break;
                }
                scanner.Read();
            }
            // The match length is how far the offset moved. A failure needs no rewind because
            // nothing was read.
            if (scanner.Offset != offset)
            {
                return ParserMatch<char, string>.CreateSuccessfulMatch(scanner, offset, Convert.ToInt32(scanner.Offset - offset));
            }
            return ParserMatch<char, string>.CreateFailureMatch(scanner, offset);
        }
    }
}
