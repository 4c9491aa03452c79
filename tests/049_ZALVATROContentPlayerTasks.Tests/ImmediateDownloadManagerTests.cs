using System;
using System.IO;
using System.Threading.Tasks;
using ContentManager.DataModel;
using Xunit;
using ZALVATRO.ContentPlayerTasks;
using ZALVATRO.PlayerCache;

[Collection("service")]
public class ImmediateDownloadManagerTests
{
    [Fact]
    public async Task FailedDownload_LeavesTheChannelFreeForTheNextOne()
    {
        using var host = new ServiceTestHost();
        var manager = new ImmediateDownloadManager(new DownloadService(10, Path.Combine(host.Root, "cache"),
            new ContentManager.Util.DefaultFilePermissionsHandler(), null, null, null));
        // a deployment whose company has no player yet: the download context cannot be built
        var data = new DeploymentData { Company = new Company { Name = "Acme" } };

        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.CacheImmediateDownloadUrls("lobby", data, null, null));

        Assert.False(manager.IsChannelBusy("lobby"));
    }
}
