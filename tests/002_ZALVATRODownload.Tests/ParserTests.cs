using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;
using Xunit;

/// <summary>
/// Each feed parser on a small feed of its kind, through DataParserFactory as the live data items
/// pick them.
/// </summary>
public class ParserTests
{
    static ParserTests() => TestDownloadService.EnsureRegistered();

    private static Task<List<Event>> Parse(DataFormat format, string text) =>
        new DataParserFactory().Create(format, new BasicContext(), null)
            .ParsedDataFromStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    private static string Fixed(params (string text, int width)[] fields) =>
        string.Concat(fields.Select(f => f.text.PadRight(f.width)));

    [Fact]
    public async Task Csv_QuotedFieldsHeadersAndBlankRecords()
    {
        var format = new CsvDataFormat { HasHeaderRow = true, Separator = ',', UseQualifier = true, Qualifier = '"', UseEscape = true, Escape = '"' };
        var rows = await Parse(format, "Name,Note\r\n\"Smith, J\",\"say \"\"hi\"\"\"\r\n,\r\nLee\r\n");

        Assert.Equal(2, rows.Count);                      // the all-empty record is dropped
        Assert.Equal("Smith, J", rows[0].Value("Name"));
        Assert.Equal("say \"hi\"", rows[0].Value("Note"));
        Assert.Equal(string.Empty, rows[1].Value("Note")); // a missing field becomes empty
        Assert.Equal(new[] { "a", "b c" }, CsvDataParser.ParseCsvLine("a,\"b c\""));
    }

    [Fact]
    public async Task Xml_RowsFromXPathWithAttributesAndChildNodes()
    {
        var format = new XmlDataFormat("//item") { UseAttributes = true, UseChildNodes = true };
        var rows = await Parse(format, "<feed><item id=\"1\"><title>A</title></item><item id=\"2\"><title>B</title></item></feed>");

        Assert.Equal(new[] { "A", "B" }, rows.Select(r => r.Value("title")));
        Assert.Equal("2", rows[1].Value("id"));
    }

    [Fact]
    public async Task Rss_ItemsAndStrippedDescription()
    {
        var rows = await Parse(new RssDataFormat("//channel/item"),
            "<rss><channel><item><title>News</title><description>&lt;b&gt;Bold&lt;/b&gt; text</description></item></channel></rss>");

        Assert.Equal("News", Assert.Single(rows).Value("title"));
        Assert.Equal("Bold text", rows[0].Value("description"));
        Assert.Equal("<b>Bold</b> text", rows[0].Value("description-html"));
    }

    [Fact]
    public async Task Atom_EntriesAreFoundWithoutAnXPath()
    {
        var rows = await Parse(new RssDataFormat("//channel/item"),
            "<feed xmlns=\"http://www.w3.org/2005/Atom\"><entry><title>One</title></entry><entry><title>Two</title></entry></feed>");

        Assert.Equal(new[] { "One", "Two" }, rows.Select(r => r.Value("title")));
    }

    [Theory]
    [InlineData(JsonDataFormatQueryType.SelectToken, "$.items[*]")]
    [InlineData(JsonDataFormatQueryType.XPath, "//items")]
    public async Task Json_QueryByTokenOrXPath(JsonDataFormatQueryType type, string query)
    {
        var rows = await Parse(new JsonDataFormat { QueryType = type, Query = query },
            "{\"items\":[{\"name\":\"a\",\"on\":true},{\"name\":\"b\",\"on\":false}]}");

        Assert.Equal(new[] { "a", "b" }, rows.Select(r => r.Value("name")));
        Assert.Equal("true", rows[0].Value("on"));
    }

    [Fact]
    public void Sql_ReaderColumnsBecomeTrimmedFields()
    {
        var table = new DataTable();
        table.Columns.Add("Room ");
        table.Columns.Add("Seats", typeof(int));
        table.Rows.Add(" Hall ", 40);

        var row = Assert.Single(new SqlDataParser().ParsedDataFromReader(table.CreateDataReader()));
        Assert.Equal("Hall", row.Value("Room"));
        Assert.Equal("40", row.Value("Seats"));
    }

    [Fact]
    public async Task Daylight_FixedWidthLineWithDatesAndTimes()
    {
        string line = Fixed(("Acme", 48), ("Ballroom", 50), ("09:30", 5), ("17:00", 5), ("Annual Meeting", 48),
                            (" - Day 1", 30), ("03152024", 8), ("03152024", 8), ("EV1", 34), ("BK1", 7));
        var row = Assert.Single(await Parse(new DaylightDataFormat(), line));

        Assert.Equal("Ballroom", row.Value("RoomName"));
        Assert.Equal("Annual Meeting- Day 1", row.Value("EventPostAsFull")); // both parts are trimmed
        Assert.Equal(new System.DateTime(2024, 3, 15, 9, 30, 0).ToString(), row.Value("BeginEventDateTime"));
    }

    [Fact]
    public async Task Delphi_LineShorterThan250IsRejected_ValidLineIsParsed()
    {
        string line = Fixed(("Acme", 60), ("Gala", 60), ("Dinner", 40), ("101", 3), ("BR", 8), ("Ballroom", 40),
                            ("1900", 4), ("0100", 4), ("Banquet", 20), ("BQ", 4), ("120", 7));
        var row = Assert.Single(await Parse(new DelphiDataFormat(), line));

        Assert.Equal("Ballroom", row.Value("FunctionRoomName"));
        Assert.Equal("120", row.Value("AgreedAttendance"));
        await Assert.ThrowsAsync<System.ArgumentException>(() => Parse(new DelphiDataFormat(), "too short"));
    }

    [Fact]
    public async Task Esp_TabSeparatedWithHeaderAndOvernightEnd()
    {
        var rows = await Parse(new EspDataFormat(), "Room\tFunctStartTime\tFunctEndTime\nHall\t10:00 PM\t1:00 AM\n");

        var row = Assert.Single(rows);
        Assert.Equal("Hall", row.Value("Room"));
        // An end before the start moves to the next day, so both get a date.
        Assert.Contains("/", row.Value("FunctEndTime"));
    }

    [Fact]
    public async Task Esp_OvernightEventOnAnotherDay_KeepsItsHoursUnderAGermanCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var rows = await Parse(new EspDataFormat(), "Room\tFunctStartDate\tFunctStartTime\tFunctEndTime\nHall\t6/1/2020\t10:00 PM\t1:00 AM\n");

            Event row = Assert.Single(rows);
            Assert.Equal(new DateTime(2020, 6, 1, 22, 0, 0), DateTime.Parse(row.Value("FunctStartTime"), CultureInfo.InvariantCulture));
            Assert.Equal(new DateTime(2020, 6, 2, 1, 0, 0), DateTime.Parse(row.Value("FunctEndTime"), CultureInfo.InvariantCulture));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task Opera_FixedWidthLine()
    {
        string line = Fixed(("Acme", 81), ("Ballroom", 81), ("Keynote", 41), ("09:00", 6), ("10:30", 6), ("Door 4", 51),
                            ("20240315", 9), ("20240315", 9), ("E-77", 22));
        var row = Assert.Single(await Parse(new OperaDataFormat(), line));

        Assert.Equal("Keynote", row.Value("EventDesc"));
        Assert.Equal("E-77", row.Value("EventId"));
    }
}
