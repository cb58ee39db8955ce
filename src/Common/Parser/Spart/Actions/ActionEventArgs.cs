/*
 * Carries a successful parser match to Act handlers and exposes only the match's semantic value,
 * read from the match each time Value is used.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers;

namespace PellaLor.Common.Parser.Spart.Actions
{
    [ComVisible(false)]
    public sealed class ActionEventArgs<T, S> : EventArgs
    {
        private readonly ParserMatch<T, S> m_Match;

        public ActionEventArgs(ParserMatch<T, S> match)
        {
            m_Match = match;
        }

        public S Value
        {
            get
            {
                return m_Match.Value;
            }
        }
    }
}
