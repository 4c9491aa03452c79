/*
 * Turns a parsed markup tree into a Syntax object. As the walker enters each rule, the matching
 * override builds a component (field, directive, expression or literal text) and appends it, so
 * components keep document order. Format rules add no component; SetFormat attaches them to the
 * last component added, so a format must be entered after the value it modifies, and the last
 * format entered wins. Keyword texts are mapped case-insensitively through switch expressions, and
 * unexpected text throws ArgumentException. The Syntax instance is created once with the listener
 * and never cleared, so each walk with the same instance adds to it.
 */
using System;
using System.Linq;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using ZalvaTro.Download.Markup;

namespace ZALVATRO.Scripting.Antlr
{
    // See https://github.com/antlr/antlr4/blob/dev/doc/listeners.md

    internal class MarkupSyntaxer : MarkupParserBaseListener
    {
        #region Properties

        /// <summary>
        /// Created with the listener and only ever appended to, so walking two trees with one
        /// instance yields one combined result.
        /// </summary>
        public Syntax Syntax { get; } = new Syntax();

        #endregion

        #region Helpers

        private void AddComponent(SyntaxComponent component)
        {
            Syntax.Add(component);
        }

        private void SetFormat(FormatExpression format)
        {
            // With no components yet, a format has nothing to attach to, so this throws
            // InvalidOperationException instead of dropping the format.
            var syntaxComponent = Syntax.Components.LastOrDefault() ??
                throw new InvalidOperationException("Can't set format, because no syntax component has been added.");

            // This is a plain assignment, so a second format on the same component replaces the
            // first.
            syntaxComponent.Format = format;
        }

        #endregion

        #region Parser methods

        public override void EnterField([NotNull] MarkupParser.FieldContext context)
        {
            var name = context.FIELD_TEXT().GetText();

            AddComponent(FieldExpression.CreateField(name));
        }

        public override void EnterField_join([NotNull] MarkupParser.Field_joinContext context)
        {
            var name = context.JOIN_FIELD_TEXT().GetText();
            // difference is null when the join_text child is absent, and empty when the child
            // exists without JOIN_TEXT. An empty join therefore still picks the two-argument
            // CreateJoin.
            var difference = context.join_text() is MarkupParser.Join_textContext join_text ?
                join_text.JOIN_TEXT()?.GetText() ?? string.Empty :
                null;
            var field = difference is not null ?
                FieldExpression.CreateJoin(name, difference) :
                FieldExpression.CreateJoin(name);

            AddComponent(field);
        }

        /// <summary>
        /// Static and internal, so it can be called without an instance. It drops two leading
        /// characters and one trailing character without checking them, e.g. "{&amp;var:" gives
        /// "var".
        /// </summary>
        internal static string NameFromOpenNode(ITerminalNode openNode)
        {
            string openText = openNode.GetText();

            return openText.Substring("{&".Length, openText.Length - "{&".Length - ":".Length);
        }

        public override void EnterName_word([NotNull] MarkupParser.Name_wordContext context)
        {
            var name = NameFromOpenNode(context.OPEN_WORD_PAIR());
            var word = context.WORD_PAIR_VALUE().GetText();

            // The word form accepts only env and res. var and prop come through EnterName_path,
            // and url through EnterName_any.
            var directive = name.ToLower() switch
            {
                "env" => Directive.CreateEnv(word),
                "res" => Directive.CreateRes(word),
                _ => throw new ArgumentException($"Unexpected name: \"{name}\". " +
                    $"Expected \"env\" or \"res\".")
            };

            AddComponent(directive);
        }

        public override void EnterName_path([NotNull] MarkupParser.Name_pathContext context)
        {
            var name = NameFromOpenNode(context.OPEN_PATH_PAIR());
            var path = context.PATH_PAIR_VALUE().GetText();

            var directive = name.ToLower() switch
            {
                "var" => Directive.CreateVar(path),
                "prop" => Directive.CreateProp(path),
                _ => throw new ArgumentException($"Unexpected name: \"{name}\". " +
                    $"Expected \"var\" or \"prop\".")
            };

            AddComponent(directive);
        }

        public override void EnterName_exp([NotNull] MarkupParser.Name_expContext context)
        {
            var exp = context.ncalc_exp().GetText();
            
            // remove double quotes if present
            if (exp.StartsWith("\"") && exp.Length > 1 && exp.EndsWith("\""))
            {
                exp = exp.Substring(1, exp.Length - 2);
            }

            var ncalcExp = new NCalcExpression(exp);

            AddComponent(ncalcExp);
        }

