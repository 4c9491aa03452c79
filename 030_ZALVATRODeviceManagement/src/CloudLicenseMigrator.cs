/*
 * Switches an existing cloud licence's MQTT connection to WebSocket by asking the cloud service to
 * upgrade the device and storing the returned WebSocket settings on the licence.
 * CloudLicenseManager runs it when WebSocket is preferred and the licence uses another type, and
 * it catches any exception Execute throws.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using ZALVATRO.CloudClient;
using IHttpClientFactory = ZALVATRO.UtilWebApiClient.IHttpClientFactory;

namespace ZALVATRO.DeviceManagement
{
    internal class CloudLicenseMigrator
    {
        private readonly CloudLicense _cloudLicense;
        private readonly IHttpClientFactory _httpClientFactory;

        private string DeviceId => _cloudLicense.DeviceId;

        private string CompanyId => _cloudLicense.CompanyId;

        public CloudLicenseMigrator(CloudLicense cloudLicense, IHttpClientFactory httpClientFactory)
        {
            _cloudLicense = cloudLicense ?? throw new ArgumentNullException(nameof(cloudLicense));
            _httpClientFactory = httpClientFactory;
        }

        public async Task Execute()
        {
            Logging.LogAdmin("Converting MQTT connection type from TLS+ALPN to WebSocket...");
            var httpClient = _httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl, null, null, true);

            var path = $"upgrade";
            // The base URL is joined without a separator; a base ending in a slash gives
            // .../v1/companies/{CompanyId}/devices/{DeviceId}/upgrade.
            var url = $"{Settings.EffectiveBaseUrl}v1/companies/{CompanyId}/devices/{DeviceId}/{path}";
            // Posts with no body, and CloudUtils reads the response as JSON.
            var response = await httpClient.PostAsync(url, null).ConfigureAwait(false);
            var upgradeResult = await CloudUtils.HandleJsonElementResponseAsync(response).ConfigureAwait(false);

            // GetProperty throws if any of the three fields is missing, so the licence changes
            // only when all three are present.
            var credentialsEndpoint = upgradeResult.GetProperty("credentialsProviderEndpointAddress").GetString();
            var roleAlias = upgradeResult.GetProperty("roleAlias").GetString();
            var awsRegion = upgradeResult.GetProperty("awsRegion").GetString();
            _cloudLicense.UseWebSocket(new WebSocketConfiguration(credentialsEndpoint, roleAlias, awsRegion));
            Logging.LogAdmin("Upgrade successful.");
        }
    }
}
