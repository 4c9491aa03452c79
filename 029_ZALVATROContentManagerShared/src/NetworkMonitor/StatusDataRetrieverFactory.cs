using ContentManager.DataModel;
using ZalvaTro.Download.Layers;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// Factory to create status and screenshot retrievers based on the content services and deployment type.
    /// </summary>
    public class StatusDataRetrieverFactory : IStatusDataRetrieverFactory
    {
        private ILayerFactory LayerFactory { get; }

        public StatusDataRetrieverFactory(ILayerFactory layerFactory)
        {
            LayerFactory = layerFactory;
        }

        /// <summary>
        /// Returns a sutable retriever for status and screenshots.
        /// </summary>
        public IStatusDataRetriever GetStatusAndScreenshotRetriever(bool isZalvatroServices, MachineDeploymentType deploymentType)
        {
            IStatusDataRetriever retriever;
            // Network-accessible, local and cloud players are always queried over the LAN (file
            // share), whatever the services setting; local installs come here with no connection
            // properties, which the remote retriever cannot connect without.
            if (deploymentType == MachineDeploymentType.Lan ||
                deploymentType == MachineDeploymentType.Local || deploymentType == MachineDeploymentType.Custom ||
                deploymentType == MachineDeploymentType.Cloud)
            {
                retriever = new LanStatusDataRetriever();
            }
            else if (isZalvatroServices)
            {
                // Other players use the hosted services when enabled, otherwise the remote deploy
                // server files.
                retriever = new ZalvatroServicesStatusDataRetriever(null, LayerFactory.ClientFactory);
            }
            else
            {
                retriever = new RemoteStatusDataRetriever(LayerFactory);
            }

            return retriever;
        }
    }
}
