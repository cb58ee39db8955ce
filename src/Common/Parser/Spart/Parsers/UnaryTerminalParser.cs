/*
 * Base for parsers that wrap one inner parser, which can be replaced later through the Parser
 * property.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    [ComVisible(false)]
    public abstract class UnaryTerminalParser<T, S> : TerminalParser<T, S>
    {
        private Parser<T, S> m_Parser;

        protected UnaryTerminalParser(Parser<T, S> parser)
        {
            // Assigning through the property applies its null check to constructor input too, so
            // passing null throws ArgumentNullException.
            this.Parser = parser;
        }

        public Parser<T, S> Parser
        {
            get
            {
                return m_Parser;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "parser cannot be null");
                }
                m_Parser = value;
            }
        }
    }
}
