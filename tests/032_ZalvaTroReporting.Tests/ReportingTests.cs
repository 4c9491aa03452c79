using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using Microsoft.Reporting.WinForms;
using Xunit;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZALVATRO.UtilWebApiClient;

namespace ZalvaTro.Reporting.Tests;

/// <summary>The reporting service, answered in memory: version, report list, one RDL and a data set.</summary>
internal sealed class FakeService : HttpMessageHandler, IHttpClientFactory
{
    public string Version = "\"4.6.0.1063\"", PostedBody;
    public DataSet Data = new DataSet("Remote");
    public HttpClient GetHttpClient(string url, CredentialInfo credentialInfo = null, TimeSpan? timeout = null, bool verifySsl = true) => new HttpClient(this, false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        string path = request.RequestUri.AbsolutePath, body = "[\"Daily\"]";
        if (path.EndsWith("/reports/version")) body = Version;
        else if (path.EndsWith("/reports/data"))
        {
            PostedBody = await request.Content.ReadAsStringAsync();
            var stream = new MemoryStream();
            new System.Xml.Serialization.XmlSerializer(typeof(DataSet)).Serialize(stream, Data);
            body = Encoding.UTF8.GetString(stream.ToArray());
        }
        else if (request.RequestUri.Query.Contains("name=Daily")) body = Rdl;
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8), RequestMessage = request };
    }

    public const string Rdl = @"<Report xmlns=""http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition""><DataSets>
    <DataSet Name=""PlayLog""><Query><DataSourceName>Services</DataSourceName><CommandText>PlayLog</CommandText><QueryParameters>
      <QueryParameter Name=""From""><Value>=Parameters!StartDate.Value</Value></QueryParameter><QueryParameter Name=""Top""><Value>=Parameters!Top.Value</Value></QueryParameter>
      <QueryParameter Name=""Mode""><Value>summary</Value></QueryParameter><QueryParameter Name=""Note""><Value>=Parameters!Note.Value</Value></QueryParameter></QueryParameters></Query></DataSet>
    <DataSet Name=""Players""><Query><DataSourceName>ContentManagerContext</DataSourceName><CommandText>Players</CommandText></Query></DataSet>
  </DataSets><ReportParameters>
    <ReportParameter Name=""StartDate""><DataType>DateTime</DataType><Prompt>Start</Prompt></ReportParameter>
    <ReportParameter Name=""Top""><DataType>Integer</DataType><Prompt>Top</Prompt></ReportParameter>
    <ReportParameter Name=""Note""><DataType>String</DataType><Prompt>Note</Prompt><AllowBlank>true</AllowBlank></ReportParameter>
    <ReportParameter Name=""PlayerID""><DataType>String</DataType><Prompt>Player</Prompt><ValidValues><DataSetReference>
      <DataSetName>Players</DataSetName><ValueField>ID</ValueField><LabelField>PlayerName</LabelField></DataSetReference></ValidValues></ReportParameter>
  </ReportParameters></Report>";
}

/// <summary>Live data for players that have no resources and content with no conditions.</summary>
internal sealed class NoLiveData : ILiveDataService
{
    public LiveDataEvaluator LiveDataEvaluator { get; } = new LiveDataEvaluator();
    public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent) => throw new NotSupportedException();
    public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent, int? dataHashCode) => throw new NotSupportedException();
    public LiveDataRetrieverItem CreateLiveDataRetrieverItem(LiveDataRetriever retriever, DynamicUrl dynamicUrl, DataFormat dataFormat, TimeSpan updateInterval, Join detailJoin) => throw new NotSupportedException();
    public LiveDataRetrieverJoinItem CreateLiveDataRetrieverJoinItem(LiveDataRetriever retriever, JoinedDataSet join, TimeSpan updateInterval) => throw new NotSupportedException();
}

public class ReportManagerTests
{
    private static SftpConnectionProperties Connection(string host = "http://127.0.0.1:8443/api/", Protocol protocol = Protocol.ZalvaTroServices) =>
        new SftpConnectionProperties { Hostname = host, Protocol = protocol, Username = "u", Password = "p" };

    internal static DeploymentData Company(out Machine player)
    {
        var data = new DeploymentData { Company = new Company { Name = "Acme" } };
        var lobby = new Location { Name = "Lobby" };
        data.Company.AddChildLevel(lobby, 0);
        lobby.AddChildLevel(player = new Machine { Name = "Lobby Screen", Playlist = new Playlist { Name = "Main" } }, 0);
        return data;
    }

    private static async Task<WinFormsReportManager> LoadedAsync(FakeService service, ReportViewer viewer = null)
    {
        var manager = new WinFormsReportManager(Connection(), Company(out _), new NoLiveData(), service, viewer);
        await manager.InitializeAsync(Connection());
        await manager.LoadActiveReportAsync("Daily", CancellationToken.None);
        return manager;
    }

