using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZalvaTro.Download.Parsers;
using ZalvaTro.PlayerManagerLink;

// Test doubles for the worksheet objects Excel would hand out.
class XlRange : Microsoft.Office.Interop.Excel.Range { public object Value2 { get; set; } }
class XlSheet : Worksheet
{
    public string Name { get; set; }
    public Microsoft.Office.Interop.Excel.Range UsedRange { get; } = new XlRange();
}
class XlSheets : List<Worksheet>, Sheets { }

// Reaches the worksheet half of the parser.
class ExcelParserProbe : ExcelDataParser
{
    public ExcelParserProbe(bool hasHeaderRow) : base(null, new ExcelDataFormat("Data") { HasHeaderRow = hasHeaderRow }) { }
    public List<Event> Parse(Worksheet sheet) => ParsedData(sheet);
}

public class ExcelDataParserTests
{
    static Worksheet Sheet(object value2, string name = "Data")
    {
        var sheet = new XlSheet { Name = name };
        sheet.UsedRange.Value2 = value2;
        return sheet;
    }

    [Theory]
    [InlineData(typeof(ExcelDataFormat), typeof(ExcelDataParser))]
    [InlineData(typeof(CsvDataFormat), typeof(CsvDataParser))]
    public void Factory_PicksParserByFormat(Type formatType, Type parserType)
    {
        var parser = new CmCpDataParserFactory().Create((DataFormat)Activator.CreateInstance(formatType), null, null);
        Assert.IsType(parserType, parser);
    }

    [Fact]
    public void ParsedData_HeaderRow_NamesFields_AndSkipsBlankRows()
    {
        // A 1-based array, as Excel gives it.
        var cells = (object[,])Array.CreateInstance(typeof(object), new[] { 4, 2 }, new[] { 1, 1 });
        cells[1, 1] = "Name"; cells[1, 2] = "Price";
        cells[2, 1] = "Tea"; cells[2, 2] = 1.5;
        cells[4, 1] = "Cake";

        var events = new ExcelParserProbe(true).Parse(Sheet(cells));

        Assert.Equal(2, events.Count);
        Assert.Equal(new[] { "Tea", "Cake" }, events.Select(e => e.Value("Name")));
        Assert.Equal(new[] { "1.5", "" }, events.Select(e => e.Value("Price")));
    }

    [Fact]
    public void ParsedData_NoHeaderRow_NamesFieldsByColumnNumber()
    {
        var events = new ExcelParserProbe(false).Parse(Sheet(new object[,] { { "Name", "Price" }, { "Tea", 2.0 } }));

        Assert.Equal(2, events.Count);
        Assert.Equal("Name", events[0].Value("1"));
        Assert.Equal("2", events[1].Value("2"));
    }

    [Fact]
    public void ParsedData_OneCellSheet_IsOneEvent()
    {
        var ev = Assert.Single(new ExcelParserProbe(false).Parse(Sheet("only")));
        Assert.Equal("only", ev.Value("1"));
    }

    [Fact]
    public void WorksheetByName_MatchesExactName_CaseSensitive()
    {
        var sheets = new XlSheets { Sheet(null, "Prices"), Sheet(null, "Data") };

        Assert.Same(sheets[1], ExcelDataParser.WorksheetByName(sheets, "Data"));
        Assert.Null(ExcelDataParser.WorksheetByName(sheets, "data"));
    }
}
