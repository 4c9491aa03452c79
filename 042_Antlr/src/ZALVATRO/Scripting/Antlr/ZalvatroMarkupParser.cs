/*
 * Parses markup text with the generated lexer and parser, then answers questions about it by
 * walking the tree with a fresh listener and reading what that listener gathered. Parse and walk
 * failures are logged, not thrown, so callers get an empty result, null or false instead. The
 * recover flag chooses between stopping at the first error and letting ANTLR recover and still
 * return a tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using ZalvaTro.Download.Markup;
using static Logging;

namespace ZALVATRO.Scripting.Antlr
{
    internal class ZalvatroMarkupParser : IMarkupParser
    {
        private readonly bool _recover;

        public ZalvatroMarkupParser(bool recover)
        {
            _recover = recover;
        }

        /// <summary>
        /// Unlike TryGetVariable, this includes NCalc names. Null or unparsable text gives an empty
        /// sequence.
        /// </summary>
        public IEnumerable<Directive> MachineVariables(string text)
        {
            if (text != null && TryCreateTree(text, out var tree))
            {
                var processor = new MachineVariableExtractor {IncludeNCalcVariables = true};

                WalkTree(processor, tree);

                return processor.MachineVariables;
            }

            return Enumerable.Empty<Directive>();
        }

        public bool TryGetVariable(string text, out Directive directive)
        {
            if (text != null && TryCreateTree(text, out var tree))
            {
                var processor = new MachineVariableExtractor {IncludeNCalcVariables = false};

                WalkTree(processor, tree);

                // Only var path pairs count here; the first one in walk order wins.
                directive = processor.MachineVariables.FirstOrDefault();
            }

            else
            {
                directive = null;
            }

            return directive is not null;
        }

        public Syntax Syntax(string text, out bool didMatch)
        {
            // False when the text is null or fails to parse.
            didMatch = false;

            if (text != null && TryCreateTree(text, out var tree))
            {
                // didMatch reflects parsing only. A walk that fails partway still leaves it true,
                // with whatever syntax was built so far.
                didMatch = true;
                var processor = new MarkupSyntaxer();

                WalkTree(processor, tree);

                return processor.Syntax;
            }

            return new Syntax();
        }

        private void WalkTree(IParseTreeListener listener, IParseTree tree)
        {
            try
            {
                // Exceptions from listener callbacks are logged and swallowed, so callers return
                // the partial results gathered before the failure.
                ParseTreeWalker.Default.Walk(listener, tree);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private bool TryCreateTree(string text, out IParseTree result)
        {
            try
            {
                var parser = CreateParser(text);
                // The token stream pulls tokens from the lexer lazily while document() runs, so
                // lexer errors in bail mode surface here and are caught too.
                result = parser.document();
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                result = null;
                return false;
            }
        }

        private MarkupParser CreateParser(string text)
        {
            var lexer = CreateLexer(text);
            var tokens = new CommonTokenStream(lexer);

            var parser = new MarkupParser(tokens)
            {
                BuildParseTree = true
            };

            if (!_recover)
            {
                // The bail strategy throws on the first syntax error, which makes TryCreateTree
                // return false. With recovery, the default strategy repairs the input and still
                // returns a tree.
                parser.ErrorHandler = new BailErrorStrategy();
            }

            return parser;
        }

        private ITokenSource CreateLexer(string text)
        {
            ICharStream chars = CharStreams.fromstring(text);
            return _recover ? new MarkupLexer(chars) : new BailMarkupLexer(chars);
        }

        private void LogError(Exception ex)
        {
            Logger.Error("Parse error.", ex);
        }
    }
}
