using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using Xunit;

/// <summary>
/// A remote file download over FTP on 127.0.0.1, cancelled through its token.
/// </summary>
public class RemoteFileDownloaderTests
{
    [Fact]
    public async Task TokenCancelledOnceConnected_CancelsTheDownload()
    {
        using (var server = new TestFtpServer())
        using (var cts = new CancellationTokenSource())
        {
            File.WriteAllText(Path.Combine(server.Root, "a.txt"), "over ftp");
            var props = new SftpConnectionProperties
            {
                Protocol = Protocol.Ftp, Hostname = "127.0.0.1", Port = server.Port, Username = "tester", Password = "secret", Path = "a.txt"
            };
            using (var downloader = new RemoteFileDownloader(new DynamicUrl($"ftp://127.0.0.1:{server.Port}/a.txt"), props, new LayerFactory(), null, cts.Token))
            {
                // Cancelled after the connection check, so only the download itself can see it.
                downloader.Connected += (s, e) => cts.Cancel();
                Task<RemoteFileDownloader.CompletedEventArgs> task = downloader.ExecuteAsync();
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
                Assert.True(task.IsCanceled);
            }
        }
    }
}
