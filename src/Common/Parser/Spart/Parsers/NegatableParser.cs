/*
 * Base for single-token parsers whose test can be inverted: when Negate is set, subclasses treat
 * input that passes their test as a failure and everything else as a match.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    [ComVisible(false)]
    public abstract class NegatableParser<T, S> : TerminalParser<T, S>
    {
        private bool m_Negate;

        protected NegatableParser()
        {
        }

        public bool Negate
        {
            get
            {
                return m_Negate;
            }
            set
            {
                m_Negate = value;
            }
        }
    }
}
