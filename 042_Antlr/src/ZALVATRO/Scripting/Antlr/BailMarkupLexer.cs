/*
 * Lexer variant that stops at the first lexical error instead of recovering. Both Recover
 * overloads throw an InvalidOperationException that wraps the recognition exception, which aborts
 * lexing and, through the token stream, the whole parse.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Antlr4.Runtime;

namespace ZALVATRO.Scripting.Antlr
{
    internal class BailMarkupLexer : MarkupLexer
    {
        public BailMarkupLexer(ICharStream input)
            : base(input)
        {}

        public override void Recover(RecognitionException re)
        {
            ThrowRecoveryCanceledException(re);
        }

        public override void Recover(LexerNoViableAltException e)
        {
            ThrowRecoveryCanceledException(e);
        }

        private void ThrowRecoveryCanceledException(Exception e)
        {
            throw new InvalidOperationException("Lexer recovery canceled.", e);
        }
    }
}
