/*
 * Matches a run of one or more characters, each of them in the array or, when negated, each of
 * them absent from it, by repeating AnyCharInArrayParser.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class AnyCharInArrayStringParser : RepetitionParser<char, string>
    {
        public AnyCharInArrayStringParser(char[] chararray, bool negate)
            : base(new AnyCharInArrayParser(chararray, negate), 1, int.MaxValue)
        {
        }
    }
}
