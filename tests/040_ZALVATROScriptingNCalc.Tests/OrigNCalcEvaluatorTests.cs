using ContentManager.DataModel;
using ZALVATRO.Scripting.Antlr;
using ZALVATRO.Scripting.NCalc;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using Xunit;

/// <summary>
/// Formulas evaluated as the players do: the factory registered with Parsing, parameters resolved
/// against the current row through the markup parser.
/// </summary>
public class OrigNCalcEvaluatorTests
{
    private sealed class EvaluatorProvider : ILiveDataEvaluatorProvider
    {
        public LiveDataEvaluator LiveDataEvaluator { get; } = new LiveDataEvaluator();
    }

    static OrigNCalcEvaluatorTests()
    {
        Parsing.RegisterMarkupParserFactory(new MarkupParserFactory(), new EvaluatorProvider());
        Parsing.RegisterNCalcEvaluatorFactory(new OrigNCalcEvaluatorFactory());
    }

    private static LiveDataContainer Row(params (string field, string value)[] fields)
    {
        var row = new Event();
        foreach (var (field, value) in fields)
        {
            row.SetValue(field, value);
        }
        var container = new LiveDataContainer();
        container.EventList.Add(row);
        container.Event = row;
        return container;
    }

    private static string Evaluate(string formula, LiveDataContainer container) =>
        new OrigNCalcEvaluatorFactory().Create().Value(formula, container);

    [Fact]
    public void ParameterAndFunction_AreResolvedFromTheRow()
    {
        var container = Row(("Qty", "3"), ("Name", "abcd"));

        Assert.Equal("10", Evaluate("[Qty] * 2 + LEN([Name])", container));
        // Through the markup as the content sees it.
        Assert.Equal("Total: 10", new Evaluator().Value("Total: {&exp:[Qty] * 2 + LEN([Name])}", container));
    }

    [Fact]
    public void RowDirective_TakesItsOffsetFromTheFormula()
    {
        var container = Row(("Qty", "3"));
        container.Event.Row = 4;
        // Row index 4 is row number 5; ROW(2) adds the offset, which arrives as text.
        Assert.Equal("7", Evaluate("ROW(2)", container));
    }

    [Theory]
    [InlineData("A1", "True")]
    [InlineData("12", "False")]  // 12 is typed as a number: comparing it with 'A1' fails and is retried as text
    public void TypeMismatch_IsRetriedWithTextValues(string room, string expected)
    {
        Assert.Equal(expected, Evaluate("[Room] = 'A1'", Row(("Room", room))));
    }

    [Theory]
    [InlineData("NOSUCH(1)")]  // handed on as a directive, which is not understood
    [InlineData("[Missing]")]  // an unknown field reads as empty
    [InlineData("1 +")]        // malformed: logged, empty result
    public void ErrorPaths_GiveEmptyText(string formula)
    {
        Assert.Equal(string.Empty, Evaluate(formula, Row(("Qty", "3"))));
    }
}
