/*
 * Matches one character that appears in the given array or, with Negate set, any character that
 * does not appear in it.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Actions;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom
{
    [ComVisible(false)]
    public sealed class AnyCharInArrayParser : NegatableParser<char, string>
    {
        private readonly char[] _charArray;

        public AnyCharInArrayParser(char[] chararray, bool negate)
            : this(chararray, negate, null)
        {
        }

        public AnyCharInArrayParser(char[] chararray, bool negate, ActionHandler<char, string> act)
        {
            _charArray = chararray;
            Negate = negate;
        }

        protected override ParserMatch<char, string> ParseMain(IScanner<char, string> scanner, IParserContext<char, string> context)
        {
            long offset = scanner.Offset;
            // Array.IndexOf scans the array in order and compares characters exactly, so case
            // matters.
            bool found = Array.IndexOf(_charArray, scanner.Peek()) != -1;
            // Failing when found equals Negate covers both modes: with the array {',', ';'}, ','
            // fails only when negated and 'x' fails only when not. Nothing has been read at this
            // point, so a failure consumes nothing.
            if (found == Negate)
            {
                return ParserMatch<char, string>.CreateFailureMatch(scanner);
            }
            ParserMatch<char, string> match = ParserMatch<char, string>.CreateSuccessfulMatch(scanner, offset, 1);
            scanner.Read();
            return match;
        }
    }
}
