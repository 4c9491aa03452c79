using ZalvaTro.Download.Context;
using Signage.Playlists;
using ContentManager.UI.ViewModels.Preview;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Create Preview Controllers
    /// </summary>
	public class PreviewControllerFactory : IPreviewControllerFactory
	{
        /// <summary>
        /// The cache folder is passed to every controller and is used to store persistent
        /// variables.
        /// </summary>
        public PreviewControllerFactory(string cacheFolder)
	    {
	        CacheFolder = cacheFolder;
	    }

        /// <summary>
        /// Create a PreviewController for a Preview Window with a PlayerViewContainerWpf Panel
        /// </summary>
        /// <param name="playlistPlayerService">Signage playlist player services</param>
        /// <returns>Controller wrapping PlaylistPlayer View and Player objects</returns>
        public IPreviewController CreateWpf(PlaylistPlayerService playlistPlayerService)
        {
            // The WPF controller turns persistent variables off.
            return new PreviewControllerWpf(playlistPlayerService, CacheFolder);
        }

        /// <summary>
        /// Create a PreviewController for a Preview Window with a PlayerViewContainerForms
        /// </summary>
        /// <param name="playlistPlayerService">Signage playlist player services</param>
        /// <returns>Controller wrapping PlaylistPlayer View and Player objects</returns>
        public IPreviewController CreateForms(PlaylistPlayerService playlistPlayerService)
        {
            // The Forms controller turns persistent variables on.
            return new PreviewControllerForms(playlistPlayerService, CacheFolder);
        }

        /// <summary>The factory interface's controller: the WPF one.</summary>
        public IPreviewController Create(PlaylistPlayerService playlistPlayerService) => CreateWpf(playlistPlayerService);

        private string CacheFolder { get; }
	}
}
