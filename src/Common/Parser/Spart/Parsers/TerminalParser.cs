/*
 * Abstract base shared by terminal parsers; it adds nothing to Parser.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    [ComVisible(false)]
    public abstract class TerminalParser<T, S> : Parser<T, S>
    {
        protected TerminalParser()
        {
        }
    }
}