        public override void EnterName_any([NotNull] MarkupParser.Name_anyContext context)
        {
            // Ignore the open word now, we know it will be "url".

            string notation = context.ANY_PAIR_VALUE().GetText();
            // The open token is never read, so this form always yields a URL directive.
            var url = Directive.CreateUrl(notation);

            AddComponent(url);
        }

        public override void EnterLiteral([NotNull] MarkupParser.LiteralContext context)
        {
            string literalText = LiteralTextFromContext(context);

            var directive = literalText.ToLower() switch
            {
                "bands" => Directive.CreateBands(),
                "lb" => Directive.CreateLeftBrace(),
                "n" => Directive.CreateNewline(),
                "pages" => Directive.CreatePages(),
                "rb" => Directive.CreateRightBrace(),
                "rows" => Directive.CreateRows(),
                _ => throw new ArgumentException($"Unexpected literal: \"{literalText}\". " +
                    $"Expected \"bands\", \"lb\", \"n\", \"pages\", \"rb\", or \"rows\".")
            };

            AddComponent(directive);
        }

        private string LiteralTextFromContext(MarkupParser.LiteralContext context)
        {
            // Start at "{&".Length to drop the type prefix.
            return context.OPEN_LITERAL().GetText().Substring("{&".Length);
        }

        public override void EnterOffsetable([NotNull] MarkupParser.OffsetableContext context)
        {
            var offsetable = OffsetableNameFromContext(context);
            // Without both a sign and a value, the offset is 0, the same result an explicit "+0"
            // gives.
            int offset = ParseOffset(context);

            var directive = offsetable.ToLower() switch
            {
                "band" => Directive.CreateBand(offset),
                "page" => Directive.CreatePage(offset),
                "row" => Directive.CreateRow(offset),
                _ => throw new ArgumentException($"Unexpected offsetable name: \"{offsetable}\". " +
                    $"Expected \"band\", \"page\", or \"row\".")
            };

            AddComponent(directive);
        }

        private string OffsetableNameFromContext(MarkupParser.OffsetableContext context)
        {
            // Start at "{&".Length to drop the type prefix.
            return context.OPEN_OFFSETABLE().GetText().Substring("{&".Length);
        }

        private int ParseOffset(MarkupParser.OffsetableContext context)
        {
            var operation = context.OFFSET_OP()?.GetText();
            var val = context.OFFSET_VAL()?.GetText();
            int offset;

            if (!string.IsNullOrEmpty(operation) &&
                !string.IsNullOrEmpty(val))
            {
                // int.Parse throws FormatException or OverflowException on bad text. Only "-"
                // negates, so "+" or any other operator keeps the value positive, e.g. "-" with
                // "2" gives -2.
                offset = int.Parse(val);

                if (operation == "-")
                {
                    offset = -offset;
                }
            }
            else
            {
                offset = 0;
            }

            return offset;
        }

        public override void EnterNow([NotNull] MarkupParser.NowContext context)
        {
            // ParseNowOffset returns TimeSpan.Zero when no offset is written, and a parsed value
            // such as "2:00" with "-" becomes -02:00:00.
            var nowOffset = Directive.CreateNow(ParseNowOffset(context));

            AddComponent(nowOffset);
        }

        private TimeSpan ParseNowOffset(MarkupParser.NowContext context)
        {
            var operation = context.NOW_OFFSET_OP()?.GetText();
            var val = context.NOW_OFFSET_VAL()?.GetText();

            if (!string.IsNullOrEmpty(operation) &&
                !string.IsNullOrEmpty(val))
            {
                // the "+" operator isn't understood by TimeSpan.Parse
                var offset = TimeSpan.Parse(val);

                if (operation == "-")
                {
                    offset = -offset;
                }

                return offset;
            }

            return TimeSpan.Zero;
        }

        public override void EnterIif([NotNull] MarkupParser.IifContext context)
        {
            var cond = context.iif_cond();
            var lo = cond.iif_left_operand().GetText();
            var op = IifOperatorFromContext(cond.iif_operator());
            var ro = cond.iif_right_operand().GetText();
            var tc = context.iif_true_exp().GetText();
            var fc = context.iif_false_exp().GetText();
            // In this call the right operand comes before the operator, unlike the source order of
            // left, operator, right.
            var iifExp = new IifExpression(lo, ro, op, tc, fc);

            AddComponent(iifExp);
        }

