/*
 * View for a template player that lists its region views and raises events, carrying the region
 * view, when one is added or its content view changes.
 */
using ZalvaTro.Contracts.Players;
using System;
using System.Collections.Generic;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface ITemplatePlayerView : IAnyPlayerView
    {
        ITemplatePlayer Player { get; }
        IEnumerable<IRegionPlayerView> RegionViews { get; }
        event EventHandler<RegionPlayerViewEventArgs> RegionPlayerViewAdded;
        event EventHandler<RegionPlayerViewEventArgs> ContentPlayerViewChanged;
    }
}
