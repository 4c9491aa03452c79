/*
 * Sets up preview controllers backed by the WPF player. The static constructor installs a WPF
 * image converter factory as the download cache's image converter once, and then each Create call
 * builds a PreviewControllerWpf that uses the folder given at construction.
 */
using ContentManager.UI.ViewModels.Preview;
using Signage.Playlists;

namespace ZALVATRO.WpfPlayerPreview
{
    public class CpwinPreviewControllerFactory : IPreviewControllerFactory
    {
        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the
        /// converter factory is in place before any controller is built.
        /// </summary>
        static CpwinPreviewControllerFactory()
        {
            ZalvaTro.PlayerViewWpf.WpfImageConverterFactory converterFactory = new ZalvaTro.PlayerViewWpf.WpfImageConverterFactory();

            ZalvaTro.Download.Cache.ImageStrategy.ConverterFactory = converterFactory;
        }

        private readonly string _cacheFolder;

        public CpwinPreviewControllerFactory(string cacheFolder)
        {
            _cacheFolder = cacheFolder;
        }

        public IPreviewController Create(PlaylistPlayerService playlistPlayerService)
        {
            return new PreviewControllerWpf(playlistPlayerService, _cacheFolder);
        }
    }
}
