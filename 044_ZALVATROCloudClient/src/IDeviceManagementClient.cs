using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.CloudClient.Devices;

namespace ZALVATRO.CloudClient;

/// <summary>
/// Lists devices. Its folder listing comes from the shared folder interface, so a folder ID for the
/// parent filter can be taken from that list.
/// </summary>
public interface IDeviceManagementClient : IFetchFoldersClient
{
    /// <summary>
    /// Returns a list of devices.
    /// </summary>
    /// <param name="searchString">Free text search</param>
    /// <param name="parentFolderId">Folder filter</param>
    /// <param name="labels">Label filter</param>
    /// <param name="cancelToken">Cancellation</param>
    Task<CloudDeviceList> GetDevicesAsync(string searchString, string parentFolderId,
        Dictionary<string, List<string>> labels, CancellationToken cancelToken);
}
