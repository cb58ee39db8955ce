/*
 * Factory for literal parsers: Str wraps the given text in a StringParser.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Primitives;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers
{
    [ComVisible(false)]
    public sealed class StringPrims
    {
        public static StringParser Str(string s)
        {
            return new StringParser(s);
        }
    }
}
