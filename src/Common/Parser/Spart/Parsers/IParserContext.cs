/*
 * Contract for receiving a parser together with a match it produced.
 */
namespace PellaLor.Common.Parser.Spart.Parsers
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IParserContext<T, S>
	{
		void OnParserMatch(Parser<T, S> parser, ParserMatch<T, S> match);
	}
}
