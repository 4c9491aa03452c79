using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Signage.Contents;
using Signage.Progressive;

namespace ZalvaTro.PlayerViewWpf.Progressive
{
    /// <summary>
    /// Shows a slot-topper (progressive jackpot) content. A renderer: plain stand-in. The odometer
    /// that would roll the digits with the content's odometer font (Odometer, OdoDigit) needs
    /// OdometerFont, OdoWheel and OdoSpinner, which are in no part of the tree, so this view shows
    /// the jackpot value as plain text, refreshed whenever the player reports a change.
    /// </summary>
    internal class SlotTopperPlayerView : TypedContentPlayerView<OdometerPlayer>
    {
        private readonly TextBlock _text = new TextBlock
        {
            Foreground = Brushes.White,
            FontSize = 48.0,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        public SlotTopperPlayerView(OdometerPlayer player, RegionPlayerView regionView) : base(player, regionView)
        {
            Children.Add(_text);
        }

        protected override Task HandlePlayerStarting(StartingEventArgs e)
        {
            UpdateText();
            return Task.CompletedTask;
        }

        protected override async Task HandlePlayerPropertyChanged(string propertyName)
        {
            await base.HandlePlayerPropertyChanged(propertyName);
            if (!IsDisposed)
                UpdateText();
        }

        private void UpdateText()
        {
            _text.Text = TypedPlayer.JackpotValue.ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
