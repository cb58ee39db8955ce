using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.Composite
{
    [ComVisible(false)]
    public class RepetitionParser<T, S> : UnaryTerminalParser<T, S>
    {
        private readonly int m_LowerBound;
        private readonly int m_UpperBound;

        public RepetitionParser(Parser<T, S> parser, int count)
            : this(parser, count, count)
        {
        }

        public RepetitionParser(Parser<T, S> parser, int min, int max)
            : base(parser)
        {
            m_LowerBound = min;
            m_UpperBound = max;
        }

        /// <summary>
        /// Matches the inner parser at least min and at most max times in a row; stops early at the
        /// end of input. Fewer than min matches fail and rewind the scanner.
        /// </summary>
        protected override ParserMatch<T, S> ParseMain(IScanner<T, S> scanner, IParserContext<T, S> context)
        {
            long offset = scanner.Offset;
            ParserMatch<T, S> match = ParserMatch<T, S>.CreateSuccessfulMatch(scanner, offset, 0);
            int count = 0;
            while (count < m_UpperBound && !scanner.AtEnd)
            {
                ParserMatch<T, S> next = Parser.Parse(scanner, context);
                if (!next.Success)
                {
                    break;
                }
                ++count;
                match.Concat(next);
            }
            if (count < m_LowerBound)
            {
                scanner.Seek(offset);
                return ParserMatch<T, S>.CreateFailureMatch(scanner, offset);
            }
            return match;
        }
    }
}
