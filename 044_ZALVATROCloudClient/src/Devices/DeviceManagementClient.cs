/*
 * Searches one company's devices and lists its device folders. A search posts a SearchRequest with
 * the replaceSpaces=true query and turns on gzip for the response. The folder listing marks the
 * first folder without a parent as root before returning the list. The company id is fixed at
 * construction and fills both endpoint templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using static Logging;

namespace ZALVATRO.CloudClient.Devices
{
    public class DeviceManagementClient : CloudClientBase, IDeviceManagementClient, IFetchFoldersClient
    {
        #region Fields and Constants

        private const string SearchEndpointTemplate = "device-management/v1/companies/{0}/devices/search";

        private const string FoldersTemplate = "device-management/v1/companies/{0}/folders";
        private const string ReplaceSpacesQuery = "replaceSpaces=true";

        #endregion

        #region Constructors

        public DeviceManagementClient(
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

        public async Task<CloudDeviceList> GetDevicesAsync(
            string? searchString,
            string? parentFolderId,
            Dictionary<string, List<string>>? labels,
            CancellationToken cancelToken
        )
        {
            if (cancelToken.IsCancellationRequested)
            {
                // Cancellation gives an empty, non-null device list, so callers can iterate
                // without a null check.
                return new CloudDeviceList { Items = new List<CloudDevice>() };
            }

            string endpoint = SearchEndpoint;
            var request = new SearchRequest(searchString, parentFolderId, labels);
            Logging.Logger.Debug(
                $"GetDevices: baseUrlString={BaseUrlString}, endpoint={endpoint}"
            );
            // Set on the instance and not reset, so every later request from this client,
            // including GetFolders, also asks for gzip.
            CompressResponse = true;
            // The query string is sent alongside the JSON body.
            return await PostObjectAsync<SearchRequest, CloudDeviceList>(
                endpoint,
                ReplaceSpacesQuery,
                request,
                cancelToken
            );
        }

        public async Task<IEnumerable<FolderDataResponse>?> GetFolders(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return null;
            }

            string endpoint = FoldersEndpoint;

            var folders = await GetObjectJsonAsync<IEnumerable<FolderDataResponse>>(endpoint, null, cancelToken);
            // A null or empty ParentFolderId counts as parentless. If several folders qualify,
            // only the first is marked. A null list makes FirstOrDefault throw
            // ArgumentNullException.
            var root = folders.FirstOrDefault(x => string.IsNullOrEmpty(x.ParentFolderId));

            // With no parentless folder, nothing is marked and every IsRoot keeps its deserialized
            // value.
            if (root is not null)
                root.IsRoot = true;

            return folders;
        }

        #region Internal Properties
        private string SearchEndpoint => string.Format(SearchEndpointTemplate, CompanyId);

        private string FoldersEndpoint => string.Format(FoldersTemplate, CompanyId);

        private Guid CompanyId { get; }

        #endregion
    }
}
