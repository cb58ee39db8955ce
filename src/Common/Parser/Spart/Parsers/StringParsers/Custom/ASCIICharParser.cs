/*
 * Matches one character whose code lies in an inclusive range or, with Negate set, any character
 * outside that range.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class ASCIICharParser : NegatableParser<char, string>
    {
        private readonly int _minASCII;
        private readonly int _maxASCII;
        private readonly char[] _excludedChars;

        public ASCIICharParser(int minASCII, int maxASCII)
            : this(minASCII, maxASCII, false)
        {
        }

        public ASCIICharParser(int minASCII, int maxASCII, bool negate)
        {
            _minASCII = minASCII;
            _maxASCII = maxASCII;
            Negate = negate;
        }

        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            char current = scanner.Peek();
            // Both bounds are inclusive, so with 48 and 57 the characters '0' to '9' count as in
            // range.
            bool inRange = current >= _minASCII && current <= _maxASCII && (_excludedChars == null || Array.IndexOf(_excludedChars, current) == -1);
            // Negate flips the outcome: an in-range character fails when negated, and an
            // out-of-range one fails when not.
            if (inRange && Negate || !inRange && !Negate)
            {
                return ParserMatch<char, string>.CreateFailureMatch(scanner);
            }
            scanner.Peek();
            // The match is built at the start offset with length 1 before Read moves the scanner
            // past the character.
            ParserMatch<char, string> match = ParserMatch<char, string>.CreateSuccessfulMatch(scanner, offset, 1);
            scanner.Read();
            return match;
        }
    }
}
