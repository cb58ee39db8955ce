/*
 * Builds composite parsers from argument lists by nesting binary sequence or choice parsers, and
 * wraps a parser as optional.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Parser.Spart.Parsers.Composite;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Parser.Spart.Parsers
{
    [ComVisible(false)]
    public static class Ops<T, S>
    {
        public static SequenceParser<T, S> Sequence(params Parser<T, S>[] args)
        {
            return DistillParser<SequenceParser<T, S>>(args);
        }

        public static AlternativeParser<T, S> Choice(params Parser<T, S>[] args)
        {
            return DistillParser<AlternativeParser<T, S>>(args);
        }

        private static Q DistillParser<Q>(Parser<T, S>[] args) where Q : BinaryTerminalParser<T, S>
        {
            // Folds from the left, so arguments a, b, c become Q(Q(a, b), c) and earlier parsers
            // sit deepest and run first.
            Parser<T, S> result = args[0];
            // The constructor of Q that takes two parsers is looked up once through FastInvoke and
            // reused for each pair.
            FastInvokeConstructor constructor = FastInvoke.GetConstructorInvoker(typeof(Q), new Type[] { typeof(Parser<T, S>), typeof(Parser<T, S>) });
            for (int i = 1; i < args.Length; i++)
            {
                Parser<T, S> next = args[i];
                result = constructor.Invoke(new object[] { result, next }) as Parser<T, S>;
            }
            return (Q)result;
        }

        public static RepetitionParser<T, S> Optional(Parser<T, S> parser)
        {
            // Optional is a repetition of the parser from zero to one times.
            return new RepetitionParser<T, S>(parser, 0, 1);
        }
    }
}
