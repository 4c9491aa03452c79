using System;
using ZALVATRO.UtilWebApiClient;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Factory to create as specific layer object of ILayer based on input connectionProperties type.
    /// </summary>
    public class LayerFactory : ILayerFactory
    {
        /// <summary>
        /// These defaults are passed unchanged to the web service layer only. FTP and LAN layers
        /// receive none of these settings.
        /// </summary>
        public LayerFactory() : this(new HttpClientFactory())
        {
        }

        public LayerFactory(IHttpClientFactory clientFactory)
        {
            ClientFactory = clientFactory;
            Timeout = TimeSpan.FromSeconds(60);
            DestroySocketsOnTimeout = false;
            PreferredChunkTransferDuration = TimeSpan.FromSeconds(1.5); // 1.5s
            InitialChunkSize = 128 * 1024; // 128kiB
            ChunkSizeSampleInterval = 15; // every 15% of progress we sample chunk transfer time and datarate for logging
        }

        public IHttpClientFactory ClientFactory { get; }

        public TimeSpan Timeout { get; set; }

        public bool DestroySocketsOnTimeout { get; set; }

        public TimeSpan PreferredChunkTransferDuration { get; set; }

        public int InitialChunkSize { get; set; }

        public int ChunkSizeSampleInterval { get; set; }

        /// <summary>
        /// Creates and returns a specific object of ILayer.
        /// </summary>
        /// <param name="connectionProperties">Properties containing the credentials of the protocol to be used in the layer's connection.</param>
        /// <returns>A concrete ILayer object based on the connection properties provided. Null is returned if the provided protocol isn't supported.</returns>
        public ILayer? LayerForConnectionProperties(SftpConnectionProperties connectionProperties)
        {
            ILayer? retval = null;

            // Null input throws instead of returning null. Null is returned only for a protocol
            // value that none of the branches match.
            if (connectionProperties == null) throw new InvalidOperationException("Null connection properties.");

            if (connectionProperties.Protocol == Protocol.Ftp)
            {
                retval = new FtpLayer();
            }
            else if (connectionProperties.Protocol == Protocol.Sftp)
            {
                // SFTP and NONE throw rather than return null, so callers see them as errors, not
                // as unsupported protocols.
                throw new InvalidOperationException("SFTP is no longer supported. Hostname = " + connectionProperties.Hostname);
            }
            else if (connectionProperties.Protocol == Protocol.Lan)
            {
                retval = new LanLayer(connectionProperties.Path);
            }
            else if (connectionProperties.Protocol == Protocol.Zalvatro)
            {
                retval = new ZalvatroLayer(ClientFactory)
                {
                    Timeout = this.Timeout,
                    DestroySocketsOnTimeout = this.DestroySocketsOnTimeout,
                    PreferredChunkTransferDuration = this.PreferredChunkTransferDuration,
                    InitialChunkSize = this.InitialChunkSize,
                    ChunkSizeSampleInterval = this.ChunkSizeSampleInterval
                };
            }
            else if (connectionProperties.Protocol == Protocol.NONE)
            {
                throw new InvalidOperationException(connectionProperties.Protocol + " protocol is not implemented yet");
            }

            return retval;
        }
    }
}
