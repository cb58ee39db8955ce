using System.Runtime.InteropServices;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    /// <summary>
    /// Base of the parsers that combine two parsers.
    /// </summary>
    [ComVisible(false)]
    public abstract class BinaryTerminalParser<T, S> : TerminalParser<T, S>
    {
        private readonly Parser<T, S> m_FirstParser;
        private readonly Parser<T, S> m_SecondParser;

        protected BinaryTerminalParser(Parser<T, S> first, Parser<T, S> second)
        {
            m_FirstParser = first;
            m_SecondParser = second;
        }

        public Parser<T, S> FirstParser
        {
            get
            {
                return m_FirstParser;
            }
        }

        public Parser<T, S> SecondParser
        {
            get
            {
                return m_SecondParser;
            }
        }
    }
}
