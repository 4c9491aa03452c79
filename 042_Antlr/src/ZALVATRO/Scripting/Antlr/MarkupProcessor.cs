/*
 * Parses a markup string with ANTLR and reports what it recognised as a list of text lines, one
 * per construct, without building anything from it. The constructor wires text, lexer, token
 * stream and parser once, and Diagnostics and ToString each rewind the parser and parse the whole
 * document again, so they can be called repeatedly and in any order. During Diagnostics the tree
 * walker calls the Enter overrides in document order, and each one appends a "Method: value" line
 * to a shared list through the AddDiagnostic helpers. Any exception while parsing or walking ends
 * the walk and is logged, including the ArgumentException thrown for an unrecognised keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace ZALVATRO.Scripting.Antlr
{
    // See https://github.com/antlr/antlr4/blob/dev/doc/listeners.md

    public class MarkupProcessor : MarkupParserBaseListener
    {
        /// <summary>
        /// Built once here and reused for every parse, because CreateTree rewinds its token stream
        /// before each use.
        /// </summary>
        private readonly MarkupParser _parser;
        /// <summary>
        /// Filled by the Enter overrides during a walk and cleared at the start of each Diagnostics
        /// call, so it holds only the lines of the latest call.
        /// </summary>
        private readonly List<string> _diagnostics = new List<string>();

        /// <summary>
        /// Nothing is parsed here; parsing happens on each Diagnostics or ToString call. With
        /// recover false, BailMarkupLexer is used and the parser gets ANTLR's BailErrorStrategy,
        /// which throws on the first syntax error instead of recovering.
        /// </summary>
        public MarkupProcessor(string text, bool recover)
        {
            var inputStream = CharStreams.fromstring(text);
            // The cast to ITokenSource gives both branches of the conditional a common type.
            var lexer = recover ? (ITokenSource)new MarkupLexer(inputStream) : new BailMarkupLexer(inputStream);
            var tokenStream = new CommonTokenStream(lexer);

            // BuildParseTree must stay on, because Diagnostics walks the tree and ToString prints
            // it.
            _parser = new MarkupParser(tokenStream)
            {
                BuildParseTree = true,
            };

            if (!recover)
            {
                _parser.ErrorHandler = new BailErrorStrategy();
            }
        }

        private IVocabulary Vocab => _parser.Vocabulary;

        private IParseTree CreateTree()
        {
            // Reset rewinds the token stream and clears parser state, so a second call starts
            // again from the first token and not from the end of input left by the previous parse.
            // document is the start rule, and its context is the root of the tree.
            _parser.Reset();
            return _parser.document();
        }

        public IEnumerable<string> Diagnostics()
        {
            _diagnostics.Clear();

            // Lines added before an exception are kept, and the bare "<parse error>" line is
            // appended after them.
            try
            {
                ParseTreeWalker.Default.Walk(this, CreateTree());
            }
            catch (Exception ex)
            {
                LogError(ex);
                AddDiagnostic("<parse error>");
            }

            // AsReadOnly wraps the same list rather than copying it, so a later Diagnostics call
            // clears and refills what an earlier result shows.
            return _diagnostics.AsReadOnly();
        }

        /// <summary>
        /// Reparses and returns ANTLR's LISP-style tree text, with rule names taken from the
        /// parser; any failure returns "&lt;parse error&gt;" instead of throwing.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return CreateTree().ToStringTree(_parser);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return "<parse error>";
            }
        }

        private void LogError(Exception ex)
        {
            Logging.Logger.Error("Parse error.", ex);
        }

        #region Helpers

        private string Symbol(ITerminalNode terminalNode)
        {
            // GetDisplayName gives the token's literal name if the grammar has one, otherwise its
            // symbolic name, otherwise the type number.
            return Vocab.GetDisplayName(terminalNode.Symbol.Type);
        }

        private string TextAndSymbol(ITerminalNode terminalNode)
        {
            string text = terminalNode.GetText();
            string symbol = Symbol(terminalNode);

            // A token with text abc yields abc followed by its display name in square brackets.
            return text + " [" + symbol + "]";
        }

        private void AddDiagnostic(string methodName, ITerminalNode terminalNode)
        {
            AddDiagnostic(methodName, TextAndSymbol(terminalNode));
        }

        private void AddDiagnostic(string methodName, string value)
        {
            AddDiagnostic(methodName + ": " + value);
        }

        private void AddDiagnostic(string text)
        {
            _diagnostics.Add(text);
        }

        #endregion

        #region Parser methods

        public override void EnterField([NotNull] MarkupParser.FieldContext context)
        {
            // The line shows the FIELD_TEXT token's text and its token name.
            AddDiagnostic(nameof(EnterField), context.FIELD_TEXT());
        }

        public override void EnterField_join([NotNull] MarkupParser.Field_joinContext context)
        {
            // The join part is added only when a join_text child exists; if that child has no
            // JOIN_TEXT token, the join shows as empty, e.g. "Field=Name, join=".
            var value = "Field=" + context.JOIN_FIELD_TEXT().GetText();

            if (context.join_text() is MarkupParser.Join_textContext join_text)
            {
                var joinText = join_text.JOIN_TEXT()?.GetText() ?? string.Empty;

                value += $", join={joinText}";
            }

            AddDiagnostic(nameof(EnterField_join), value);
        }

        public override void EnterName_word([NotNull] MarkupParser.Name_wordContext context)
        {
            EnterName(context.OPEN_WORD_PAIR(), context.WORD_PAIR_VALUE());
        }

        public override void EnterName_path([NotNull] MarkupParser.Name_pathContext context)
        {
            EnterName(context.OPEN_PATH_PAIR(), context.PATH_PAIR_VALUE());
        }

        public override void EnterName_exp([NotNull] MarkupParser.Name_expContext context)
        {
            AddDiagnostic(nameof(EnterName_exp), context.ncalc_exp().GetText());
        }

        public override void EnterName_any([NotNull] MarkupParser.Name_anyContext context)
        {
            EnterName(context.OPEN_ANY_PAIR(), context.ANY_PAIR_VALUE());
        }

        /// <summary>
        /// The word, path and any name rules share this method and differ only in which open and
        /// value tokens they carry; the expression rule is reported separately through its
        /// ncalc_exp text.
        /// </summary>
        private void EnterName(ITerminalNode openNode, ITerminalNode valueNode)
        {
            var nameType = NameTypeFromOpenNode(openNode);
            var value = TextAndSymbol(valueNode);
            var text = $"{nameof(NameType)}={nameType} value={value}";

            AddDiagnostic($"{nameof(EnterName)}", text);
        }

        private NameType NameTypeFromOpenNode(ITerminalNode openNode)
        {
            var openText = NameTypeTextFromOpenNode(openNode);

            // Matching is case-insensitive through ToLower. Any other text throws
            // ArgumentException, which ends the walk and becomes "<parse error>" in Diagnostics.
            var nameType = openText.ToLower() switch
            {
                "env" => NameType.Env,
                "exp" => NameType.Exp,
                "prop" => NameType.Prop,
                "res" => NameType.Res,
                "url" => NameType.Url,
                "var" => NameType.Var,
                _ => throw new ArgumentException($"Unknown {nameof(NameType)} value: \"{openText}\".")
            };

            return nameType;
        }

        private string NameTypeTextFromOpenNode(ITerminalNode openNode)
        {
            string openText = openNode.GetText();

            // Cuts two leading characters and one trailing character without checking what they
            // are. For "{&env:" (length 6), Substring(2, 6 - 2 - 1) gives "env". Text shorter than
            // three characters throws ArgumentOutOfRangeException.
            return openText.Substring("{&".Length, openText.Length - "{&".Length - ":".Length);
        }

        public override void EnterLiteral([NotNull] MarkupParser.LiteralContext context)
        {
            var literalType = LiteralTypeFromContext(context);
            var text = $"{nameof(LiteralType)}={literalType}";

            AddDiagnostic($"{nameof(EnterLiteral)}", text);
        }

        private LiteralType LiteralTypeFromContext(MarkupParser.LiteralContext context)
        {
            var literalText = LiteralTypeTextFromContext(context);

            // Follows the same rule as the name types: the lookup is case-insensitive, and unknown
            // text throws and ends the walk.
            var literalType = literalText.ToLower() switch
            {
                "bands" => LiteralType.Bands,
                "lb" => LiteralType.Lb,
                "n" => LiteralType.N,
                "pages" => LiteralType.Pages,
                "rb" => LiteralType.Rb,
                "rows" => LiteralType.Rows,
                _ => throw new ArgumentException($"Unknown {nameof(LiteralType)} value: \"{literalText}\".")
            };

            return literalType;
        }

        private string LiteralTypeTextFromContext(MarkupParser.LiteralContext context)
        {
            // Start at "{&".Length to drop the type prefix.
            return context.OPEN_LITERAL().GetText().Substring("{&".Length);
        }

        public override void EnterOffsetable([NotNull] MarkupParser.OffsetableContext context)
        {
            var offsetableType = OffsetableTypeFromContext(context);
            var text = $"{nameof(OffsetableType)}={offsetableType}";

            // The offset appears only when both the sign token and the value token are present.
            if (TryGetOffsetFromContext(context, out int offset))
            {
                text += $", offset={offset}";
            }

            AddDiagnostic($"{nameof(EnterOffsetable)}", text);
        }

        private OffsetableType OffsetableTypeFromContext(MarkupParser.OffsetableContext context)
        {
            var offsetableText = OffsetableTypeTextFromContext(context);

            var offsetableType = offsetableText.ToLower() switch
            {
                "band" => OffsetableType.Band,
                "page" => OffsetableType.Page,
                "row" => OffsetableType.Row,
                _ => throw new ArgumentException($"Unknown {nameof(OffsetableType)} value: \"{offsetableText}\".")
            };

            return offsetableType;
        }

        private string OffsetableTypeTextFromContext(MarkupParser.OffsetableContext context)
        {
            // Start at "{&".Length to drop the type prefix.
            return context.OPEN_OFFSETABLE().GetText().Substring("{&".Length);
        }

        private bool TryGetOffsetFromContext(MarkupParser.OffsetableContext context, out int result)
        {
            // Either token may be absent, hence the null-conditional calls. If either text is
            // missing or empty, there is no offset and the result is 0.
            var op = context.OFFSET_OP()?.GetText();
            var val = context.OFFSET_VAL()?.GetText();

            if (!string.IsNullOrEmpty(op) &&
                !string.IsNullOrEmpty(val))

            {
                // int.Parse throws on text that is not an integer or that overflows Int32. The
                // sign is applied separately, so "-" with "3" gives -3, and any other operator
                // keeps 3.
                result = int.Parse(val);

                if (op == "-")
                {
                    result = -result;
                }

                return true;
            }

            result = 0;
            return false;
        }

        public override void EnterNow([NotNull] MarkupParser.NowContext context)
        {
            var text = $"Now";

            if (TryGetNowOffsetFromContext(context, out TimeSpan offset))
            {
                text += $", offset={offset}";
            }

            AddDiagnostic($"{nameof(EnterNow)}", text);
        }

        private bool TryGetNowOffsetFromContext(MarkupParser.NowContext context, out TimeSpan result)
        {
            var op = context.NOW_OFFSET_OP()?.GetText();
            var val = context.NOW_OFFSET_VAL()?.GetText();

            if (!string.IsNullOrEmpty(op) &&
                !string.IsNullOrEmpty(val))
            {
                // The value uses TimeSpan's standard format: "1:30" parses to 1 hour 30 minutes,
                // and "-" then negates it to -01:30:00. Unparsable text throws FormatException.
                result = TimeSpan.Parse(val);

                if (op == "-")
                {
                    result = -result;
                }

                return true;
            }

            result = TimeSpan.Zero;
            return false;
        }

        public override void EnterIif([NotNull] MarkupParser.IifContext context)
        {
            var cond = context.iif_cond();
            var lo = cond.iif_left_operand().GetText();
            var op = cond.iif_operator().GetText();
            var ro = cond.iif_right_operand().GetText();
            var tc = context.iif_true_exp().GetText();
            var fc = context.iif_false_exp().GetText();
            // Rebuilds the condition in source order with single spaces between the parts, e.g. "a
            // < b ? x : y".
            var text = $"{lo} {op} {ro} ? {tc} : {fc}";

            AddDiagnostic($"{nameof(EnterIif)}", text);
        }

        public override void EnterFormat_literal([NotNull] MarkupParser.Format_literalContext context)
        {
            var literalType = FormatLiteralFromContext(context);
            var text = $"{nameof(FormatLiteral)}={literalType}";

            AddDiagnostic($"{nameof(EnterFormat_literal)}", text);
        }

        private FormatLiteral FormatLiteralFromContext(MarkupParser.Format_literalContext context)
        {
            var formatText = context.FORMAT_LITERAL().GetText();

            // The FORMAT_LITERAL text is compared whole, so the matched keys keep their leading
            // underscore.
            var literalType = formatText.ToLower() switch
            {
                "_decode" => FormatLiteral.Decode,
                "_encode" => FormatLiteral.Encode,
                "_htmldecode" => FormatLiteral.HtmlDecode,
                "_htmlencode" => FormatLiteral.HtmlEncode,
                "_lower" => FormatLiteral.Lower,
                "_trim" => FormatLiteral.Trim,
                "_upper" => FormatLiteral.Upper,
                _ => throw new ArgumentException($"Unknown {nameof(FormatLiteral)} value: \"{formatText}\".")
            };

            return literalType;
        }

        public override void EnterFormat_mid([NotNull] MarkupParser.Format_midContext context)
        {
            var args = GetFormatMidArgs(context);
            // Arguments 3 and 5 give "[3][5]". With no arguments, Join returns an empty string and
            // the value is "[]". The int.Parse in GetFormatMidArgs runs lazily, during this Join.
            var value = "[" + string.Join("][", args) + "]";

            AddDiagnostic($"{nameof(EnterFormat_mid)}", value);
        }

        private IEnumerable<int> GetFormatMidArgs(MarkupParser.Format_midContext context)
        {
            return context.format_mid_arg()
                .Select(arg => int.Parse(arg.FORMAT_MID_ARG().GetText()));
        }

        public override void EnterFormat_rex([NotNull] MarkupParser.Format_rexContext context)
        {
            var pattern = context.rex_pattern().GetText();
            var replacement = context.rex_replacement()?.GetText() ?? string.Empty;
            var options = context.rex_options()?.GetText();
            // A missing replacement prints as empty, giving "pattern / ". The options part is
            // added only when it is non-empty.
            var text = pattern + " / " + replacement;

            if (!string.IsNullOrEmpty(options))
            {
                text += " / " + options;
            }

            AddDiagnostic($"{nameof(EnterFormat_rex)}", text);
        }

        public override void EnterFormat_num([NotNull] MarkupParser.Format_numContext context)
        {
            var numFormat = context.format_num_arg().GetText();

            AddDiagnostic($"{nameof(EnterFormat_num)}", numFormat);
        }

        public override void EnterFormat_datetime([NotNull] MarkupParser.Format_datetimeContext context)
        {
            var dateTimeFormat = AssembleDateTimeFormat(context);

            AddDiagnostic($"{nameof(EnterFormat_datetime)}", dateTimeFormat);
        }

        private string AssembleDateTimeFormat(MarkupParser.Format_datetimeContext context)
        {
            string closeText = context.CLOSE_FORMAT_DATETIME().GetText();
            // Drops the last character of the closing token: a closing text of n characters
            // contributes its first n - 1. Empty closing text would throw
            // ArgumentOutOfRangeException.
            string close = closeText.Substring(0, closeText.Length - 1);

            // The FORMAT_DATETIME terminal node is concatenated through its string form, and the
            // trimmed closing text follows it.
            return context.FORMAT_DATETIME() + close;
        }

        public override void EnterText([NotNull] MarkupParser.TextContext context)
        {
            // Unexpected choices appear to be a bug in the parser.
            ITerminalNode textNode = context.SEA_TEXT() ??
                context.JSON_OBJ_START() ??
                context.JSON_OBJ_EMPTY();

            // The first non-null of the three tokens is reported together with its token name.
            AddDiagnostic($"{nameof(EnterText)}", textNode);
        }

        #endregion
    }
}
