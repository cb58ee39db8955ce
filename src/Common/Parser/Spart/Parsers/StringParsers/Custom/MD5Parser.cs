/*
 * Repeats a single letter-or-digit parser with count 32; the codes 48-57, 97-122 and 65-90 are
 * '0'-'9', 'a'-'z' and 'A'-'Z'.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class MD5Parser : RepetitionParser<char, string>
    {
        public MD5Parser()
            : base(StringOps.Choice(new ASCIICharParser(48, 57), StringOps.Choice(new ASCIICharParser(97, 122), new ASCIICharParser(65, 90))), 32)
        {
        }
    }
}
