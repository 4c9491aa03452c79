/*
 * View that exposes a content player and raises a Stopped event.
 */
using ZalvaTro.Contracts.Players;
using System;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface IContentPlayerView : IAnyPlayerView
    {
        IContentPlayer Player { get; }
        event EventHandler Stopped;
    }
}
