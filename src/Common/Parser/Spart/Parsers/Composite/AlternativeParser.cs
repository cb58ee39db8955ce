/*
 * Ordered choice: the first parser wins if it matches. Otherwise the second is tried from the same
 * start, and the scanner is put back to that start after each failed branch.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
    [ComVisible(false)]
    public sealed class AlternativeParser<T, S> : BinaryTerminalParser<T, S>
    {
        public AlternativeParser(Parser<T, S> first, Parser<T, S> second)
            : base(first, second)
        {
        }

        protected override ParserMatch<T, S> ParseMain(IScanner<T, S> scanner, IParserContext<T, S> context)
        {
            long offset = scanner.Offset;
            ParserMatch<T, S> match = FirstParser.Parse(scanner, context);
            if (match.Success)
            {
                return match;
            }
            // Rewinding undoes anything the first branch consumed, so on input "ab" with branches
            // "ax" and "ab" the second branch still starts at 'a'.
            scanner.Seek(offset);
            match = SecondParser.Parse(scanner, context);
            if (match.Success)
            {
                return match;
            }
            scanner.Seek(offset);
            return ParserMatch<T, S>.CreateFailureMatch(scanner);
        }
    }
}
