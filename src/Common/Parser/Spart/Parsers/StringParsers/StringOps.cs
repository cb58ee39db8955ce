/*
 * Shorthands for Ops with char input and string values, so grammar code can write
 * StringOps.Sequence(a, b) without type arguments; each call is forwarded unchanged.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers
{
    [ComVisible(false)]
    public static class StringOps
    {
        public static SequenceParser<char, string> Sequence(params Parser<char, string>[] args)
        {
            return Ops<char, string>.Sequence(args);
        }

        public static AlternativeParser<char, string> Choice(params Parser<char, string>[] args)
        {
            return Ops<char, string>.Choice(args);
        }

        public static RepetitionParser<char, string> Optional(Parser<char, string> parser)
        {
            return Ops<char, string>.Optional(parser);
        }
    }
}