    [Fact]
    public async Task Report_IsLoaded_FedWithParameters_AndGetsRemoteAndLocalData()
    {
        var service = new FakeService();
        service.Data.Tables.Add("PlayLog").Columns.Add("name");
        service.Data.Tables.Add("Players").Columns.Add("stale");
        var viewer = new ReportViewer();
        var manager = await LoadedAsync(service, viewer);
        manager.UpdateReportParameter("Daily", "StartDate", "2024-03-01 10:00");
        manager.UpdateReportParameter("Daily", "Top", "42");
        manager.UpdateReportParameter("Daily", "Note", (string)null);
        manager.SetActiveReportParameters();
        await manager.GetReportDataAsync("Daily", CancellationToken.None);
        manager.LoadActiveReportData();
        manager.EvaluateReportAvailableParameterValues("Daily");
        // Query values: the date goes as UTC, the integer invariant, a literal as is; the null Note is left out.
        Assert.Contains(">" + DateTime.Parse("2024-03-01 10:00").ToUniversalTime().ToString("s") + "<", service.PostedBody);
        Assert.Contains(">42<", service.PostedBody); Assert.Contains(">summary<", service.PostedBody);
        Assert.DoesNotContain("Note", service.PostedBody);
        // The local Players table replaces the remote one; the viewer gets one data source a table.
        var info = manager.ReportInfoCollection["Daily"];
        Assert.Equal("Lobby Screen", info.ReportDataSet.Tables["Players"].Rows[0]["PlayerName"]);
        Assert.Equal(new[] { "PlayLog", "Players" }, viewer.LocalReport.DataSources.Select(d => d.Name).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal("Lobby Screen", info.HybridReportParameterInfoCollection["PlayerID"].ValidValues.Single().Label);
        Assert.Equal(new[] { "42" }, manager.GetReportParameterInfoValue("Daily", "Top"));
    }

    [Fact]
    public async Task GetReportData_AddsALocalTableThatTheServiceDidNotSend()
    {
        var service = new FakeService();
        service.Data.Tables.Add("PlayLog").Columns.Add("name");
        var manager = await LoadedAsync(service);
        manager.UpdateReportParameter("Daily", "StartDate", "2024-03-01");
        manager.UpdateReportParameter("Daily", "Top", "1");
        manager.UpdateReportParameter("Daily", "Note", (string)null);
        manager.SetActiveReportParameters();
        await manager.GetReportDataAsync("Daily", CancellationToken.None);
        Assert.Equal("Lobby Screen", manager.ReportInfoCollection["Daily"].ReportDataSet.Tables["Players"].Rows[0]["PlayerName"]);
    }

    [Fact]
    public async Task UpdateReportParameter_DropsBlanksOnlyWhereTheReportForbidsThem()
    {
        var manager = await LoadedAsync(new FakeService());
        manager.UpdateReportParameter("Daily", "Top", new[] { "", "5" });
        manager.UpdateReportParameter("Daily", "Note", new[] { "" });
        manager.UpdateReportParameter("Daily", "StartDate", new string[0]);
        manager.SetActiveReportParameters();
        Assert.Equal(new[] { "5" }, manager.GetReportParameterInfoValue("Daily", "Top"));
        Assert.Equal(new[] { "" }, manager.GetReportParameterInfoValue("Daily", "Note"));
        Assert.Equal(new string[] { null }, manager.GetReportParameterInfoValue("Daily", "StartDate"));
    }

    [Fact]
    public async Task GetReportData_RejectsAnEmptyParameterAndAnUnknownExpression()
    {
        var manager = await LoadedAsync(new FakeService());
        var empty = await Assert.ThrowsAsync<ApplicationException>(() => manager.GetReportDataAsync("Daily", CancellationToken.None));
        Assert.Contains("Start does not contain a valid value", empty.Message);
        manager.UpdateReportParameter("Daily", "StartDate", "2024-03-01");
        manager.SetActiveReportParameters();
        manager.ReportInfoCollection["Daily"].ReportDataSetInfoCollection[0].QueryParameterInfoCollection[0].ValueExpression = "=Fields!X.Value";
        var bad = await Assert.ThrowsAsync<ApplicationException>(() => manager.GetReportDataAsync("Daily", CancellationToken.None));
        Assert.Contains("Cannot parse the query parameter expression", bad.Message);
    }

    [Theory]
    [InlineData("\"4.6.0.1062\"", "version 4.6.0.1063 or higher")]
    [InlineData("\"latest\"", "version 4.6.0.1063 or higher")]
    [InlineData("not json", "Could not connect")]
    public async Task Initialize_RefusesAnOldOrUnreachableService(string version, string message)
    {
        var manager = new WinFormsReportManager(Connection(), null, new NoLiveData(), new FakeService { Version = version });
        Assert.Contains(message, (await Assert.ThrowsAsync<ApplicationException>(() => manager.InitializeAsync(Connection()))).Message);
        Assert.Null(manager.ReportInfoCollection);
    }

    [Fact]
    public void Construction_RequiresAServicesConnectionAndLiveData()
    {
        Assert.Throws<ApplicationException>(() => new WinFormsReportManager(Connection(""), null, new NoLiveData(), new FakeService()));
        Assert.Throws<ApplicationException>(() => new WinFormsReportManager(Connection(protocol: Protocol.Ftp), null, new NoLiveData(), new FakeService()));
        Assert.Throws<ArgumentNullException>(() => new WinFormsReportManager(Connection(), null, null, new FakeService()));
    }
}

public class DataContextTests
{
    private static readonly DateTime Day = new DateTime(2024, 3, 1);
    private static string LocalDate(DateTime day) => day.AddHours(12).ToString("yyyy-MM-ddTHH:mm:sszzz");

