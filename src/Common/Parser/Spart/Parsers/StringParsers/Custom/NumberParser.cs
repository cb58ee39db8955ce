/*
 * Matches runs of ASCII digits, by default one or more with no practical upper limit. With negate
 * set the run is made of non-digit characters instead, and min and max bound the length of the
 * run.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class NumberParser : RepetitionParser<char, string>
    {
        public NumberParser()
            : this(false)
        {
        }

        public NumberParser(bool negate)
            : this(1, int.MaxValue, negate)
        {
        }

        public NumberParser(int min, int max)
            : this(min, max, false)
        {
        }

        public NumberParser(int min, int max, bool negate)
            : base(new ASCIICharParser(48, 57, negate), min, max)
        {
        }
    }
}
