/*
 * Creates a ContentManifestDownloader for a layer factory; the virtual Create lets a subclass
 * return another IContentManifestDownloader.
 */
using System.Runtime.Versioning;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Deploy
{
    public class ContentManifestDownloaderFactory
    {
        public virtual IContentManifestDownloader Create(ILayerFactory layerFactory)
        {
            return new ContentManifestDownloader(layerFactory);
        }
    }
}
