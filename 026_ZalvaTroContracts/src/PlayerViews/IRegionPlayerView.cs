/*
 * View for a region player that exposes its content view and an outer element object.
 */
using ZalvaTro.Contracts.Players;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface IRegionPlayerView : IAnyPlayerView
    {
        IRegionPlayer Player { get; }

        IContentPlayerView ContentView { get; }

        object OuterElement { get; }
    }
}
