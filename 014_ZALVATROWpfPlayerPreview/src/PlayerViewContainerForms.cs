/*
 * Hosts the preview inside a Windows Forms ElementHost. The constructor fills the host with a busy
 * panel showing a download message. Only when the player raises ResourcesLoaded does SetUpControls
 * replace it with the viewbox or scroll viewer holding the player view. Actual-size switches made
 * before then are stored in the base class but not applied, so the first SetUpControls call uses
 * whichever mode is current at that point.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

using Signage;
using Signage.Regions;
using Signage.Playlists;

using ZalvaTro.UtilWpf;
using ZalvaTro.PlayerViewWpf;
using ZalvaTro.Contracts.PlayerViews;

using ContentManager.Util;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.Wpf.Controls;

namespace ZALVATRO.WpfPlayerPreview
{
	public class PlayerViewContainerForms : PlayerViewContainer
	{
        private const string ResourceSetsLoadingMessage = "Downloading Resource Sets...";

		private readonly System.Windows.Forms.Integration.ElementHost _elementHost;

		public PlayerViewContainerForms(PlaylistPlayer playlistPlayer, System.Windows.Forms.Integration.ElementHost host)
			: base(playlistPlayer)
		{
			_elementHost = host;

            // The background copies only the host's RGB, dropping alpha, so the busy panel matches
            // the Forms control's colour; the text colour is a fixed light grey.
            _elementHost.Child = new BusyPanel(new BusyPanelViewModel()
                                                   {
                                                       BusyText = ResourceSetsLoadingMessage,
                                                       IsBusy = true,
                                                       BusyBackgroundColor = Color.FromRgb(host.BackColor.R, host.BackColor.G, host.BackColor.B),
                                                       TextColor = Color.FromRgb(245, 246, 246),
                                                   });

            playlistPlayer.ResourcesLoaded += PlaylistPlayer_ResourcesLoaded;
		}

        private void PlaylistPlayer_ResourcesLoaded(object sender, EventArgs e)
        {
            // Unsubscribing here means the busy panel is swapped out only on the first
            // ResourcesLoaded.
            Player.ResourcesLoaded -= PlaylistPlayer_ResourcesLoaded;

            HandleResourcesLoaded();
        }

        private void HandleResourcesLoaded()
        {
            // The event may arrive on a thread other than the view's; SetUpControls touches WPF
            // elements, so when needed it is marshalled synchronously onto the view's dispatcher.
            if (View.Dispatcher.CheckAccess())
                SetUpControls();
            else
                View.Dispatcher.Invoke(() => SetUpControls());
        }

        protected override void HandleIsActualSizeChanged()
        {
            // While the busy panel still shows, the new mode is left for HandleResourcesLoaded to
            // apply; rebuilding now would replace the busy panel before resources exist.
            if (!(_elementHost.Child is BusyPanel))
                SetUpControls();
        }

        protected override void SetScrollViewerChild(ScrollViewer scrollViewer)
        {
	        _elementHost.Child = scrollViewer;
        }

        protected override void SetViewboxChild(Viewbox viewBox)
        {
            _elementHost.Child = viewBox;
        }
	}
}
