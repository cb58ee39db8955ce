using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    /// <summary>
    /// The span a parser matched in its scanner; a negative length marks a failed match.
    /// </summary>
    [ComVisible(false)]
    public sealed class ParserMatch<T, S>
    {
        private readonly IScanner<T, S> m_Scanner;
        private readonly long m_Offset;
        private int m_Length;

        private ParserMatch(IScanner<T, S> scanner, long offset, int length)
        {
            m_Scanner = scanner;
            m_Offset = offset;
            m_Length = length;
        }

        public static ParserMatch<T, S> CreateFailureMatch(IScanner<T, S> scanner)
        {
            return CreateFailureMatch(scanner, scanner.Offset);
        }

        public static ParserMatch<T, S> CreateFailureMatch(IScanner<T, S> scanner, long offset)
        {
            return new ParserMatch<T, S>(scanner, offset, -1);
        }

        public static ParserMatch<T, S> CreateSuccessfulMatch(IScanner<T, S> scanner, long offset, int length)
        {
            return new ParserMatch<T, S>(scanner, offset, length);
        }

        public bool Success
        {
            get
            {
                return m_Length >= 0;
            }
        }

        public long Offset
        {
            get
            {
                return m_Offset;
            }
        }

        public int Length
        {
            get
            {
                return m_Length;
            }
        }

        /// <summary>
        /// The matched part of the input.
        /// </summary>
        public S Value
        {
            get
            {
                return m_Scanner.Subvalue(m_Offset, m_Length);
            }
        }

        /// <summary>
        /// Extends this match by a successful match that follows it directly.
        /// </summary>
        public void Concat(ParserMatch<T, S> match)
        {
            m_Length += match.Length;
        }
    }
}
