/*
 * Recognises "http" in any case, an optional "s", then "://", and then the URL characters accepted
 * by ValidUrlAddressParser, all as one sequence.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class HttpUrlParser : SequenceParser<char, string>
    {
        public HttpUrlParser()
            : base(new CaseInsensitiveStringParser("http"),
                   StringOps.Sequence(StringOps.Optional(new CaseInsensitiveStringParser("s")), StringPrims.Str("://"), new ValidUrlAddressParser()))
        {
        }
    }
}
