/*
 * Creates a layer for given connection properties, exposes an HTTP client factory and holds the
 * timeout and chunk transfer settings.
 */
using System;
using ZALVATRO.UtilWebApiClient;

namespace ZalvaTro.Download.Layers
{
    using ContentManager.DataModel;

    public interface ILayerFactory
    {
        IHttpClientFactory ClientFactory { get; }

        ILayer LayerForConnectionProperties(SftpConnectionProperties connectionProperties);

        TimeSpan Timeout { get; set; }
        bool DestroySocketsOnTimeout { get; set; }
        TimeSpan PreferredChunkTransferDuration { get; set; }
        int InitialChunkSize { get; set; }
        int ChunkSizeSampleInterval { get; set; }
    }
}
