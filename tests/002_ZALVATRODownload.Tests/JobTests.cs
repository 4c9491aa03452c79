using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using ContentManager.DataModel;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Weather;
using Xunit;

/// <summary>
/// Markup evaluation, live data joins and filters, the NWS weather feed, and app import.
/// </summary>
public class JobTests
{
    private readonly TestDownloadService _service = new TestDownloadService();

    internal static string TempFile(string name, string text)
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Theory]
    [InlineData("{Name}", "widget")]
    [InlineData("{Name:_upper} x{Qty}", "WIDGET x3")]
    [InlineData("{&exp:[Qty] * 2 + 1}", "7")]
    public void Evaluator_FieldFormatAndNCalcExpression(string markup, string expected)
    {
        var ev = new Event();
        ev.SetValue("Name", "widget");
        ev.SetValue("Qty", "3");
        var container = new LiveDataContainer(new BasicContext()) { Event = ev, EventList = new List<Event> { ev } };

        Assert.Equal(expected, new Evaluator().Value(markup, container));
    }

    [Fact]
    public void LiveDataRetriever_JoinsTwoFeedsAndFilters()
    {
        var csv = new CsvDataFormat { HasHeaderRow = true, Separator = ',' };
        string rooms = TempFile("rooms.csv", "Id,Name\n1,Hall\n2,Lobby\n3,Roof\n");
        string prices = TempFile("prices.csv", "Id,Price\n1,10\n3,30\n");

        var join = new Join { FieldMappings = new[] { new FieldMapping { MasterFieldName = "Id", DetailFieldName = "Id" } } };
        var content = new EventListContent
        {
            DynamicUrl = new DynamicUrl(rooms),
            DataFormat = csv,
            UpdateInterval = TimeSpan.Zero,
            Joins = new[] { new JoinedDataSet { DynamicUrl = new DynamicUrl(prices), DataFormat = csv, Join = join } },
        };
        var context = new BasicContext(new Channel(), null);

        using (var retriever = _service.CreateLiveDataRetriever(content, context, null))
        {
            var joined = retriever.Execute(10).ToList();
            Assert.Equal(new[] { "Hall", "Roof" }, joined.Select(e => e.Value("Name")));
            Assert.Equal("30", joined[1].Value("Price"));
        }

        using (var retriever = _service.CreateLiveDataRetriever(content, context, null))
        {
            retriever.Filter = new EventListFilterRule
            {
                FieldName = "Price", Operator = EventListFilterOperator.GreaterThan, Value = new FilterRuleLiteralValue { LiteralValue = "15" }
            };
            Assert.Equal("Roof", Assert.Single(retriever.Execute(10)).Value("Name"));
        }
    }

    [Fact]
    public void NwsWeatherFeed_ForecastsFromDwml()
    {
        var doc = new XmlDocument();
        doc.LoadXml(@"<dwml><data>
  <location><point latitude='40.7' longitude='-74.0'/></location>
  <time-layout><start-valid-time>2024-03-15T06:00:00</start-valid-time></time-layout>
  <parameters>
    <temperature type='maximum' units='Fahrenheit'><value>50</value></temperature>
    <temperature type='minimum' units='Fahrenheit'><value>32</value></temperature>
    <wind-speed type='sustained' units='knots'><value>12</value></wind-speed>
    <direction type='wind'><value>270</value></direction>
    <humidity type='relative'><value>65</value></humidity>
    <cloud-amount><value>20</value></cloud-amount>
    <weather><weather-conditions><value coverage='chance' weather-type='rain'/></weather-conditions></weather>
    <conditions-icon><icon-link>x.png</icon-link></conditions-icon>
  </parameters></data></dwml>");

        var feed = new NwsWeatherFeed(doc);

        Assert.Equal(1, feed.ForecastCount);
        Assert.Equal("Mostly sunny with a chance of rain.", feed.ForecastDescription(0));
        Assert.Equal("10/0 °C", feed.ForecastTemperature(0, YahooWeatherContent.TemperatureUnits.Celsius, null));
        Assert.Equal(270, feed.WindDirectionDegrees);
        Assert.Equal(40.7, feed.Latitude);
        Assert.Equal("Weather_6", feed.ForecastImagePath(0, out bool isResource));

        var error = new XmlDocument();
        error.LoadXml("<error><pre>bad zip</pre></error>");
        Assert.Contains("bad zip", Assert.Throws<InvalidOperationException>(() => new NwsWeatherFeed(error)).Message);
    }

    [Fact]
    public void AppImport_ExpandsTheZipUnderNameAndVersion()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            void Add(string name, string text)
            {
                using (var w = new StreamWriter(archive.CreateEntry(name).Open(), Encoding.UTF8))
                    w.Write(text);
            }
            Add("Manifest.xml", "<SignAppManifest><Name>Clock</Name><Version>1.2</Version></SignAppManifest>");
            Add("index.html", "<html>clock</html>");
            Add("HashValue.txt", "abc123");
        }
        zip.Position = 0;
        string parent = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        using (var import = new AppImport(zip))
        {
            var manifest = import.Import(parent);

            Assert.Equal("Clock", manifest.Name);
            string outDir = Path.Combine(parent, "Clock", "1.2");
            Assert.Equal(outDir, import.OutputDirectory(parent));
            Assert.Equal("<html>clock</html>", File.ReadAllText(Path.Combine(outDir, "index.html")));
            Assert.Equal(100, import.Progress);

            AppImport.DeleteOutputDirectory(manifest, parent);
            Assert.False(Directory.Exists(Path.Combine(parent, "Clock")));
        }
    }
}
