/*
 * Shows a TV region without a live picture. In preview mode, start adds a dock panel holding a
 * text line bound to the player's ChannelText and a centred placeholder image. ChannelChanged is
 * subscribed on start and unsubscribed on both stop and dispose, and channel changes are acted on
 * only outside preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaTro.PlayerViewWpf.TV;
using Signage.TV;
using System;
using System.Threading.Tasks;
using Signage.Contents;

namespace ZalvaTro.PlayerViewWpf.TV
{
	public class TvPlayerView : TypedContentPlayerView<TvPlayer>
	{
		public TvPlayerView(TvPlayer player, RegionPlayerView regionView) : base(player, regionView)
		{
		}

		protected override Task HandlePlayerStarting(StartingEventArgs e)
		{
			//Hooks
			TypedPlayer.ChannelChanged += TypedPlayer_ChannelChanged;

			if (Player.IsPreviewing)
			{
				var stackPanel = new DockPanel();

				var textBlock = new TextBlock()
				{
					FontSize = 24f,
					Foreground = Brushes.White,
					Name = "tvPlayerTextBlock",
					Padding = new Thickness(6, 0, 0, 0),
					TextAlignment = TextAlignment.Left,
					TextTrimming = TextTrimming.None,
					TextWrapping = TextWrapping.NoWrap,
					VerticalAlignment = VerticalAlignment.Center
				};

				// The binding source is the player itself, so the text shows the player's
				// ChannelText property rather than a value from the data context.
				textBlock.SetBinding(TextBlock.TextProperty, new Binding("ChannelText") { Source = TypedPlayer });
				// Docked to the top; the image added after it is the DockPanel's last child and
				// fills the remaining space.
				DockPanel.SetDock(textBlock, Dock.Top);
				stackPanel.Children.Add(textBlock);

				//Workaround for preview window to indicate its not yet ready
				var previewPlaceholder = new Image()
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					Name = "TvPlayerView_placeholder",
					Source = ImageSourceFromResource("TV_placeholder.png"),
					Stretch = Stretch.None,
					VerticalAlignment = VerticalAlignment.Center
				};
				// High-quality scaling applies only if the image is scaled; with Stretch.None it
				// is drawn at its natural size.
				RenderOptions.SetBitmapScalingMode(previewPlaceholder, BitmapScalingMode.HighQuality);
				stackPanel.Children.Add(previewPlaceholder);

				Children.Add(stackPanel);
			}
			return Task.CompletedTask;
		}

		private void TypedPlayer_ChannelChanged(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (!Player.IsPreviewing)
				SetChannel();
		}

		private void SetChannel()
		{
		}

		protected override Task HandlePlayerStopping(StopEventArgs e)
		{
			UnhookPlayerEvents();
			return base.HandlePlayerStopping(e);
		}

		private void UnhookPlayerEvents()
		{
			TypedPlayer.ChannelChanged -= TypedPlayer_ChannelChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				UnhookPlayerEvents();
			}
			base.Dispose(disposing);
		}
	}
}
