/*
 * Exposes an implementer's rendered size and actual width and height, using WPF's Size type.
 */
namespace ZalvaTro.PlayerViewCommon
{
    public interface IRegionPlayerViewHost
    {
        System.Windows.Size RenderSize { get; }

        double ActualWidth { get; }

        double ActualHeight { get; }
    }
}
