/*
 * Download settings: request headers, access tokens through IAccessTokenContainer, and the
 * factories for layers, database connections and HTTP clients.
 */
using System.Collections.Generic;
using ZalvaTro.Base;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Download.Cache
{
    public interface IDownloadContext : IAccessTokenContainer
    {
        IEnumerable<(string key, string value)> Headers { get; }
        ILayerFactory LayerFactory { get; }
        IDbConnectionFactory DatabaseConnectionFactory { get; }
        ZALVATRO.UtilWebApiClient.IHttpClientFactory HttpClientFactory { get; }
    }
}
