using ContentManager.UI.ViewModels.Preview;

using Signage.Playlists;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Implements the standard interface to enable previewing Cloud-deployments in CPWeb.
    /// </summary>
    public class CpWebPreviewControllerService : IPreviewControllerService
    {
        private readonly ICpWebPreviewControllerProvider _provider;

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="provider">The preview controller provider.</param>
        /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <see langword="null" />.</exception>
        public CpWebPreviewControllerService(ICpWebPreviewControllerProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Gets the name of this service for use in user prompts.
        /// </summary>
        public string ServiceName => "Content Player for Web";

        public IPreviewController Create(PlaylistPlayerService playlistPlayerService)
        {
            // Only one controller lives at a time; the previous one is disposed before a new one
            // is created.
            Controller?.Dispose();
            Controller = new CpWebPreviewController(_provider, ClearCacheUponStartup);
            // The cache-clear request goes to the next controller only, then resets.
            ClearCacheUponStartup = false;
            return Controller;
        }

        private CpWebPreviewController? Controller { get; set; }

        public bool SupportsMemoryCache => false;

        /// <summary>
        /// -1 means there is no count, since memory caching is not supported.
        /// </summary>
        public int MemoryCacheDocumentCount => -1;

        public void ClearMemoryCache()
        {
            // Nothing!
        }

        public bool SupportsDiskCache => true;

        public bool SupportsDiskCacheDocumentCount => false;

        public int DiskCacheDocumentCount => -1;

        public void ClearDiskCache()
        {
            // Flags both the live controller and the next one created, so the next preview start
            // clears the browser profile.
            if (Controller != null)
            {
                Controller.ClearCacheUponStartup = true;
            }

            ClearCacheUponStartup = true;
        }

        internal bool ClearCacheUponStartup { get; set; }

        public bool SupportsErrorTracking => false;

        public int TrackedErrorCount => -1;

        public void ClearTrackedErrors()
        {
            // Nothing!
        }

        /// <inheritdoc />
        public bool CanCreate => true;

        /// <inheritdoc />
        public bool SupportsContentPreview => false;
    }
}
