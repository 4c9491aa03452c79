using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ContentManager.Services.DataAccess;
using Xunit;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.Services.Tests
{
    /// <summary>A data service on 127.0.0.1 that answers from a table and records each request.</summary>
    public sealed class FakeDataService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, (int Status, string Body)> Answers = new Dictionary<string, (int, string)>();
        public readonly List<(string Path, WebHeaderCollection Headers, string Body)> Requests = new List<(string, WebHeaderCollection, string)>();
        public string Url { get; }

        public FakeDataService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    var path = ctx.Request.Url.AbsolutePath;
                    lock (Requests) Requests.Add((path, new WebHeaderCollection { ctx.Request.Headers }, new StreamReader(ctx.Request.InputStream).ReadToEnd()));
                    (int Status, string Body) answer = Answers.TryGetValue(path, out var a) ? a : (404, "");
                    var bytes = Encoding.UTF8.GetBytes(answer.Body);
                    ctx.Response.StatusCode = answer.Status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() { _listener.Close(); }
    }

    public class HostedDataAccessTests
    {
        [Fact]
        public void HostedStoreIsAskedForItsSchemaAndLockedThroughTheService()
        {
            using (var service = new FakeDataService())
            {
                service.Answers["/api/data/databaseinfo"] = (200, "{\"ServiceVersion\":\"5.0.0.0\",\"MultipleCompaniesStored\":true}");
                service.Answers["/api/data/lockstatus"] = (200, "");
                var ci = new ConnectionInfo(StorageType.Hosted, service.Url, "acme");
                var dal = new DataAccessFactory().GetDataAccessForConnectionInfo(ci, null, new HttpClientFactory());
                Assert.IsType<HostedDataAccess>(dal);

                var info = dal.CheckDatabaseSchema(ci);
                Assert.True(info.MultipleCompaniesStored);
                Assert.True(info.UnsupportedService);

                var userId = Guid.NewGuid();
                dal.Lock(ci, userId, "bob", "m1");
                var request = service.Requests[1];
                Assert.Equal("/api/data/lockstatus", request.Path);
                Assert.Equal("acme", request.Headers["X-RemoteConnectionString"]);
                Assert.True(Guid.TryParse(request.Headers["X-OperationId"], out _));
                Assert.Contains(userId.ToString(), request.Body);
                Assert.Contains("\"MachineName\":\"m1\"", request.Body);
            }
        }

        [Fact]
        public void ServiceErrorsReachTheCaller()
        {
            using (var service = new FakeDataService())
            {
                service.Answers["/api/data/databaseinfo"] = (500, "down");
                var dal = new HostedDataAccess(null, new HttpClientFactory());
                var ci = new ConnectionInfo(StorageType.Hosted, service.Url, "acme");
                var ex = Assert.ThrowsAny<Exception>(() => dal.CheckDatabaseSchema(ci));
                Assert.IsType<ContentManager.Util.BasicHttpResponseException>(ex.GetBaseException());

                Assert.Throws<ArgumentNullException>(() => new HostedDataAccess(null, null));
                Assert.Throws<ArgumentNullException>(() => dal.CheckDatabaseSchema(new ConnectionInfo(StorageType.Hosted, service.Url, null)));
            }
        }
    }
}
