/*
 * Client for a company-scoped content library REST API that lists folders and items, fetches
 * single objects, tables and playlists, bulk-deletes items, and uploads or replaces files.
 * Endpoints are built in one of two ways: by formatting the company id and a drive, table,
 * playlist or object id into the templates at the end of the class, or by filling {drive_id} and
 * {object_id} tokens in link paths the server returns. An upload resolves the drive, registers or
 * patches the object, fetches temporary storage keys and sends the file through AwsS3Uploader,
 * then builds the download URL. TryParseDownloadUrl turns such a URL back into ItemMetadata,
 * accepting it only under this client's base URL, API version and company.
 */
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using System.Net.Http.Headers;
using System.Text.Json;
using static Logging;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// The primary constructor forwards the URL, token container, port and HTTP client factory to
    /// CloudClientBase. companyId is kept in CompanyId, formatted into every endpoint and compared
    /// in TryParseDownloadUrl.
    /// </summary>
    public class ContentLibraryClient(
        string baseUrlString,
        int? port,
        IAccessTokenContainer accessTokenContainer,
        Guid companyId,
        IHttpClientFactory httpClientFactory
    ) : CloudClientBase(baseUrlString, accessTokenContainer, port, httpClientFactory), IContentLibraryClient
    {
        public async Task<FoldersResponse> GetFoldersAsync(CancellationToken cancelToken)
        {
            // Each public call checks cancellation first, so a cancelled token throws before any
            // endpoint is built or any request is sent.
            cancelToken.ThrowIfCancellationRequested();

            // For example, company id C gives 'library/v1/company/C/folders'.
            var endpoint = string.Format(CLibFoldersEndpointTemplate, CompanyId);

            return await GetObjectJsonAsync<FoldersResponse>(endpoint, cancelToken: cancelToken);
        }

        public async Task<ItemsResponse> GetItemsAsync(ItemsRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            // Items are listed with a POST to the bare company endpoint: paging and sort travel in
            // the query string, and the folder and type filters travel in the JSON body.
            var endpoint = string.Format(CLibBaseEndpointTemplate, CompanyId);

            return await PostObjectAsync<ItemsRequest, ItemsResponse>(endpoint, request.ToQueryString(), request, cancelToken);
        }

        public async Task<ObjectResponse> GetObjectAsync(ItemMetadata metadata, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            // Uses DriveId and ItemId from the metadata. A null DriveId, as a table or playlist
            // parse leaves it, is rendered by string.Format as an empty segment.
            var endpoint = string.Format(CLibObjectEndpointTemplate, CompanyId, metadata.DriveId, metadata.ItemId);

            return await GetObjectJsonAsync<ObjectResponse>(endpoint, cancelToken: cancelToken);
        }

        public async Task<TableResponse> GetTableAsync(string tableId, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            var endpoint = string.Format(CLibTableEndpointTemplate, CompanyId, tableId);

            return await GetObjectJsonAsync<TableResponse>(endpoint, "minimal=true", cancelToken);
        }

        public async Task<PlaylistResponse> GetPlaylistAsync(string playlistId, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            var endpoint = string.Format(CLibPlaylistEndpointTemplate, CompanyId, playlistId);

            return await GetObjectJsonAsync<PlaylistResponse>(endpoint, "items=false", cancelToken);
        }

        /// <summary>
        /// Rebuilds item metadata from a download URL by reading path segments counted from the
        /// end, so a path prefix inside the base URL does not shift them. It returns false unless
        /// the URL starts with BaseUrlString (case-insensitively), carries the v1 version segment
        /// and this client's company id, and yields valid metadata.
        /// </summary>
        public bool TryParseDownloadUrl(string downloadUrl, out ItemMetadata metadata)
        {
            // Metadata is never null on return, even when the method returns false.
            metadata = new ItemMetadata();

            if (string.IsNullOrWhiteSpace(downloadUrl))
            {
                return false;
            }

            if (!downloadUrl.StartsWith(BaseUrlString, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (!Uri.TryCreate(downloadUrl, UriKind.Absolute, out var uri))
            {
                return false;
            }

            // For an http URL, AbsolutePath starts with '/', so segment 0 is empty.
            var segments = uri.AbsolutePath.Split('/');

            if (segments.Length < 7)
            {
                return false;
            }

            // The third segment from the end names the item kind: objects, tables or playlist.
            var typeSegmentIndex = segments[^3];

            int versionIndex;
            int companyIdIndex;
            if (CLibObjectsPath.Equals(typeSegmentIndex, StringComparison.InvariantCultureIgnoreCase))
            {
                // The drive layout '/library/v1/company/C/drives/D/objects/O/X' splits into 10
                // segments. 'objects' is at index 7 (^3), D at 6 (^4) and O at 8 (^2). The version
                // is at 10-8=2 and the company at 10-6=4.
                if (segments.Length < 9)
                {
                    return false;
                }

                metadata.ItemType = ItemType.DriveItem;
                metadata.DriveId = segments[^4];
                versionIndex = segments.Length - 8;
                companyIdIndex = segments.Length - 6;
            }
            else if (CLibTablesPath.Equals(typeSegmentIndex, StringComparison.InvariantCultureIgnoreCase))
            {
                // The table layout '/library/v1/company/C/tables/T/csv' splits into 8 segments.
                // The version is at 8-6=2 and the company at 8-4=4, T is at ^2, and the format
                // comes from the last segment.
                metadata.ItemType = ItemType.Table;
                versionIndex = segments.Length - 6;
                companyIdIndex = segments.Length - 4;

                // A suffix other than csv, json or rss leaves TableFormat null, which makes
                // IsValid false.
                switch (segments[^1].ToLowerInvariant())
                {
                    case "csv":
                        metadata.TableFormat = TableFormat.Csv;
                        break;

                    case "json":
                        metadata.TableFormat = TableFormat.Json;
                        break;

                    case "rss":
                        metadata.TableFormat = TableFormat.Rss;
                        break;
                }
            }
            else if (CLibPlaylistsPath.Equals(typeSegmentIndex, StringComparison.InvariantCultureIgnoreCase))
            {
                // Uses the same offsets as tables; the last segment is not read.
                metadata.ItemType = ItemType.Playlist;
                versionIndex = segments.Length - 6;
                companyIdIndex = segments.Length - 4;
            }
            else
            {
                return false;
            }

            // Rejects URLs whose version segment differs from CLibApiVersion.
            if (!string.Equals(CLibApiVersion, segments[versionIndex], StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            var companyId = segments[companyIdIndex];

            if (string.IsNullOrWhiteSpace(companyId) || !Guid.TryParse(companyId, out var parsedCompanyId))
            {
                return false;
            }

            // A URL for another company is rejected even when it is otherwise well formed.
            if (CompanyId != parsedCompanyId)
            {
                return false;
            }

            metadata.ItemId = segments[^2];

            // The last check is ItemMetadata.IsValid, which requires Guid ids. The metadata stays
            // filled in even when the check fails.
            return metadata.IsValid;
        }

        /// <summary>
        /// Steps run in order: take request.Drive if preset or fetch the drive, register one object
        /// in it, fetch storage keys, then upload and build the download URL.
        /// </summary>
        public async Task<UploadedFile> UploadFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            var driveResponse = request.Drive ?? await GetDriveAsync(cancelToken);
            var objectsResponse = await RegisterUploadObject(request, driveResponse, cancelToken);
            var keysEndpoint = GetKeysEndpoint(driveResponse);
            var keysResponse = await GetAwsKeys(keysEndpoint, cancelToken);

            // This check comes after the keys are fetched but before the try block, so throwing
            // here attempts no delete.
            if (objectsResponse?.Objects == null || !objectsResponse.Objects.Any())
            {
                throw new InvalidOperationException("No objects returned.");
            }

            // Only the first returned object is used, matching the single object that
            // RegisterUploadObject sends.
            var objectResponse = objectsResponse.Objects[0];

            try
            {
                return await UploadFileAsync(
                    request.FilePath,
                    objectResponse,
                    driveResponse.DriveId,
                    keysEndpoint,
                    keysResponse,
                    objectsResponse.Links,
                    onProgressChanged,
                    cancelToken
                );
            }
            catch (Exception)
            {
                // On any upload failure, this asks the server to delete the just-registered
                // object. 'throw;' then rethrows the original exception with its stack intact.
                DeleteUploadObjectAsync(objectsResponse, objectResponse);
                throw;
            }
        }

        /// <summary>
        /// Overwrites the object named by OriginalObjectId. Keys are fetched, the object is patched
        /// with Replace set, and the returned file name and upload id feed the same upload path
        /// that UploadFileAsync uses.
        /// </summary>
        public async Task<UploadedFile> ReplaceFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(request.OriginalObjectId))
            {
                throw new ArgumentException($"{nameof(request.OriginalObjectId)} must be set.", nameof(request));
            }

            var driveResponse = request.Drive ?? await GetDriveAsync(cancelToken);
            var keysEndpoint = GetKeysEndpoint(driveResponse);
            var keysResponse = await GetAwsKeys(keysEndpoint, cancelToken);
            var patchResponse = await ReplaceObject(request, driveResponse, cancelToken);

            // No new object is registered here, so the upload target is assembled from the
            // original id plus the values the patch returned.
            var objectResponse = new ObjectResponse
            {
                ObjectId = request.OriginalObjectId,
                FileName = patchResponse.FileName,
                ParentFolderId = request.ParentFolderId,
                UploadId = patchResponse.UploadId
            };

            // No delete is attempted on failure here; exceptions propagate unchanged.
            return await UploadFileAsync(
                request.FilePath,
                objectResponse,
                driveResponse.DriveId,
                keysEndpoint,
                keysResponse,
                patchResponse.Links,
                onProgressChanged,
                cancelToken
            );
        }

        /// <summary>
        /// Shared by upload and replace: sends the file through AwsS3Uploader with the drive id as
        /// key path. It then substitutes the object id into the download link and resolves the
        /// result to an absolute URL.
        /// </summary>
        private async Task<UploadedFile> UploadFileAsync(string filePath, ObjectResponse objectResponse, string driveId, string keysEndpoint, IKeysResponse keysResponse, ObjectsResponseLinks links, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            // GetAwsKeys is passed along with the keys endpoint, so any further key requests by
            // the uploader go through this client.
            var uploader = new AwsS3Uploader(
                onProgressChanged,
                keysEndpoint,
                cancelToken,
                GetAwsKeys
            );

            var request = new AwsS3UploadRequest
            {
                Keys = keysResponse,
                FilePath = filePath,
                KeyPath = driveId,
                ObjectFileName = objectResponse.FileName,
                UploadId = objectResponse.UploadId
            };

            await uploader.Execute(request);

            // For example, a download path '/x/{object_id}/y' with object id O becomes 'x/O/y'
            // before GenerateRestUri resolves it.
            var downloadPath = links.Download.Path;
            var replacedDownloadPath = ReplaceTemplatedLink(CLibObjectIdParameter, objectResponse.ObjectId, downloadPath);
            var absoluteDownloadUri = GenerateRestUri(replacedDownloadPath);
            var absoluteDownloadUrl = absoluteDownloadUri.ToString();

            var uploadedFile = new UploadedFile
            {
                Url = absoluteDownloadUrl,
                ObjectId = objectResponse.ObjectId
            };

            return uploadedFile;
        }

        private async Task DeleteUploadObjectAsync(ObjectsResponse objectsResponse, ObjectResponse objectResponse)
        {
            var objectLinkPath = objectsResponse.Links.Object.Path;
            // Fills the object id into the templated object link returned at registration.
            var objectLinkPathDeleteEndpoint = ReplaceTemplatedLink(CLibObjectIdParameter, objectResponse.ObjectId, objectLinkPath);

            try
            {
                // Uses CancellationToken.None so the delete is not skipped when the upload failed
                // because the caller's token was cancelled.
                await DeleteObjectAsync(objectLinkPathDeleteEndpoint, null, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed delete never replaces the upload's
                // exception.
                Logger.Warn("Unexpected exception deleting resource from content library.", ex);
            }
        }

        public async Task DeleteMultipleAsync(DeleteMultipleRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            var endpoint = string.Format(CLibBaseEndpointTemplate, CompanyId);

            // Sent as a DELETE with a JSON body listing the ids, to the same company endpoint that
            // item listing uses.
            await DeleteObjectJsonAsync(endpoint, null, request, cancelToken);
        }

        public async Task<DriveResponse> GetDriveAsync(CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            var endpoint = string.Format(CLibDrivesEndpointTemplate, CompanyId);

            return await GetObjectJsonAsync<DriveResponse>(endpoint, cancelToken: cancelToken);
        }

        private async Task<ObjectsResponse> RegisterUploadObject(UploadRequest uploadRequest, DriveResponse driveResponse, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            // The objects link comes from the drive and carries a {drive_id} token.
            var path = driveResponse.Links.Objects.Path;
            var driveEndpoint = ReplaceTemplatedLink(CLibDriveIdParameter, driveResponse.DriveId, path);

            // IsPublic is always false here. The extension is sent without leading dots, so '.mp4'
            // becomes 'mp4'.
            var objectRequest = new ObjectRequest
            {
                FileName = GetFileName(uploadRequest),
                FileExtension = uploadRequest.FileExtension?.TrimStart('.'),
                FileSize = GetFileSize(uploadRequest),
                IsPublic = false,
                Description = uploadRequest.Description,
                ParentFolderId = uploadRequest.ParentFolderId
            };

            var objectsRequest = new ObjectsRequest
            {
                Objects = [objectRequest]
            };

            return await PostObjectAsync<ObjectsRequest, ObjectsResponse>(driveEndpoint, objectsRequest, cancelToken);
        }

        private async Task<ObjectPatchResponse> ReplaceObject(UploadRequest uploadRequest, DriveResponse driveResponse, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            // Targets the existing object by id inside the resolved drive.
            // ObjectPatchRequest.Replace defaults to true.
            var objectEndpoint = string.Format(CLibObjectEndpointTemplate, CompanyId, driveResponse.DriveId, uploadRequest.OriginalObjectId);

            var objectRequest = new ObjectPatchRequest
            {
                Metadata = new()
                {
                    FileName = GetFileName(uploadRequest),
                    FileSize = GetFileSize(uploadRequest),
                    Description = uploadRequest.Description,
                    ParentFolderId = uploadRequest.ParentFolderId
                }
            };

            return await PatchObjectAsync<ObjectPatchRequest, ObjectPatchResponse>(objectEndpoint, objectRequest, cancelToken);
        }

        /// <summary>
        /// An explicit Name wins. Otherwise the name comes from FilePath, so '/media/clip.mp4'
        /// gives 'clip.mp4'.
        /// </summary>
        private static string GetFileName(UploadRequest request)
        {
            return request.Name ?? Path.GetFileName(request.FilePath);
        }

        /// <summary>
        /// Returns -1 when reading the size throws, for example on a missing file, and registration
        /// or patching goes ahead with -1.
        /// </summary>
        private static long GetFileSize(UploadRequest request)
        {
            var fileSize = -1L;

            try
            {
                fileSize = request.FileSize;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Unexpected error querying file size.", ex);
            }

            return fileSize;
        }

        private async Task<IKeysResponse> GetAwsKeys(string endpoint, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            // Posts an empty KeysRequest. The result is returned as IKeysResponse, the type the
            // uploader receives.
            return await PostObjectAsync<KeysRequest, KeysResponse>(endpoint, new KeysRequest(), cancelToken);
        }

        /// <summary>
        /// Substitutes the drive id into the drive's keys link.
        /// </summary>
        private static string GetKeysEndpoint(DriveResponse driveResponse)
        {
            var unreplacedKeysEndpoint = driveResponse.Links.Keys.Path;
            return ReplaceTemplatedLink(CLibDriveIdParameter, driveResponse.DriveId, unreplacedKeysEndpoint);
        }

        /// <summary>
        /// Drops one leading '/' and replaces every occurrence of the token: '/d/{drive_id}/keys'
        /// with 'abc' gives 'd/abc/keys'. A link that does not start with '/' is only substituted.
        /// </summary>
        private static string ReplaceTemplatedLink(string token, string value, string link)
        {
            var isRelative = link.StartsWith("/");

            var relativeLink = isRelative ? link[1..] : link;

            var subbedLink = relativeLink.Replace(token, value);

            return subbedLink;
        }

        /// <summary>
        /// In these templates, {0} is the company id, {1} a drive, table or playlist id, and {2} an
        /// object id; this one expands to 'library/v1/company/{0}/drives/{1}/objects/{2}'.
        /// </summary>
        private static readonly string CLibObjectEndpointTemplate = CLibBaseEndpoint + "/company/{0}/drives/{1}/objects/{2}";
        private static readonly string CLibTableEndpointTemplate = CLibBaseEndpoint + "/company/{0}/tables/{1}";
        private static readonly string CLibPlaylistEndpointTemplate = CLibBaseEndpoint + "/company/{0}/playlist/{1}";
        /// <summary>
        /// TryParseDownloadUrl also compares parsed URLs' version segment against this value.
        /// </summary>
        private const string CLibApiVersion = "v1";
        private const string CLibBaseEndpoint = "library/" + CLibApiVersion;
        private const string CLibBaseEndpointTemplate = CLibBaseEndpoint + "/company/{0}";
        private const string CLibDrivesEndpointTemplate = CLibBaseEndpointTemplate + "/drives";
        private const string CLibDriveEndpointTemplate = CLibBaseEndpoint + "/company/{0}/drives/{1}";
        private const string CLibFoldersEndpointTemplate = CLibBaseEndpointTemplate + "/folders";
        /// <summary>
        /// TryParseDownloadUrl matches these names third from the end. 'playlist' is singular, as
        /// in the playlist endpoint template.
        /// </summary>
        private const string CLibObjectsPath = "objects";
        private const string CLibTablesPath = "tables";
        private const string CLibPlaylistsPath = "playlist";
        /// <summary>
        /// Tokens inside server-supplied link paths, replaced by ReplaceTemplatedLink.
        /// </summary>
        private const string CLibDriveIdParameter = "{drive_id}";
        private const string CLibObjectIdParameter = "{object_id}";

        /// <summary>
        /// Exposes the base class URL through the interface. TryParseDownloadUrl requires URLs to
        /// start with it.
        /// </summary>
        string IContentLibraryClient.BaseUrlString => BaseUrlString;

        /// <summary>
        /// Captured from the primary constructor and fixed for the client's lifetime.
        /// </summary>
        private Guid CompanyId { get; } = companyId;
    }
}
