using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ContentManager.DataModel;
using ZALVATRO.Scripting.Antlr;
using ZALVATRO.Scripting.NCalc;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

// The servers and the static markup registration are shared; the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The services a player hands the download code: markup parser, NCalc evaluator, HTTP clients and
/// layers; cached documents are made on request and kept per address.
/// </summary>
internal sealed class TestDownloadService : IDownloadService, IDownloadContext, ILayerFactory, ICachedDocumentService, ICachedDocumentProvider
{
    private readonly Dictionary<string, CachedDocument> _docs = new Dictionary<string, CachedDocument>();

    static TestDownloadService()
    {
        Parsing.RegisterMarkupParserFactory(new MarkupParserFactory(), new TestDownloadService());
        Parsing.RegisterNCalcEvaluatorFactory(new OrigNCalcEvaluatorFactory());
    }

    public TestDownloadService()
    {
        LiveDataEvaluator = new LiveDataEvaluator(this);
        LocalCopyDirectory = Path.Combine(Path.GetTempPath(), "dl-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(LocalCopyDirectory);
    }

    public static void EnsureRegistered() { }

    public IDownloadContext DownloadContext => this;
    public DataAdapterManager DataAdapterManager { get; } = new DataAdapterManager();
    public LiveDataEvaluator LiveDataEvaluator { get; }

    public CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo) =>
        RequestCachedDocument(url, context, strategyInfo, TimeSpan.Zero);

    public CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, TimeSpan updateInterval) =>
        new CachedDocumentRequest(this, url, context, strategyInfo, updateInterval);

    public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent) =>
        new LiveDataRetriever(this, this, content, context, sourceEvent);

    public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent, int? dataHashCode) =>
        new LiveDataRetriever(this, this, content, context, sourceEvent, dataHashCode);

    public LiveDataRetrieverItem CreateLiveDataRetrieverItem(LiveDataRetriever retriever, DynamicUrl dynamicUrl, DataFormat dataFormat, TimeSpan updateInterval, Join detailJoin) =>
        new LiveDataRetrieverItem(retriever, dynamicUrl, dataFormat, updateInterval, detailJoin, null);

    public LiveDataRetrieverJoinItem CreateLiveDataRetrieverJoinItem(LiveDataRetriever retriever, JoinedDataSet join, TimeSpan updateInterval) =>
        new LiveDataRetrieverJoinItem(retriever, join, updateInterval, null);

    // IDownloadContext
    public string AccessToken => null;
    public IEnumerable<(string key, string value)> Headers => Array.Empty<(string, string)>();
    public ILayerFactory LayerFactory => this;
    public IDbConnectionFactory DatabaseConnectionFactory => null;
    public IHttpClientFactory HttpClientFactory { get; } = new HttpClientFactory();

    // ILayerFactory: FTP only, the one layer these tests serve.
    public IHttpClientFactory ClientFactory => HttpClientFactory;
    public ILayer LayerForConnectionProperties(SftpConnectionProperties connectionProperties) => new FtpLayer();
    public TimeSpan Timeout { get; set; }
    public bool DestroySocketsOnTimeout { get; set; }
    public TimeSpan PreferredChunkTransferDuration { get; set; }
    public int InitialChunkSize { get; set; }
    public int ChunkSizeSampleInterval { get; set; }

    // ICachedDocumentService
    public string LocalCopyDirectory { get; }
    public InitialLocalCopyInfo FindInitialPermanentLocalCopy(CachedDocument cachedDocument) => null;
    public void Release(CachedDocument cachedDocument) { }
    public bool CompleteUpdate(bool success) => true;
    public bool CanCheckTimer => true;
    public bool CanNotifyChanged => true;
    public CachedDocumentCommitResult Commit(CachedDocument cachedDocument, PermanentLocalCopy permanentLocalCopy) => default;

    // ICachedDocumentProvider: one document per address; a new one is downloaded at once.
    public CachedDocument GetCachedDocument(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context, StrategyInfo strategyInfo, bool forSyncOperation, out bool canUse)
    {
        lock (_docs)
        {
            if (!_docs.TryGetValue(url.ToString(), out CachedDocument doc))
            {
                doc = new CachedDocument(this, url, updateInterval, context, this, strategyInfo);
                _docs[url.ToString()] = doc;
                doc.Initialize();
                doc.RetrieveSync();
            }
            canUse = doc.HasContent;
            return doc;
        }
    }

    public bool TryGetCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, out CachedDocument cachedDocument)
    {
        lock (_docs)
            return _docs.TryGetValue(url.ToString(), out cachedDocument);
    }

    public void StoreDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, Stream stream) =>
        throw new NotSupportedException();
}

