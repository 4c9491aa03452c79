using System;
using System.Linq;
using ContentManager.DataModel;
using ZALVATRO.Scripting.Antlr;
using ZalvaTro.Download.Markup;
using Xunit;

public class MarkupParserTests
{
    private static IMarkupParser Parser(bool recover = false) => new MarkupParserFactory { Recover = recover }.Create();

    private static Syntax Expected(params SyntaxComponent[] components)
    {
        var syntax = new Syntax();
        foreach (var component in components)
        {
            syntax.Add(component);
        }
        return syntax;
    }

    private static string VariableName(Directive directive) =>
        ((MachineVariableBuiltin)((FreeFormBuiltinData)directive.Data).Builtin).VariableName;

    [Fact]
    public void Syntax_FieldWithFormatAndNCalcExpression()
    {
        var syntax = Parser().Syntax("Total: {Price:_mid(1,2)} = {&exp:[Qty] * 2}", out bool didMatch);

        Assert.True(didMatch);
        Assert.Equal(Expected(
            new LiteralText("Total: "),
            FieldExpression.CreateField("Price"),
            new LiteralText(" = "),
            new NCalcExpression("[Qty] * 2")), syntax);
        // The format belongs to the field before it.
        var components = syntax.Components.ToList();
        Assert.Equal("bc", components[1].Format.Value("abcd", null));
        Assert.Null(components[3].Format);
    }

    [Fact]
    public void Syntax_Directives()
    {
        var syntax = Parser().Syntax("{&var: Speed }{&row-1}{&band}{&now+1:30:00}{&lb}{&PAGES}{&env:TEMP}", out _);

        Assert.Equal(Expected(
            Directive.CreateVar("Speed"),
            Directive.CreateRow(-1),
            Directive.CreateBand(0),
            Directive.CreateNow(new TimeSpan(1, 30, 0)),
            Directive.CreateLeftBrace(),
            Directive.CreatePages(),
            Directive.CreateEnv("TEMP")), syntax);
    }

    [Fact]
    public void Syntax_IifJoinAndQuotedExpression()
    {
        var syntax = Parser().Syntax("{&iif({A}<{B},yes,no)}{*Tags(, )}{*Tags}{&exp:\"if([A] > 1, 'x', 'y')\"}", out _);

        Assert.Equal(Expected(
            new IifExpression("{A}", "{B}", IifOperator.LessThan, "yes", "no"),
            FieldExpression.CreateJoin("Tags", ", "),
            FieldExpression.CreateJoin("Tags"),
            new NCalcExpression("if([A] > 1, 'x', 'y')")), syntax);
    }

    [Theory]
    [InlineData("{Name:_upper}", "abc", "ABC")]
    [InlineData("{Name:_trim}", " abc ", "abc")]
    [InlineData("{Name:_rex/b+/X/i}", "aBBc", "aXc")]
    [InlineData("{&url:http://127.0.0.1:8080/a:_encode}", "a b", "a%20b")]
    public void Syntax_FormatIsAppliedToLastComponent(string markup, string text, string expected)
    {
        var component = Parser().Syntax(markup, out _).Components.Single();

        Assert.Equal(expected, component.Format.Value(text, null));
    }

    [Fact]
    public void Syntax_TextAndJsonObjectsStayLiteral()
    {
        const string text = "Data {\"a\": 1} {} }";
        var syntax = Parser().Syntax(text, out _);

        Assert.All(syntax.Components, c => Assert.IsType<LiteralText>(c));
        Assert.Equal(text, syntax.Value(null));
    }

    [Fact]
    public void MachineVariables_FromTagsAndNCalcNames()
    {
        var parser = Parser();

        var names = parser.MachineVariables("{&var:Floor-2} {&exp:[&var: Speed] > 10} {&prop:Width}")
            .Select(VariableName);

        Assert.Equal(new[] { "Floor-2", "Speed" }, names);
        // TryGetVariable looks at var tags only, not NCalc names.
        Assert.False(parser.TryGetVariable("{&exp:[&var: Speed] > 10}", out _));
        Assert.True(parser.TryGetVariable("x {&VAR:Floor-2}", out Directive directive));
        Assert.Equal("Floor-2", VariableName(directive));
    }

    [Theory]
    [InlineData("{Price")]
    [InlineData("{&unknown}")]
    [InlineData("{Name:_bogus}")]
    [InlineData("{&iif(a<=b,x,y)}")]
    public void Malformed_WithoutRecoveryGivesEmptyResults(string markup)
    {
        var parser = Parser();

        Assert.Empty(parser.Syntax(markup + "{&var:a}", out bool didMatch).Components);
        Assert.False(didMatch);
        Assert.Empty(parser.MachineVariables(markup + "{&var:a}"));
        Assert.False(parser.TryGetVariable(markup + "{&var:a}", out _));
    }

    [Fact]
    public void Malformed_WithRecoveryKeepsWhatParsed()
    {
        var syntax = Parser(recover: true).Syntax("{Price", out _);

        Assert.Equal(Expected(FieldExpression.CreateField("Price")), syntax);
    }

    [Fact]
    public void Malformed_WalkErrorKeepsComponentsBeforeIt()
    {
        // An invalid regex throws while the tree is walked; the components built so far are kept.
        var syntax = Parser().Syntax("{A}{B:_rex/(/x}", out _);

        Assert.Equal(Expected(FieldExpression.CreateField("A"), FieldExpression.CreateField("B")), syntax);
        Assert.Null(syntax.Components.Last().Format);
    }

    [Fact]
    public void Processor_DiagnosticsAndParseError()
    {
        Assert.Equal(
            new[] { "EnterField: Name [FIELD_TEXT]", "EnterFormat_literal: FormatLiteral=Upper", "EnterOffsetable: OffsetableType=Row, offset=2" },
            new MarkupProcessor("{Name:_upper}{&row+2}", recover: false).Diagnostics());
        Assert.Equal(new[] { "<parse error>" }, new MarkupProcessor("{Name:_bogus}", recover: false).Diagnostics());
    }

    [Fact]
    public void Processor_ParsesTheWholeInputOnEveryCall()
    {
        var processor = new MarkupProcessor("{Name:_upper}", recover: false);
        string tree = processor.ToString();
        Assert.Contains("Name", tree);

        Assert.Equal(new[] { "EnterField: Name [FIELD_TEXT]", "EnterFormat_literal: FormatLiteral=Upper" }, processor.Diagnostics());
        Assert.Equal(tree, processor.ToString());
    }
}
