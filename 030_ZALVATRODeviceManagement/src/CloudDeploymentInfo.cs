/*
 * Copies the download path, version and channel name from a deployment downloader result into
 * read-only properties. The result is dereferenced directly, so it must not be null.
 */
using ZALVATRO.CloudClient.Deployment;

namespace ZALVATRO.DeviceManagement;

public class CloudDeploymentInfo {
    public CloudDeploymentInfo(DeploymentDownloaderResult result) {
        DownloadPath = result.DownloadPath;
        Version = result.Version;
        ChannelName = result.ChannelName;
    }       

    public string DownloadPath { get;}
    public string Version { get;}

    public string ChannelName { get; }
}
