/*
 * Contract a player view host offers: its content player, child element collection, region host
 * and conversion of points to screen coordinates.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.PlayerViewCommon
{
    public interface IPlayerViewHost
    {
        Signage.Contents.ContentPlayer Player { get; }

        UIElementCollection Children { get; }

        IRegionPlayerViewHost? RegionViewHost { get; }

        Point PointToScreen(Point point);
    }
}
