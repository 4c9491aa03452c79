using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using Xunit;

/// <summary>
/// URL retrieval over HTTP, file and FTP from this machine, the FTP layer, and the document cache.
/// </summary>
public class DownloadTests
{
    private readonly TestDownloadService _service = new TestDownloadService();
    private readonly IPlayerContext _context = new BasicContext();

    private static string ReadAll(Stream stream)
    {
        using (var reader = new StreamReader(stream))
            return reader.ReadToEnd();
    }


    [Fact]
    public async Task Http_BodyIsDownloaded_MissingFileGivesStatusCode()
    {
        using (var server = new TestHttpServer())
        {
            server.Files["feed.txt"] = "hello over http";
            using (var downloader = new DynamicUrlDownloader(new DynamicUrl(server.BaseUrl + "feed.txt"), _context, _service))
            {
                var result = await downloader.ExecuteAsync();
                Assert.Equal("hello over http", ReadAll(result.Stream));
                Assert.Equal("text/plain", result.MimeType);
            }

            using (var downloader = new DynamicUrlDownloader(new DynamicUrl(server.BaseUrl + "none.txt"), _context, _service))
            {
                var error = await Assert.ThrowsAsync<DynamicUrlDownloadException>(() => downloader.ExecuteAsync());
                Assert.Equal(HttpStatusCode.NotFound, error.ResponseStatusCode);
            }
        }
    }

    [Fact]
    public async Task File_ContentAndDirectoryListing()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "local.txt");
        File.WriteAllText(file, "from disk");

        using (var downloader = new DynamicUrlDownloader(new DynamicUrl(file), _context, _service))
            Assert.Equal("from disk", ReadAll((await downloader.ExecuteAsync()).Stream));

        using (var downloader = new DynamicUrlDownloader(new DynamicUrl(dir), _context, _service))
        {
            var xml = new XmlDocument();
            xml.Load((await downloader.ExecuteAsync()).Stream);
            Assert.Equal("local.txt", xml.SelectSingleNode("/Directory/Entry/Name").InnerText);
        }

        // Not modified since the given time: no stream.
        using (var downloader = new DynamicUrlDownloader(new DynamicUrl(file), _context, _service) { IfModifiedSince = DateTime.UtcNow.AddMinutes(1) })
        {
            var result = await downloader.ExecuteAsync();
            Assert.True(result.NotModified);
            Assert.Null(result.Stream);
        }
    }

    [Fact]
    public async Task Ftp_UrlIsDownloadedThroughTheFtpLayer()
    {
        using (var server = new TestFtpServer())
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "pub"));
            File.WriteAllText(Path.Combine(server.Root, "pub", "a.txt"), "over ftp");

            using (var downloader = new DynamicUrlDownloader(new DynamicUrl($"ftp://tester:secret@127.0.0.1:{server.Port}/pub/a.txt"), _context, _service))
            {
                // The result's stream stays readable after the layer closes the one it wrote.
                var result = await downloader.ExecuteAsync();
                Assert.Equal("over ftp", ReadAll(result.Stream));
            }

            using (var downloader = new DynamicUrlDownloader(new DynamicUrl($"ftp://tester:secret@127.0.0.1:{server.Port}/pub/none.txt"), _context, _service))
                await Assert.ThrowsAsync<DynamicUrlDownloadException>(() => downloader.ExecuteAsync());
        }
    }

    private static async Task<T> Next<T>(Action<TaskCompletionSource<T>> hook)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        hook(tcs);
        Assert.Same(tcs.Task, await Task.WhenAny(tcs.Task, Task.Delay(10000)));
        return await tcs.Task;
    }

    [Fact]
    public async Task FtpLayer_UploadListDownloadAndMissingFile()
    {
        using (var server = new TestFtpServer())
        using (var layer = new FtpLayer { HostName = "127.0.0.1", Port = server.Port, UserName = "tester", Password = "secret" })
        {
            Exception fatal = null;
            layer.FatalError += (s, e) => fatal = e.Exception;

            await Next<bool>(t => { layer.ConnectionOpened += (s, e) => t.TrySetResult(true); layer.OpenConnection(); });

            string local = Path.GetTempFileName();
            File.WriteAllText(local, "uploaded");
            await Next<bool>(t => { layer.FileUploadComplete += (s, e) => t.TrySetResult(true); layer.UploadFile(local, "up.txt", LayerFileTransferMode.Overwrite); });
            Assert.Equal("uploaded", File.ReadAllText(Path.Combine(server.Root, "up.txt")));

            await Next<bool>(t => { layer.DirectoryListReceived += (s, e) => t.TrySetResult(true); layer.ReadDirectory(""); });
            Assert.Contains(layer.CurrentFileList, f => f.Name == "up.txt");

            string back = Path.GetTempFileName();
            await Next<bool>(t => { layer.FileDownloadComplete += (s, e) => t.TrySetResult(true); layer.DownloadFile("up.txt", back, LayerFileTransferMode.Overwrite); });
            await Task.Delay(100); // the layer closes the file right after raising the event
            Assert.Equal("uploaded", File.ReadAllText(back));

            var missing = await Next<FatalErrorEventArgs>(t => { layer.FileNotFound += (s, e) => t.TrySetResult(e); layer.DownloadStream("none.txt", new MemoryStream(), LayerFileTransferMode.Overwrite); });
            Assert.StartsWith("550 ", missing.Message);
            Assert.Null(fatal);
        }
    }

    [Fact]
    public async Task FtpLayer_ReadDirectory_WhenPathIsMultiLevelOrAbsolute_ReturnsToStartDirectory()
    {
        using (var server = new TestFtpServer())
        using (var layer = new FtpLayer { HostName = "127.0.0.1", Port = server.Port, UserName = "tester", Password = "secret" })
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "a", "b"));
            File.WriteAllText(Path.Combine(server.Root, "top.txt"), "top");
            await Next<bool>(t => { layer.ConnectionOpened += (s, e) => t.TrySetResult(true); layer.OpenConnection(); });

            foreach (string dir in new[] { "a/b", "/a/b" })
            {
                await Next<bool>(t => { layer.DirectoryListReceived += (s, e) => t.TrySetResult(true); layer.ReadDirectory(dir); });
                await Next<bool>(t => { layer.DirectoryListReceived += (s, e) => t.TrySetResult(true); layer.ReadDirectory(""); });
                Assert.Contains(layer.CurrentFileList, f => f.Name == "top.txt");
            }
        }
    }

    [Fact]
    public void CachedDocument_KeepsContentUntilTheSourceChanges()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "first");
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-10));
        File.SetCreationTimeUtc(file, DateTime.UtcNow.AddMinutes(-10));

        using (var doc = new CachedDocument(_service, new DynamicUrl(file), TimeSpan.FromMinutes(1), _context, _service, StrategyInfo.Text))
        {
            doc.RetrieveSync();
            var text = (TextStrategy)doc.Strategy;
            Assert.Equal("first", text.Text(out int firstVersion));
            Assert.True(doc.LastUpdateSuccessful);

            // Unchanged source: the check succeeds and the cached content stays as it was.
            doc.RetrieveSync();
            Assert.Equal("first", text.Text(out int sameVersion));
            Assert.Equal(firstVersion, sameVersion);

            File.WriteAllText(file, "second");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            doc.RetrieveSync();
            Assert.Equal("second", text.Text(out int newVersion));
            Assert.True(newVersion > firstVersion);
        }
    }
}
