/*
 * Matches the first parser and then the second right after it, joining both into one match; if
 * either fails, the scanner returns to where the sequence began.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
    [ComVisible(false)]
    public class SequenceParser<T, S> : BinaryTerminalParser<T, S>
    {
        public SequenceParser(Parser<T, S> first, Parser<T, S> second)
            : base(first, second)
        {
        }

        protected override ParserMatch<T, S> ParseMain(IScanner<T, S> scanner, IParserContext<T, S> context)
        {
            long offset = scanner.Offset;
            ParserMatch<T, S> match = FirstParser.Parse(scanner, context);
            if (match.Success)
            {
                ParserMatch<T, S> secondMatch = SecondParser.Parse(scanner, context);
                if (secondMatch.Success)
                {
                    // Concat extends the first match with the second, so the result spans both
                    // parts.
                    match.Concat(secondMatch);
                }
                else
                {
                    // A failed second part makes the whole sequence fail at the start offset, even
                    // though the first part matched.
                    match = ParserMatch<T, S>.CreateFailureMatch(scanner, offset);
                }
            }
            if (!match.Success)
            {
                scanner.Seek(offset);
            }
            return match;
        }
    }
}