    private static Recurrence Daily(TimeSpan start, TimeSpan length)
    {
        var recurrence = new Recurrence { Pattern = new DailyRecurrencePattern(), Range = new EternalRange { StartDate = Day } };
        recurrence.SetStartTimeAndDuration(start, length);
        return recurrence;
    }

    /// <summary>"Lobby Screen" plays "Layout" 09:00-10:00 daily; its region plays a 30 s ad and a 90 s news item 09:00-09:30.</summary>
    private static DeploymentData Scheduled(out Machine player)
    {
        var data = ReportManagerTests.Company(out player);
        var layout = new ScheduledFormatTemplate { Content = new FormatTemplate { Name = "Layout" } };
        layout.AddRecurrence(Daily(TimeSpan.FromHours(9), TimeSpan.FromHours(1)));
        player.Playlist.AddChildLevel(layout, 0);
        var region = new ScheduledContent { Content = new TextContent { Name = "Main" } };
        layout.AddChildLevel(region, 0);
        foreach (var (name, seconds) in new[] { ("Ads", 30), ("News", 90) })
        {
            var item = new ScheduledContent { Content = new TextContent { Name = name, CategoryTag = name, Duration = TimeSpan.FromSeconds(seconds) } };
            item.AddRecurrence(Daily(TimeSpan.FromHours(9), TimeSpan.FromMinutes(30)));
            region.AddChildLevel(item, seconds);
        }
        return data;
    }

    [Fact]
    public void DailySchedule_ListsEachScheduledItemOnEachDayForPlayersMatchingTheSearch()
    {
        var data = Scheduled(out _);
        DataTable table = new ContentManagerDataContext(data, new NoLiveData()).DailySchedule(data, LocalDate(Day), LocalDate(Day.AddDays(1)), null, "lobby", null, null);
        var rows = table.Rows.Cast<DataRow>().ToList();
        Assert.All(rows, r => Assert.Equal("Layout", r["template.name"]));
        Assert.Equal(new[] { "Ads", "Ads", "News", "News" }, rows.Select(r => (string)r["name"]).OrderBy(n => n));
        Assert.Equal(2, rows.Select(r => r["start"]).Distinct().Count());
    }

    [Fact]
    public void BookedInventory_CountsPlaysPerIteration_AndChartsEachCategorysShare()
    {
        var data = Scheduled(out var player);
        var context = new BookedInventoryReportDataContext(data, new NoLiveData());
        var rows = context.DailySchedule(data, LocalDate(Day), LocalDate(Day), player.UniqueId.ToString(), "17:00", "09:00", "2").Rows.Cast<DataRow>().ToList();
        Assert.Equal(4, rows.Count);
        Assert.Equal(TimeSpan.FromSeconds(90), rows.First(r => (string)r["name"] == "News")["content.duration"]);
        var shares = context.ChartData().Rows.Cast<DataRow>().ToDictionary(r => (string)r["category.name"], r => (double)r["category.percentage"]);
        Assert.Equal(0.25, shares["Ads"], 6);
        Assert.Equal(0.75, shares["News"], 6);
    }

    [Theory]
    [InlineData("2024-03-03", "2024-03-01", null, "do not define a valid timespan")]
    [InlineData("2024-03-01", "2024-03-01", "not a time", "Invalid value specified")]
    public void DailySchedule_RejectsABadRange(string start, string end, string endTime, string message)
    {
        var data = Scheduled(out _);
        Assert.Contains(message, Assert.Throws<ApplicationException>(() => new ContentManagerDataContext(data, new NoLiveData()).DailySchedule(data, start, end, null, "x", endTime, null)).Message);
        Assert.Contains(message, Assert.Throws<ApplicationException>(() => new BookedInventoryReportDataContext(data, new NoLiveData()).DailySchedule(data, start, end, null, endTime, null, null)).Message);
    }
}
