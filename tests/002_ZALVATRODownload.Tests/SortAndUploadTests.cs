using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Xunit;

/// <summary>
/// Live data sorted by texts that end in numbers, a content URL that turns filtering off, and a
/// POST upload with a configured Content-Type.
/// </summary>
public class SortAndUploadTests
{
    private readonly TestDownloadService _service = new TestDownloadService();

    [Fact]
    public void LiveDataRetriever_SortsTextsEndingInNumbersByTheNumber()
    {
        string rooms = JobTests.TempFile("rooms.csv", "Name\nItem 10\nItem 9\nItem 1\n");
        var content = new EventListContent
        {
            DynamicUrl = new DynamicUrl(rooms),
            DataFormat = new CsvDataFormat { HasHeaderRow = true, Separator = ',' },
            UpdateInterval = TimeSpan.Zero,
        };
        content.Layout.SortRules = new[] { new EventListSortRule(EventListSortOrder.Ascending, "Name") };

        using (var retriever = _service.CreateLiveDataRetriever(content, new BasicContext(new Channel(), null), null))
            Assert.Equal(new[] { "Item 1", "Item 9", "Item 10" }, retriever.Execute(10).Select(e => e.Value("Name")));
    }

    [Fact]
    public async Task ContentUrl_DisableFilteringTrue_ListsTheRowsTheFilterHides()
    {
        string rooms = JobTests.TempFile("rooms.csv", "Name,Floor\nHall,1\nRoof,9\n");
        var feed = new EventListContent
        {
            Name = "feed",
            DynamicUrl = new DynamicUrl(rooms),
            DataFormat = new CsvDataFormat { HasHeaderRow = true, Separator = ',' },
            UpdateInterval = TimeSpan.Zero,
        };
        feed.Layout.Filter = new EventListFilterRule
        {
            FieldName = "Floor", Operator = EventListFilterOperator.GreaterThan, Value = new FilterRuleLiteralValue { LiteralValue = "5" }
        };
        var context = new BasicContext(new Channel(), new DeploymentData { AvailableContent = new Content[] { feed } });
        var url = new DynamicUrl("content://feed/rows");
        url.Query.Add(LiveDataRetriever.DisableFilteringParameter, new DynamicUrlLiteral(true.ToString()));

        using (var downloader = new DynamicUrlDownloader(url, context, _service))
        {
            var xml = new XmlDocument();
            xml.Load((await downloader.ExecuteAsync()).Stream);
            Assert.Equal(new[] { "Hall", "Roof" }, xml.SelectNodes("//Name").Cast<XmlNode>().Select(n => n.InnerText));
        }
    }

    [Fact]
    public async Task Post_WithContentTypeHeader_SendsTheUploadDataWithThatType()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // Reads one request, answers "ok", and hands back the request's headers and body.
            Task<string> request = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var head = new StringBuilder();
                    int length = 0;
                    for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                    {
                        head.AppendLine(line);
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15).Trim());
                    }
                    var body = new char[length];
                    for (int read = 0; read < length;)
                        read += reader.Read(body, read, length - read);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(answer, 0, answer.Length);
                    return head + new string(body);
                }
            });

            var url = new DynamicUrl($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/submit")
            {
                Method = DynamicUrl.RequestMethod.Post, UseUploadData = true, UploadData = "name=lobby",
            };
            url.Headers["Content-Type"] = "application/x-test";
            using (var downloader = new DynamicUrlDownloader(url, new BasicContext(), _service))
                await downloader.ExecuteAsync();

            string sent = await request;
            Assert.Contains("Content-Type: application/x-test", sent);
            Assert.EndsWith("name=lobby", sent);
        }
        finally
        {
            listener.Stop();
        }
    }
}
