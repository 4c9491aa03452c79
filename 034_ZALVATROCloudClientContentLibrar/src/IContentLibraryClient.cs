/*
 * Contract that ContentLibraryClient implements: listing, fetching, uploading, replacing and
 * bulk-deleting one company's library items, plus turning download URLs back into item metadata.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public interface IContentLibraryClient
    {
        /// <summary>
        /// The URL prefix that ContentLibraryClient requires before TryParseDownloadUrl will accept
        /// a download URL.
        /// </summary>
        string BaseUrlString { get; }

        /// <summary>
        /// Returns false on rejection; metadata is still assigned.
        /// </summary>
        bool TryParseDownloadUrl(string downloadUrl, out ItemMetadata metadata);

        Task<FoldersResponse> GetFoldersAsync(CancellationToken cancelToken);

        Task<ItemsResponse> GetItemsAsync(ItemsRequest request, CancellationToken cancelToken);

        Task<ObjectResponse> GetObjectAsync(ItemMetadata metadata, CancellationToken cancelToken);

        Task<TableResponse> GetTableAsync(string tableId, CancellationToken cancelToken);

        Task<PlaylistResponse> GetPlaylistAsync(string playlistId, CancellationToken cancelToken);

        Task<UploadedFile> UploadFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken);

        /// <summary>
        /// Overwrites an existing object; the request's OriginalObjectId must be set.
        /// </summary>
        Task<UploadedFile> ReplaceFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken);

        Task<DriveResponse> GetDriveAsync(CancellationToken cancelToken);

        Task DeleteMultipleAsync(DeleteMultipleRequest request, CancellationToken cancelToken);
    }
}
