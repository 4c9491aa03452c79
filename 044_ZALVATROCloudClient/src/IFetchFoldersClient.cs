/*
 * Declares a folder-fetching call that the deployment and device-management client interfaces
 * inherit.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient;

public interface IFetchFoldersClient
{
    Task<IEnumerable<FolderDataResponse>> GetFolders(CancellationToken cancelToken);
}
