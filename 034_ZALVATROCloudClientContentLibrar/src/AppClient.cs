/*
 * Registers an application version with the company's content-library service and uploads its zip
 * file to S3 storage. UploadAppAsync posts the app metadata, fetches temporary storage keys, and
 * hands both to AwsS3Uploader. It also passes GetAwsKeys along, so the uploader can fetch fresh
 * keys later. If the upload fails, the registered version is deleted on a best-effort basis and
 * the error is rethrown. The remaining classes are the JSON shapes exchanged with the service.
 */
using ZALVATRO.UtilWebApiClient;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class AppClient : CloudClientBase, IAppClient

    {
        /// <summary>
        /// Filled with CompanyId, plus the app id for deletes, by the members below. This gives
        /// paths such as "apps/v1/companies/&lt;companyId&gt;/applications/&lt;appId&gt;".
        /// </summary>
        private const string AppEndpointTemplate = "apps/v1/companies/{0}/applications";
        private const string AppDeleteEndpointTemplate = "apps/v1/companies/{0}/applications/{1}";
        private const string KeysEndpointTemplate = "apps/v1/companies/{0}/keys";

        /// <summary>
        /// Fixed at construction, so every endpoint this instance builds is scoped to one company.
        /// </summary>
        private Guid CompanyId { get; }

        public AppClient(string baseUrlString, int? port, ZalvaTro.Base.IAccessTokenContainer accessTokenContainer, Guid companyId, IHttpClientFactory httpClientFactory)
            : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
            CompanyId = companyId;
        }

        private string AppEndpoint
        {
            get { return string.Format(AppEndpointTemplate, CompanyId); }
        }

        private string GetAppDeleteEndpoint(Guid appId)
        {
            return string.Format(AppDeleteEndpointTemplate, CompanyId, appId);
        }

        private string KeysEndpoint
        {
            get { return string.Format(KeysEndpointTemplate, CompanyId); }
        }

        public async Task UploadAppAsync(string filePath, Guid appId, string parentFolderId, string version, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            // If the token is already cancelled, the call returns quietly without contacting the
            // server. Cancellation after this point surfaces as exceptions from the awaited calls.
            if (cancelToken.IsCancellationRequested)
                return;

            string endpoint = AppEndpoint;
            AppRequest request = new AppRequest
            {
                AppId = appId,
                ParentFolderId = parentFolderId,
                Version = version,
                UploadType = 1
            };

            Logging.Logger.Debug($"UploadAppAsync: baseUrl={BaseUrlString}, endpoint={endpoint}");
            // The response's UploadId lets the S3 multipart upload continue an upload the server
            // has already started instead of initiating its own.
            AppResponse ufolderResponse = await PostObjectAsync<AppRequest, AppResponse>(endpoint, request, cancelToken);
            // These keys build the first S3 client. The keys endpoint is passed on too, so expired
            // credentials can be replaced during the upload.
            IKeysResponse keysResponse = await GetAwsKeys(KeysEndpoint, cancelToken);

            // Only failures of the upload itself trigger cleanup. A failure in the two calls above
            // propagates without a delete attempt.
            try
            {
                await UploadFileAsync(filePath, appId, ufolderResponse.UploadId, KeysEndpoint, keysResponse, onProgressChanged, cancelToken);
            }
            catch (Exception)
            {
                // Starts removal of the version registered above, then rethrows the original
                // exception, including cancellation.
                DeleteAppAsync(appId, version);
                throw;
            }
        }

        private async Task UploadFileAsync(string filePath, Guid appId, string uploadId, string keysEndpoint, IKeysResponse keysResponse, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            AwsS3Uploader uploader = new AwsS3Uploader(onProgressChanged, keysEndpoint, cancelToken, GetAwsKeys);
            AwsS3UploadRequest uploadRequest = new AwsS3UploadRequest
            {
                Keys = keysResponse,
                FilePath = filePath,
                KeyPath = keysResponse.S3Key,
                ObjectFileName = $"{appId}.zip",
                UploadId = uploadId
            };

            await uploader.Execute(uploadRequest);
        }

        /// <summary>
        /// Uses CancellationToken.None so cleanup can still run after the caller cancelled. Any
        /// error is logged as a warning and swallowed.
        /// </summary>
        private async Task DeleteAppAsync(Guid appId, string version)
        {
            //Best effort - ignore errors
            try
            {
                string endpoint = GetAppDeleteEndpoint(appId);
                Logging.Logger.Debug($"DeleteAppAsync: baseUrl={BaseUrlString}, endpoint={endpoint}, version={version}");
                // The version goes in the query string, so only that version of the app is
                // targeted.
                await DeleteObjectAsync(endpoint, "version=" + version, CancellationToken.None);
            }
            catch (Exception e)
            {
                Logging.Logger.Warn("Unexpected exception deleting app.", e);
            }
        }

        private async Task<IKeysResponse> GetAwsKeys(string endpoint, CancellationToken cancelToken)
        {
            // A cancelled token throws here rather than returning null, so a key refresh during an
            // upload stops the part retry.
            cancelToken.ThrowIfCancellationRequested();
            return await GetObjectJsonAsync<AppKeysResponse>(endpoint, null, cancelToken);
        }
    }
    /// <summary>
    /// Flattens the nested "credentials" object. If it is absent, the key properties are null and
    /// Expiration is DateTime.MinValue, with no exception.
    /// </summary>
    public class AppKeysResponse :  IKeysResponse
    {

        [JsonPropertyName("credentials")]
        public KeyCredentials Credentials { get; set; }

        public string AccessKeyId => Credentials?.AccessKeyId;

        public string SecretAccessKey => Credentials?.SecretAccessKey;

        public string SessionToken => Credentials?.SessionToken;

        public DateTime Expiration => Credentials?.Expiration ?? default;

        [JsonPropertyName("bucket")]
        public string Bucket { get; set; }

        [JsonPropertyName("region")]
        public string Region { get; set; }

        [JsonPropertyName("key")]
        public string S3Key { get; set; }

    }
    /// <summary>
    /// The JSON names here are PascalCase, unlike the camelCase names on the surrounding types.
    /// </summary>
    public class KeyCredentials
    {
        [JsonPropertyName("AccessKeyId")]
        public string AccessKeyId { get; set; }

        [JsonPropertyName("SecretAccessKey")]
        public string SecretAccessKey { get; set; }

        [JsonPropertyName("SessionToken")]
        public string SessionToken { get; set; }

        [JsonPropertyName("Expiration")]
        public DateTime Expiration { get; set; }
    }

    public class AppRequest
    {

        [JsonPropertyName("id")]
        public Guid AppId { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string ParentFolderId { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("uploadType")]
        public int UploadType { get; set; }
    }

    public class AppResponse
    {
        [JsonPropertyName("url")]
        public string Url { get; set; }

        [JsonPropertyName("uploadId")]
        public string UploadId { get; set; }
    }

}
