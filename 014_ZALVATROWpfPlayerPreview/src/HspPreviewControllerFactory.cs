/*
 * Builds HspPreviewController instances for a fixed HSP executable path that is checked when the
 * factory is constructed.
 */
using Signage.Playlists;
using ContentManager.UI.ViewModels.Preview;

namespace ZALVATRO.WpfPlayerPreview
{
    public class HspPreviewControllerFactory : IPreviewControllerFactory
    {
        public HspPreviewControllerFactory(string hspExePath)
        {
            // Null, empty and whitespace-only paths are rejected here.
            if (string.IsNullOrWhiteSpace(hspExePath))
            {
                throw new System.ArgumentException("HSP executable path cannot be empty.", nameof(hspExePath));
            }

            HspExePath = hspExePath;
        }

        public string HspExePath { get; set; }

        public IPreviewController Create(PlaylistPlayerService playlistPlayerService)
        {
            // The playlist player service argument is not used; every controller gets only the
            // executable path.
            return new HspPreviewController(HspExePath);
        }
    }
}
