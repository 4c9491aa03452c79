/*
 * Contract for uploading an app file under an app id, version and optional parent folder,
 * reporting integer progress.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public interface IAppClient
    {
        Task UploadAppAsync(string filePath, Guid appId, string? parentFolderId, string version, IProgress<int> onProgressChanged, CancellationToken cancelToken);
    }
}