        private IifOperator IifOperatorFromContext(MarkupParser.Iif_operatorContext context)
        {
            var operationText = context.GetText();

            // Unlike the keyword switches, this match is exact and uses no ToLower. Only the three
            // single-character operators are accepted.
            var iifOperator = operationText switch
            {
                "<" => IifOperator.LessThan,
                "=" => IifOperator.Equals,
                ">" => IifOperator.GreaterThan,
                _ => throw new ArgumentException($"Unexpected iif operator value: \"{operationText}\". " +
                    $"Expected <, =, or >.")
            };

            return iifOperator;
        }

        public override void EnterFormat_literal([NotNull] MarkupParser.Format_literalContext context)
        {
            var formatText = context.FORMAT_LITERAL().GetText();

            var format = formatText.ToLower() switch
            {
                "_decode" => FormatExpression.CreateDecode(),
                "_encode" => FormatExpression.CreateEncode(),
                "_htmldecode" => FormatExpression.CreateHtmlDecode(),
                "_htmlencode" => FormatExpression.CreateHtmlEncode(),
                "_lower" => FormatExpression.CreateLower(),
                "_trim" => FormatExpression.CreateTrim(),
                "_upper" => FormatExpression.CreateUpper(),
                _ => throw new ArgumentException($"Unexpected format value: \"{formatText}\".")
            };

            // Attaches to the component added most recently, not to a component named in the
            // format.
            SetFormat(format);
        }

        public override void EnterFormat_mid([NotNull] MarkupParser.Format_midContext context)
        {
            var args = GetFormatMidArgs(context);

            if (args.Length == 0)
            {
                throw new ArgumentException($"{nameof(MarkupSyntaxer)}: " +
                    $"_mid expression had no arguments provided.");
            }
            else
            {
                // Only the first two arguments are used. Any further ones are still parsed by
                // GetFormatMidArgs, so they must be valid integers, but they are then ignored.
                var format = args.Length == 1 ?
                    FormatExpression.CreateMid(args[0]) :
                    FormatExpression.CreateMid(args[0], args[1]);

                SetFormat(format);
            }
        }

        private int[] GetFormatMidArgs(MarkupParser.Format_midContext context)
        {
            var argContexts = context.format_mid_arg();
            var args = new int[argContexts.Length];

            for (int i = 0; i < args.Length; i++)
            {
                args[i] = int.Parse(argContexts[i].FORMAT_MID_ARG().GetText());
            }

            return args;
        }

        public override void EnterFormat_rex([NotNull] MarkupParser.Format_rexContext context)
        {
            var pattern = context.rex_pattern().GetText();
            var replacement = context.rex_replacement()?.GetText() ?? string.Empty;
            var options = context.rex_options()?.GetText();
            // The Regex is built during the walk, so an invalid pattern throws ArgumentException
            // here and stops the walk. Options go through PerlStyleRegexOptions only when present.
            var regex = string.IsNullOrEmpty(options) ?
                new System.Text.RegularExpressions.Regex(pattern) :
                new System.Text.RegularExpressions.Regex(pattern, ZalvaTro.Base.Text.PerlStyleRegexOptions(options));

            SetFormat(FormatExpression.CreateRegex(regex, replacement));
        }

        public override void EnterFormat_num([NotNull] MarkupParser.Format_numContext context)
        {
            var numFormat = context.format_num_arg().GetText();

            SetFormat(FormatExpression.CreateNum(numFormat));
        }

        public override void EnterFormat_datetime([NotNull] MarkupParser.Format_datetimeContext context)
        {
            var dateTimeFormat = AssembleDateTimeFormat(context);

            SetFormat(FormatExpression.CreateDate(dateTimeFormat));
        }

        private string AssembleDateTimeFormat(MarkupParser.Format_datetimeContext context)
        {
            string closeText = context.CLOSE_FORMAT_DATETIME().GetText();
            string close = closeText.Substring(0, closeText.Length - 1);

            // Uses the same assembly as MarkupProcessor: the closing token loses its last
            // character, and the rest is appended to the FORMAT_DATETIME node's string form.
            return context.FORMAT_DATETIME() + close;
        }

        public override void EnterText([NotNull] MarkupParser.TextContext context)
        {
            // Unexpected choices appear to be a bug in the parser.
            ITerminalNode textNode = context.SEA_TEXT() ??
                context.JSON_OBJ_START() ??
                context.JSON_OBJ_EMPTY();
            // Each text token becomes its own LiteralText component, kept in document order among
            // the others.
            var text = textNode.GetText();
            var literalText = new LiteralText(text);

            AddComponent(literalText);
        }

        #endregion
    }
}
