using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.WebServicesClient;
using Xunit;

/// <summary>
/// The service clients' calls that leave out the query and the cancellation token, against a
/// small HTTP server on 127.0.0.1 that answers by path and records the request line and Accept.
/// </summary>
public class WebApiClientTests : IDisposable
{
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly Dictionary<string, (string type, string body)> _answers = new Dictionary<string, (string, string)>();
    private readonly List<string> _requests = new List<string>();

    public WebApiClientTests()
    {
        _listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                using (c)
                using (var s = c.GetStream())
                {
                    var r = new StreamReader(s, Encoding.ASCII);
                    string target = r.ReadLine().Split(' ')[1], accept = null, line;
                    while (!string.IsNullOrEmpty(line = r.ReadLine()))
                        if (line.StartsWith("Accept:", StringComparison.OrdinalIgnoreCase)) accept = line.Substring(7).Trim();
                    lock (_requests) _requests.Add(target + " " + accept);
                    var (type, body) = _answers[new Uri("http://x" + target).AbsolutePath];
                    byte[] b = Encoding.UTF8.GetBytes(body);
                    byte[] h = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {type}\r\nContent-Length: {b.Length}\r\nConnection: close\r\n\r\n");
                    s.Write(h, 0, h.Length);
                    s.Write(b, 0, b.Length);
                }
            }
        }) { IsBackground = true }.Start();
    }

    private string BaseUrl => "http://127.0.0.1/api";
    private int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    [Fact]
    public async Task ReportingClient_JsonAndXmlRequests()
    {
        _answers["/api/reports"] = ("application/json", "[\"Daily\",\"Weekly\"]");
        var client = new ReportingWebApiClient(BaseUrl, Port, "u", "p", new HttpClientFactory());

        Assert.Equal(new[] { "Daily", "Weekly" }, await client.GetReportNamesAsync());

        _answers["/api/reports"] = ("application/xml", "<Report name=\"Daily\"/>");
        var xml = await client.GetReportXmlAsync("Daily Sales", CancellationToken.None);
        Assert.Equal("Daily", xml.GetAttribute("name"));

        lock (_requests)
        {
            Assert.Equal("/api/reports application/json", _requests[0]);
            Assert.Equal("/api/reports?name=Daily%20Sales application/xml", _requests[1]);
        }
    }

    [Fact]
    public async Task PlayerClient_StatusesWithoutQuery()
    {
        _answers["/api/players/statuses"] = ("application/xml", "<Statuses><Player name=\"Lobby\"/></Statuses>");
        var client = new PlayerWebApiClient(BaseUrl, Port, "u", "p", new HttpClientFactory());

        var statuses = await client.GetStatusesAsync();

        Assert.Equal("Lobby", statuses.SelectSingleNode("Player/@name").Value);
    }

    public void Dispose() => _listener.Stop();
}
