/*
 * Creates a RemoteDeployServer for a given layer factory through an overridable Create method.
 */
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Deploy
{
    public class RemoteServerFactory
    {
        public virtual IRemoteDeployServer Create(ILayerFactory layerFactory)
        {
            return new RemoteDeployServer(layerFactory);
        }
    }
}
