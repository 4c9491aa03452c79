/*
 * Immutable bundle of the player service, controller service and data factory that a preview
 * needs, plus a zoom-hiding flag that defaults to false.
 */
using Signage.Playlists;

namespace ContentManager.UI.ViewModels.Preview;

public class PreviewInitializationData(PlaylistPlayerService playlistPlayerService, IPreviewControllerService controllerService, IPreviewDataFactory dataFactory, bool hideZoom = false)
{
    public PlaylistPlayerService PlaylistService { get; } = playlistPlayerService;
    public IPreviewControllerService ControllerService { get; } = controllerService;
    public IPreviewDataFactory DataFactory { get; } = dataFactory;
    public bool HideZoom { get; } = hideZoom;
}
