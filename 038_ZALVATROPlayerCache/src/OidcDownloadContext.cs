/*
 * Bundles the layer, database connection and HTTP client factories given at construction with the
 * current OIDC access token and extra headers.
 */
using System.Collections.Generic;
using ContentManager.DataModel.Security;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Layers;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.PlayerCache
{
    internal class OidcDownloadContext : IDownloadContext, IAccessTokenContainer
    {
        public OidcDownloadContext(ILayerFactory layerFactory, IDbConnectionFactory dbConnectionFactory,
            IHttpClientFactory clientFactory)
        {
            LayerFactory = layerFactory;
            DatabaseConnectionFactory = dbConnectionFactory;
            HttpClientFactory = clientFactory;
        }

        public ILayerFactory LayerFactory { get; }
        public IDbConnectionFactory DatabaseConnectionFactory { get; }
        public IHttpClientFactory HttpClientFactory { get; }
        /// <summary>
        /// Read from the shared OidcContext on each access, so a refreshed token is seen. Both
        /// values are null when no instance exists.
        /// </summary>
        public string AccessToken => OidcContext.Instance?.AccessToken;
        public IEnumerable<(string, string)> Headers => OidcContext.Instance?.AdditionalHeaders;
    }
}
