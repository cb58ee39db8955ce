/*
 * Base of every parser: Parse runs the subclass's ParseMain and, on success, reports the match
 * either to the parsing context or to Act subscribers.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Actions;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    [ComVisible(false)]
    public abstract class Parser<T, S> : ICloneable<Parser<T, S>>
    {
        protected abstract ParserMatch<T, S> ParseMain(IScanner<T, S> scanner, IParserContext<T, S> context);

        protected Parser()
        {
        }

        public ParserMatch<T, S> Parse(IScanner<T, S> scanner)
        {
            return Parse(scanner, null);
        }

        public ParserMatch<T, S> Parse(IScanner<T, S> scanner, IParserContext<T, S> context)
        {
            ParserMatch<T, S> match = ParseMain(scanner, context);
            if (match.Success)
            {
                // With a context, the match goes to context.OnParserMatch and Parse does not raise
                // Act itself; without one, Act fires directly. Failed matches notify nobody.
                if (context != null)
                {
                    context.OnParserMatch(this, match);
                }
                else
                {
                    OnAction(match);
                }
            }
            return match;
        }

        public event ActionHandler<T, S> Act;

        protected void OnAction(ParserMatch<T, S> m)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a call through null.
            ActionHandler<T, S> handler = Act;
            if (handler != null)
            {
                handler(this, new ActionEventArgs<T, S>(m));
            }
        }
    }
}
