/*
 * View for a playlist player that exposes its template view, signals when that view changes, takes
 * gesture starts and reports a scale factor.
 */
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Contracts.Players;
using System;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface IPlaylistPlayerView : IAnyPlayerView
    {
        IPlaylistPlayer Player { get; }

        ITemplatePlayerView TemplatePlayerView { get; }

        void HandleGestureStarted(IGestureStartInfo info);

        double ScaleFactor { get; }

        event EventHandler TemplatePlayerViewChanged;
    }
}
