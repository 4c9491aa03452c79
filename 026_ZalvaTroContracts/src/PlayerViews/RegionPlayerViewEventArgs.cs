/*
 * Event data holding the region player view involved; it is set once at construction and read-only
 * afterwards.
 */
using System;

namespace ZalvaTro.Contracts.PlayerViews
{
    public class RegionPlayerViewEventArgs : EventArgs
    {
        public readonly IRegionPlayerView RegionPlayerView;

        public RegionPlayerViewEventArgs(IRegionPlayerView regionPlayerView)
        {
            RegionPlayerView = regionPlayerView;
        }
    }
}
