using ContentManager.UI.ViewModels.Preview;
using Signage.Playlists;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// The in-process preview (the player's own WPF views in the authoring program) as a preview service: its
    /// controllers come from <see cref="CpwinPreviewControllerFactory"/>. It is the one service that previews single
    /// content items.
    /// </summary>
    public class CpwinPreviewControllerService : IPreviewControllerService
    {
        private readonly CpwinPreviewControllerFactory _factory;

        /// <param name="cacheFolder">Where the preview keeps its persistent variables.</param>
        /// <param name="hspDataDir">The HSP player's data folder; the in-process preview keeps nothing there.</param>
        public CpwinPreviewControllerService(string cacheFolder, string hspDataDir)
        {
            _factory = new CpwinPreviewControllerFactory(cacheFolder);
        }

        public string ServiceName => "Content Player for Windows";

        public bool CanCreate => true;

        public bool SupportsContentPreview => true;

        public IPreviewController Create(PlaylistPlayerService playlistPlayerService)
        {
            return _factory.Create(playlistPlayerService);
        }

        public bool SupportsMemoryCache => false;

        public int MemoryCacheDocumentCount => -1;

        public void ClearMemoryCache()
        {
        }

        public bool SupportsDiskCache => false;

        public bool SupportsDiskCacheDocumentCount => false;

        public int DiskCacheDocumentCount => -1;

        public void ClearDiskCache()
        {
        }

        public bool SupportsErrorTracking => false;

        public int TrackedErrorCount => -1;

        public void ClearTrackedErrors()
        {
        }
    }
}
