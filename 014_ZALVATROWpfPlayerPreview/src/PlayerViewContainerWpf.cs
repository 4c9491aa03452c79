/*
 * Hosts the preview directly in a WPF Panel. Unlike the Forms variant, it builds the viewbox or
 * scroll viewer at construction and rebuilds on every actual-size change, replacing whatever the
 * panel held.
 */
using System.Windows.Controls;

using Signage;
using Signage.Regions;
using Signage.Playlists;

using ZalvaTro.UtilWpf;
using ZalvaTro.PlayerViewWpf;
using ZalvaTro.Contracts.PlayerViews;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview
{
    public class PlayerViewContainerWpf : PlayerViewContainer
    {

        private readonly Panel _panel;

        public PlayerViewContainerWpf(PlaylistPlayer playlistPlayer, Panel panel)
            : base(playlistPlayer)
        {
            _panel = panel;

            SetUpControls();
        }

        protected override void HandleIsActualSizeChanged()
        {
            SetUpControls();
        }

        protected override void SetScrollViewerChild(ScrollViewer scrollViewer)
        {
            // Clearing first leaves the scroll viewer as the panel's only child, dropping the
            // viewbox or anything else placed there.
            _panel.Children.Clear();
            _panel.Children.Add(scrollViewer);
        }

        protected override void SetViewboxChild(Viewbox viewBox)
        {
            _panel.Children.Clear();
            _panel.Children.Add(viewBox);
        }
    }
}
