/*
 * Retrieves deployment packages from the cloud. The channel path first asks the download endpoint
 * for deployment info, sending a bearer token, a user agent and an optional device id header. It
 * then downloads the package from the returned channel URL into a temporary zip only when the
 * cloud version differs from the local one. Another overload downloads straight from a signed URL,
 * and the preview path returns the response body as a string instead of a file. Endpoints use the
 * scheme, host and port of the cloud base URL.
 */
using ContentManager.Util;
using ZALVATRO.UtilWebApiClient;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient.Deployment
{
    public class DeploymentDownloader
    {
        /// <summary>
        /// Both arguments are required, and null throws at construction; an empty or malformed base
        /// URL only shows up later, when endpoints are built.
        /// </summary>
        public DeploymentDownloader(string cloudBaseUrl, IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            CloudBaseUrl = cloudBaseUrl ?? throw new ArgumentNullException(nameof(cloudBaseUrl));
        }

        /// <summary>
        /// channelId is used as the deployment id in the endpoint path. The result's DownloadPath
        /// is null when nothing was downloaded.
        /// </summary>
        public async Task<DeploymentDownloaderResult> ExecuteAsync(string channelId,
                                                                   string version,
                                                                   string cloudCompanyId,
                                                                   string accessToken,
                                                                   string deviceId)
        {
            Logging.Logger.Debug($"CloudDeploymentDownloader.{nameof(ExecuteAsync)}");

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("A Cloud access token is required for Cloud channel retrieval.", nameof(accessToken));
            }

            DeploymentInfoResponse deploymentInfo = await GetDeploymentInfo(channelId, version, cloudCompanyId, accessToken, deviceId);

            string downloadPath = null;
            string newVersion = version;

            // Plain ordinal string inequality, so any difference triggers a download, even a cloud
            // version older than the local one. Local 3 and cloud 4 downloads and reports 4; local
            // 4 and cloud 4 skips and reports 4 with a null path.
            if (deploymentInfo.Version != version)
            {
                downloadPath = await DownloadDeployment(deploymentInfo.ChannelUrl);
                newVersion = deploymentInfo.Version;
            }
            else
            {
                if (Logging.IsDebugEnabled) Logging.Logger.Debug("Skipping deployment download due to version check.");
            }

            return new DeploymentDownloaderResult(downloadPath, newVersion, deploymentInfo.ChannelName);
        }

        /// <summary>
        /// Downloads from an already signed URL without adding a bearer token and returns the temp
        /// file path.
        /// </summary>
        public async Task<string> ExecuteAsync(string signedUrl)
        {
            Logging.Logger.Debug($"CloudDeploymentDownloader.{nameof(ExecuteAsync)}");

            return await DownloadDeployment(signedUrl);
        }

        /// <summary>
        /// Uses the preview endpoint. The token is added only when non-blank, no User-Agent header
        /// is set, and the body is returned as a string rather than saved. A non-success status
        /// logs the body and throws BasicHttpResponseException with that status.
        /// </summary>
        public async Task<string> DownloadPreviewDeploymentAsync(string companyId,
                                                                 string deploymentId,
                                                                 string cloudAccessToken)
        {
            var deploymentEndpoint = GetDeploymentEndpoint(companyId, deploymentId, true);
            var request = new HttpRequestMessage(HttpMethod.Get, deploymentEndpoint);
            if (!string.IsNullOrWhiteSpace(cloudAccessToken))
            {
                var token = cloudAccessToken;
                Net.AddBearerToken(token, request);
            }

            var client = GetHttpClient();
            var response = await client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            else
            {
                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                Logging.Logger.Error($"Download of preview deployment failed. Status code: {response.StatusCode}. Content: {responseContent}.");
                throw new BasicHttpResponseException(response.StatusCode, "Error downloading preview deployment.");
            }
        }

        /// <summary>
        /// The HTTP client is requested for the signed URL's host, not the cloud base URL. On
        /// success the body is streamed with a 4096-byte asynchronous buffer into a new temp file
        /// named by a fresh Guid plus .zip. The file is not deleted here, so the caller owns it. On
        /// failure the body is logged and BasicHttpResponseException is thrown, so no path is
        /// returned.
        /// </summary>
        private async Task<string> DownloadDeployment(string signedUrl)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, signedUrl);
            request.Headers.Add("User-Agent", Paths.WebUserAgent);

            var httpClient = GetHttpClient(signedUrl);
            var response = await httpClient.SendAsync(request).ConfigureAwait(false);

            string filepath;
            if (response.IsSuccessStatusCode)
            {
                filepath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var stream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
                {
                    await contentStream.CopyToAsync(stream);
                }

                Logging.Logger.Debug($"Downloaded deployment to \"{filepath}\",");
            }
            else
            {
                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                Logging.Logger.Error($"Deployment download failed. Status code: {response.StatusCode}. Response content: \"{responseContent}\".");
                throw new BasicHttpResponseException(response.StatusCode, "Error downloading signed URL from S3.");
            }

            return filepath;
        }

        /// <summary>
        /// The version parameter is only logged; the comparison is made by the caller.
        /// </summary>
        public async Task<DeploymentInfoResponse> GetDeploymentInfo(string deploymentId,
                                                                    string version,
                                                                    string companyId,
                                                                    string accessToken,
                                                                    string deviceId)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("A Cloud access token is required for Cloud channel retrieval.", nameof(accessToken));
            }

            string deploymentEndpoint = GetDeploymentEndpoint(companyId, deploymentId, false);
            var request = new HttpRequestMessage(HttpMethod.Get, deploymentEndpoint);
            var client = GetHttpClient();
            request.Headers.Add("User-Agent", Paths.WebUserAgent);
            Net.AddBearerToken(accessToken, request);
            
            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                ZalvatroCloudUtils.AddDeviceIdHeader(deviceId, request);
            }

            Logging.Logger.Debug($"{nameof(GetDeploymentInfo)}: Request URI={deploymentEndpoint}");
            // CloudUtils turns the response into a JsonElement, and its raw text is deserialized
            // with default options, so JSON names must match exactly, case included.
            JsonElement responseRoot = await CloudUtils.HandleJsonElementResponseAsync(await client.SendAsync(request).ConfigureAwait(false)).ConfigureAwait(false);
            DeploymentInfoResponse deploymentInfo = System.Text.Json.JsonSerializer.Deserialize<DeploymentInfoResponse>(responseRoot.GetRawText(), (System.Text.Json.JsonSerializerOptions)null);

            Logging.Logger.Debug($"{nameof(GetDeploymentInfo)}: Local version={version}, Cloud version={deploymentInfo.Version}, Name=\"{deploymentInfo.ChannelName}\".");
            return deploymentInfo;
        }

        private string GetDeploymentEndpoint(string companyId, string deploymentId, bool isPreviewing)
        {
            string deploymentEndpoint = null;

            var uri = Uri.TryCreate(CloudBaseUrl, UriKind.Absolute, out var createdUri) ? createdUri : null;
            if (uri != null)
            {
                string url = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped);
                var endpointTemplate = isPreviewing ? DeploymentPreviewEndpointTemplate : DeploymentEndpointTemplate;
                string endpointTemplate2 = $"{url}{(url.EndsWith("/") ? string.Empty : "/")}{endpointTemplate}";
                deploymentEndpoint = string.Format(endpointTemplate2, companyId, deploymentId);
            }
            else
            {
                Logging.Logger.Error("Unable to create Uri for " + CloudBaseUrl);
            }

            return deploymentEndpoint;
        }

        /// <summary>
        /// Without a URL argument, the client is keyed to CloudBaseUrl; no credentials are passed
        /// and verifySsl stays true.
        /// </summary>
        private HttpClient GetHttpClient(string url = null)
        {
            return _httpClientFactory.GetHttpClient(url ?? CloudBaseUrl, credentialInfo: null, verifySsl: true);
        }

        private string CloudBaseUrl { get; }

        private const string DeploymentEndpointTemplate = "channels/v1/companies/{0}/channels/{1}/download";
        private const string DeploymentPreviewEndpointTemplate = "channels/v1/companies/{0}/channels/{1}/preview";

        private readonly IHttpClientFactory _httpClientFactory;
    }

    /// <summary>
    /// Outcome of the version-checked download. DownloadPath is null when the versions matched.
    /// Version is the cloud version after a download, or the unchanged local one otherwise.
    /// ChannelName always comes from the deployment info.
    /// </summary>
    public class DeploymentDownloaderResult
    {
        public DeploymentDownloaderResult(string downloadPath,
                                          string version,
                                          string channelName)
        {
            DownloadPath = downloadPath;
            Version = version;
            ChannelName = channelName;
        }

        public string DownloadPath { get; }

        public string Version { get; }

        public string ChannelName { get; }
    }
}
