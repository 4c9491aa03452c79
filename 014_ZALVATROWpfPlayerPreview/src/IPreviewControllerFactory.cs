using ContentManager.UI.ViewModels.Preview;
using Signage.Playlists;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Makes a preview controller for a playlist player service.
    /// </summary>
    public interface IPreviewControllerFactory
    {
        IPreviewController Create(PlaylistPlayerService playlistPlayerService);
    }
}
