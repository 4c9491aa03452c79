/*
 * Reads one company's label data. It returns a device's labels as name-to-value pairs, and label
 * definitions either as name-to-value-list maps or whole. GetLabelsForDevice stores the device id
 * on the instance before sending. The SetRequestHeaders override then adds the device id header to
 * that request and to every later request from this instance, including the definition requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using static Logging;

namespace ZALVATRO.CloudClient.Labels
{
    public class LabelServiceClient : CloudClientBase, ILabelServiceClient
    {
        #region Fields and Constants

        /// <summary>
        /// {0} takes CompanyId and {1} takes the device id exactly as given; nothing is escaped.
        /// </summary>
        private const string DeviceLabelsEndpointTemplate = "label-service/v1/companies/{0}/entities/{1}/keys";
        private const string DefinitionEndpointTemplate = "label-service/v1/companies/{0}/labels";
        private const string ReplaceSpacesQuery = "replaceSpaces=true";

        #endregion

        #region Constructors

        public LabelServiceClient(
            string baseUrlString,
            int? port,
            IAccessTokenContainer accessTokenContainer,
            Guid companyId,
            IHttpClientFactory httpClientFactory
        )
            : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
            CompanyId = companyId;
        }
        #endregion

        public async Task<IDictionary<string, string>> GetLabelsForDevice(
            string deviceId,
            CancellationToken cancelToken
        )
        {
            // Cancellation gives an empty dictionary, not null and not an exception.
            if (cancelToken.IsCancellationRequested) return new Dictionary<string, string>();
            // Set before the request so the overridden SetRequestHeaders adds the header to it.
            // The value stays set for later calls.
            DeviceId = deviceId;
            string endpoint = DeviceLabelsEndpoint(deviceId);
            Logging.Logger.Debug(
                $"{nameof(GetLabelsForDevice)}: baseUrlString={BaseUrlString}, endpoint={endpoint}"
            );
            var deviceLabels = await GetObjectJsonAsync<DeviceLabels>(endpoint, null, cancelToken);
            // The count text is built only when debug logging is on.
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(
                    $"{nameof(GetLabelsForDevice)}: {deviceLabels?.Labels?.Count.ToString() ?? "null"} labels returned"
                );
            }

            // A null body or a missing "labels" key both give an empty dictionary.
            return deviceLabels?.Labels ?? new Dictionary<string, string>();
        }

        public async Task<IDictionary<string, IEnumerable<string>>> GetLabelDefinitions(
            bool includeDefaultLabels,
            CancellationToken cancelToken
        )
        {
            var result = new Dictionary<string, IEnumerable<string>>();
            if (cancelToken.IsCancellationRequested) return result;

            string endpoint = DefinitionsEndpoint;

            Logging.Logger.Debug(
                $"{nameof(GetLabelsForDevice)}: baseUrlString={BaseUrlString}, endpoint={endpoint}"
            );

            // The definitions request always carries the replaceSpaces=true query.
            var labelDefinitions = await GetObjectJsonAsync<List<LabelDefinition>>(
                endpoint,
                ReplaceSpacesQuery,
                cancelToken
            );

            // A null list becomes empty through ?. and ??. The filter keeps all definitions when
            // includeDefaultLabels is true and drops those with IsDefault otherwise.
            foreach (var labelDefinition in labelDefinitions
                                          ?.Where(x => includeDefaultLabels || !x.IsDefault)
                                          ?? new List<LabelDefinition>())
            {
                var labelValues = new List<string>();
                foreach (var value in labelDefinition.Values ?? new List<LabelDefinitionValue>())
                {
                    // Null value names are added as null, and a definition without Values maps to
                    // an empty list.
                    labelValues.Add(value.DefinitionValue!);
                }

                // Assignment through the indexer means a repeated name replaces the earlier entry,
                // and a null Name throws. Example: "Region" (North, South) plus a default "Floor",
                // with includeDefaultLabels false, gives {"Region": ["North", "South"]}.
                result[labelDefinition.Name!] = labelValues;
            }

            return result;
        }

        public async Task<List<LabelDefinition>> GetAllLabelDefinitions(
            CancellationToken cancelToken
        )
        {
            var result = new List<LabelDefinition>();
            if (cancelToken.IsCancellationRequested) return result;

            string endpoint = DefinitionsEndpoint;

            Logging.Logger.Debug(
                $"{nameof(GetLabelsForDevice)}: baseUrlString={BaseUrlString}, endpoint={endpoint}"
            );

            // Returns the full definitions without filtering on IsDefault or flattening, unlike
            // GetLabelDefinitions.
            return await GetObjectJsonAsync<List<LabelDefinition>>(
                endpoint,
                ReplaceSpacesQuery,
                cancelToken
            );
        }

        protected override void SetRequestHeaders(HttpRequestMessage request)
        {
            base.SetRequestHeaders(request);
            // DeviceId is null until GetLabelsForDevice runs, so requests before that carry no
            // device header.
            if (DeviceId is not null)
            {
                ZalvatroCloudUtils.AddDeviceIdHeader(DeviceId.ToString(), request);
            }
        }

        #region Private Methods

        private string DeviceLabelsEndpoint(string deviceId)
        {
            return string.Format(DeviceLabelsEndpointTemplate, CompanyId, deviceId);
        }

        #endregion

        #region Internal Properties

        private string DefinitionsEndpoint => string.Format(DefinitionEndpointTemplate, CompanyId);
        private Guid CompanyId { get; }

        private string? DeviceId { get; set; }
        #endregion
    }
}
