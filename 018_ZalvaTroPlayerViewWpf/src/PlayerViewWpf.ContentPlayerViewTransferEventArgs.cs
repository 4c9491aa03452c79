/*
 * Pairs a content view with the region player it is moving to. The view can be replaced after
 * construction, but the target region player is fixed.
 */
using System;
using Signage.Regions;

namespace ZalvaTro.PlayerViewWpf
{
    public class ContentPlayerViewTransferEventArgs : EventArgs
    {
        public ContentPlayerViewTransferEventArgs(
            ContentPlayerView contentView,
            RegionPlayer toRegionPlayer)
        {
            ContentView = contentView;
            ToPlayer = toRegionPlayer;
        }

        public ContentPlayerView ContentView { get; set; }

        public RegionPlayer ToPlayer { get; }
    }
}