/// <summary>
/// Serves named texts over HTTP/1.1 on 127.0.0.1, one request a connection; a missing name is a 404.
/// </summary>
internal sealed class TestHttpServer : IDisposable
{
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
    public string BaseUrl { get; }

    public TestHttpServer()
    {
        _listener.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string name = reader.ReadLine()?.Split(' ')[1].TrimStart('/');
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            bool found = Files.TryGetValue(name ?? "", out string body);
            byte[] bytes = Encoding.UTF8.GetBytes(found ? body : "");
            string head = (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                          $"\r\nContent-Type: text/plain\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public void Dispose() => _listener.Stop();
}

/// <summary>
/// A small FTP server on 127.0.0.1 (passive mode only) over a temp folder: USER/PASS (one
/// account), TYPE, PASV, LIST (folders and files), RETR, STOR, DELE, MKD, RNFR/RNTO, CWD, CDUP, PWD, QUIT.
/// </summary>
internal sealed class TestFtpServer : IDisposable
{
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public TestFtpServer()
    {
        Directory.CreateDirectory(Root);
        _listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Session(c)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    private void Session(TcpClient client)
    {
        using (client)
        using (var reader = new StreamReader(client.GetStream()))
        using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
        {
            string cwd = Root, user = null, renameFrom = null;
            TcpListener pasv = null;
            writer.WriteLine("220 ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string cmd = line.Split(' ')[0].ToUpperInvariant(), arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
                string path = Path.Combine(cwd, arg.TrimStart('/'));
                if (arg.StartsWith("/")) path = Path.Combine(Root, arg.TrimStart('/'));
                switch (cmd)
                {
                    case "USER": user = arg; writer.WriteLine("331 password"); break;
                    case "PASS": writer.WriteLine(user == "tester" && arg == "secret" ? "230 ok" : "530 denied"); break;
                    case "TYPE": writer.WriteLine("200 ok"); break;
                    case "PASV":
                        pasv = new TcpListener(IPAddress.Loopback, 0); pasv.Start();
                        int p = ((IPEndPoint)pasv.LocalEndpoint).Port;
                        writer.WriteLine($"227 Entering Passive Mode (127,0,0,1,{p >> 8},{p & 255})"); break;
                    case "CWD":
                        if (Directory.Exists(path)) { cwd = path; writer.WriteLine("250 ok"); } else writer.WriteLine("550 no such directory"); break;
                    case "CDUP": cwd = Path.GetDirectoryName(cwd); writer.WriteLine("250 ok"); break;
                    case "PWD": writer.WriteLine("257 \"/" + cwd.Substring(Root.Length).Replace('\\', '/').TrimStart('/') + "\""); break;
                    case "MKD": Directory.CreateDirectory(path); writer.WriteLine("257 created"); break;
                    case "DELE": File.Delete(path); writer.WriteLine("250 deleted"); break;
                    case "RNFR": renameFrom = path; writer.WriteLine("350 ready"); break;
                    case "RNTO": File.Move(renameFrom, path); writer.WriteLine("250 renamed"); break;
                    case "QUIT": writer.WriteLine("221 bye"); return;
                    case "RETR" when !File.Exists(path): writer.WriteLine("550 No such file"); break;
                    case "RETR": case "STOR": case "LIST":
                        writer.WriteLine("150 opening");
                        using (TcpClient data = pasv.AcceptTcpClient())
                        using (Stream s = data.GetStream())
                        {
                            if (cmd == "RETR") { using (var f = File.OpenRead(path)) f.CopyTo(s); }
                            else if (cmd == "STOR") { using (var f = File.Create(path)) s.CopyTo(f); }
                            else
                            {
                                var sb = new StringBuilder();
                                foreach (string d in Directory.GetDirectories(cwd))
                                    sb.Append($"drwxr-xr-x 1 u g 0 Jan 05 12:34 {Path.GetFileName(d)}\r\n");
                                foreach (string f in Directory.GetFiles(cwd))
                                    sb.Append($"-rw-r--r-- 1 u g {new FileInfo(f).Length} Jan 05 12:34 {Path.GetFileName(f)}\r\n");
                                byte[] b = Encoding.UTF8.GetBytes(sb.ToString());
                                s.Write(b, 0, b.Length);
                            }
                        }
                        pasv.Stop();
                        writer.WriteLine("226 done"); break;
                    default: writer.WriteLine("502 not implemented"); break;
                }
            }
        }
    }

    public void Dispose() => _listener.Stop();
}
