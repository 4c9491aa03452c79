using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using Xunit;

/// <summary>
/// Transfers against a listener on 127.0.0.1 that never answers, so the first transfer stays busy.
/// </summary>
public class FileTransferTests
{
    [Fact]
    public void SecondTransferWhileBusyIsRejectedAndLeavesTheFirstRunning()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var service = new FileTransferWebApiClient("http://127.0.0.1/api", ((IPEndPoint)listener.LocalEndpoint).Port, "u", "p", new HttpClientFactory());
            using (var uploader = new FileUploader(service))
            using (var downloader = new FileDownloader(service))
            {
                Exception error = null;
                uploader.Error += (s, e) => error = e.Error;
                downloader.Error += (s, e) => error = e.Error;
                var uploading = new MemoryStream(new byte[10]);
                var downloading = new MemoryStream();

                uploader.UploadFileAsync(uploading, DirectoryChoice.Upload, "a.bin");
                uploader.UploadFileAsync(new MemoryStream(), DirectoryChoice.Upload, "b.bin");
                Assert.IsType<InvalidOperationException>(error);
                error = null;
                downloader.DownloadFileAsync(downloading, DirectoryChoice.Upload, "a.bin");
                downloader.DownloadFileAsync(new MemoryStream(), DirectoryChoice.Upload, "b.bin");
                Assert.IsType<InvalidOperationException>(error);

                Assert.True(uploader.IsBusy && uploading.CanRead);
                Assert.True(downloader.IsBusy && downloading.CanWrite);
            }
        }
        finally
        {
            listener.Stop();
        }
    }
}
