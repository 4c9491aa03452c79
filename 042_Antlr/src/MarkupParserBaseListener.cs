using System;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using IToken = Antlr4.Runtime.IToken;
using ParserRuleContext = Antlr4.Runtime.ParserRuleContext;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

#pragma warning disable 1591

    /// <summary>
    /// This class provides an empty implementation of <see cref="IMarkupParserListener"/>,
    /// which can be extended to create a listener which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.11.1")]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CLSCompliant(false)]
    public class MarkupParserBaseListener : IMarkupParserListener {
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.document"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterDocument([NotNull] MarkupParser.DocumentContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.document"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitDocument([NotNull] MarkupParser.DocumentContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.text"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterText([NotNull] MarkupParser.TextContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.text"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitText([NotNull] MarkupParser.TextContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.tag"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTag([NotNull] MarkupParser.TagContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.tag"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTag([NotNull] MarkupParser.TagContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.literal"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterLiteral([NotNull] MarkupParser.LiteralContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.literal"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitLiteral([NotNull] MarkupParser.LiteralContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.literal_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterLiteral_format([NotNull] MarkupParser.Literal_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.literal_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitLiteral_format([NotNull] MarkupParser.Literal_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_word"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_word([NotNull] MarkupParser.Name_wordContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_word"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_word([NotNull] MarkupParser.Name_wordContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_word_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_word_format([NotNull] MarkupParser.Name_word_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_word_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_word_format([NotNull] MarkupParser.Name_word_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_path"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_path([NotNull] MarkupParser.Name_pathContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_path"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_path([NotNull] MarkupParser.Name_pathContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_path_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_path_format([NotNull] MarkupParser.Name_path_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_path_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_path_format([NotNull] MarkupParser.Name_path_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.offsetable"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterOffsetable([NotNull] MarkupParser.OffsetableContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.offsetable"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitOffsetable([NotNull] MarkupParser.OffsetableContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.offsetable_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterOffsetable_format([NotNull] MarkupParser.Offsetable_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.offsetable_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitOffsetable_format([NotNull] MarkupParser.Offsetable_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.now"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterNow([NotNull] MarkupParser.NowContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.now"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitNow([NotNull] MarkupParser.NowContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.now_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterNow_format([NotNull] MarkupParser.Now_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.now_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitNow_format([NotNull] MarkupParser.Now_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif([NotNull] MarkupParser.IifContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif([NotNull] MarkupParser.IifContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_cond"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_cond([NotNull] MarkupParser.Iif_condContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_cond"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_cond([NotNull] MarkupParser.Iif_condContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_left_operand"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_left_operand([NotNull] MarkupParser.Iif_left_operandContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_left_operand"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_left_operand([NotNull] MarkupParser.Iif_left_operandContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_operator"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_operator([NotNull] MarkupParser.Iif_operatorContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_operator"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_operator([NotNull] MarkupParser.Iif_operatorContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_right_operand"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_right_operand([NotNull] MarkupParser.Iif_right_operandContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_right_operand"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_right_operand([NotNull] MarkupParser.Iif_right_operandContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_true_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_true_exp([NotNull] MarkupParser.Iif_true_expContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_true_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_true_exp([NotNull] MarkupParser.Iif_true_expContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_false_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_false_exp([NotNull] MarkupParser.Iif_false_expContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_false_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_false_exp([NotNull] MarkupParser.Iif_false_expContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.iif_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterIif_format([NotNull] MarkupParser.Iif_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.iif_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitIif_format([NotNull] MarkupParser.Iif_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_exp([NotNull] MarkupParser.Name_expContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_exp([NotNull] MarkupParser.Name_expContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.ncalc_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterNcalc_exp([NotNull] MarkupParser.Ncalc_expContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.ncalc_exp"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitNcalc_exp([NotNull] MarkupParser.Ncalc_expContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_exp_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_exp_format([NotNull] MarkupParser.Name_exp_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_exp_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_exp_format([NotNull] MarkupParser.Name_exp_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_any"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_any([NotNull] MarkupParser.Name_anyContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_any"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_any([NotNull] MarkupParser.Name_anyContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.name_any_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterName_any_format([NotNull] MarkupParser.Name_any_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.name_any_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitName_any_format([NotNull] MarkupParser.Name_any_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.field_join"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterField_join([NotNull] MarkupParser.Field_joinContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.field_join"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitField_join([NotNull] MarkupParser.Field_joinContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.join_text"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterJoin_text([NotNull] MarkupParser.Join_textContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.join_text"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitJoin_text([NotNull] MarkupParser.Join_textContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.join_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterJoin_format([NotNull] MarkupParser.Join_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.join_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitJoin_format([NotNull] MarkupParser.Join_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.field"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterField([NotNull] MarkupParser.FieldContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.field"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitField([NotNull] MarkupParser.FieldContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.field_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterField_format([NotNull] MarkupParser.Field_formatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.field_format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitField_format([NotNull] MarkupParser.Field_formatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat([NotNull] MarkupParser.FormatContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat([NotNull] MarkupParser.FormatContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_mid"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_mid([NotNull] MarkupParser.Format_midContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_mid"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_mid([NotNull] MarkupParser.Format_midContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_mid_arg"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_mid_arg([NotNull] MarkupParser.Format_mid_argContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_mid_arg"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_mid_arg([NotNull] MarkupParser.Format_mid_argContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_num"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_num([NotNull] MarkupParser.Format_numContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_num"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_num([NotNull] MarkupParser.Format_numContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_num_arg"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_num_arg([NotNull] MarkupParser.Format_num_argContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_num_arg"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_num_arg([NotNull] MarkupParser.Format_num_argContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_literal"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_literal([NotNull] MarkupParser.Format_literalContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_literal"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_literal([NotNull] MarkupParser.Format_literalContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_rex"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_rex([NotNull] MarkupParser.Format_rexContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_rex"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_rex([NotNull] MarkupParser.Format_rexContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.rex_pattern"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterRex_pattern([NotNull] MarkupParser.Rex_patternContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.rex_pattern"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitRex_pattern([NotNull] MarkupParser.Rex_patternContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.rex_replacement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterRex_replacement([NotNull] MarkupParser.Rex_replacementContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.rex_replacement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitRex_replacement([NotNull] MarkupParser.Rex_replacementContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.rex_options"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterRex_options([NotNull] MarkupParser.Rex_optionsContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.rex_options"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitRex_options([NotNull] MarkupParser.Rex_optionsContext context) { }
        /// <summary>
        /// Enter a parse tree produced by <see cref="MarkupParser.format_datetime"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterFormat_datetime([NotNull] MarkupParser.Format_datetimeContext context) { }
        /// <summary>
        /// Exit a parse tree produced by <see cref="MarkupParser.format_datetime"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitFormat_datetime([NotNull] MarkupParser.Format_datetimeContext context) { }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterEveryRule([NotNull] ParserRuleContext context) { }
        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitEveryRule([NotNull] ParserRuleContext context) { }
        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitTerminal([NotNull] ITerminalNode node) { }
        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitErrorNode([NotNull] IErrorNode node) { }
    }
#pragma warning restore 1591
