/*
 * Fetches the cloud's map of named endpoints from common/v1/endpoints as a string-to-string
 * dictionary. No access-token container is passed to the base. Cancellation before the call yields
 * null, and any failure is logged with the endpoint and rethrown.
 */
using static Logging;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace ZALVATRO.CloudClient.Admin
{
    public class DiscoveryClient : CloudClientBase, IDiscoveryClient
    {
        /// <summary>
        /// Takes only the base URL, port and factory; the token container given to the base is
        /// always null.
        /// </summary>
        public DiscoveryClient(string baseUrlString, int? port, IHttpClientFactory httpClientFactory)
            : base(baseUrlString, null, port, httpClientFactory)
        {
        }

        public async Task<IDictionary<string, string>?> GetIotInfoAsync(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return null;
            }

            const string endpoint = "common/v1/endpoints";
            try
            {
                return await this.GetObjectJsonAsync<Dictionary<string, string>>(endpoint, string.Empty, cancelToken);
            }
            catch (Exception e)
            {
                Logging.Logger.Error($"Error getting IoT information from Cloud using endpoint \"{endpoint}\".", e);
                throw;
            }
        }
    }
}
