using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using Signage.Contents;
using Signage.Progressive;

namespace ZalvaTro.PlayerViewWpf.Progressive
{
    /// <summary>
    /// Shows a slot-topper (progressive jackpot) content: an odometer, set up as the content says,
    /// that rolls with the content's odometer font to the jackpot value the player reports.
    /// </summary>
    internal class SlotTopperPlayerView : TypedContentPlayerView<OdometerPlayer>
    {
        private readonly Odometer _odometer;
        private readonly Stopwatch _frameClock = new Stopwatch();
        private ulong _jackpotValue;

        public SlotTopperPlayerView(OdometerPlayer player, RegionPlayerView regionView) : base(player, regionView)
        {
            var content = player.TypedContent;
            // The font is handed on once the player has loaded it (see CompositionTarget_Rendering).
            _odometer = new Odometer(content.OdometerType == OdometerType.Spinner ? Odometer.OdometerType.Spinner : Odometer.OdometerType.Wheel, null, new Rect(), 0, out _)
            {
                Spindirection = content.OdometerType == OdometerType.WheelBottomToTop ? Odometer.SpinDirections.BottomToTop : Odometer.SpinDirections.TopToBottom,
                Justify = content.Justify,
                DisplayCurrencySymbol = content.DisplayCurrencySymbol,
                TrailingCurrencySymbol = content.TrailingCurrencySymbol,
                DisplaySeparators = content.DisplaySeparators,
                DisplayFractionals = content.DisplayFractionals,
                IncrementFractionals = content.IncrementFractionals,
                OptimumDigits = (byte)content.OptimumDigits,
                // The odometer counts in hundredths.
                SnapThreshold = (ulong)(content.SnapThreshold * 100),
                Acceleration = player.Acceleration,
                Deceleration = player.Deceleration
            };
            SizeChanged += (sender, e) => _odometer.SetPosition(new Rect(e.NewSize));
        }

        protected override void HandlePlayerAfterStart(AfterStartEventArgs e)
        {
            _frameClock.Restart();
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_odometer.CachedOdometerFont == null && TypedPlayer.CachedOdometerFont != null)
                _odometer.CachedOdometerFont = TypedPlayer.CachedOdometerFont;
            if (TypedPlayer.JackpotValue != _jackpotValue)
            {
                _jackpotValue = TypedPlayer.JackpotValue;
                _odometer.RollToValue(_jackpotValue);
            }

            _odometer.Update(_frameClock.Elapsed);
            _frameClock.Restart();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            _odometer.Draw(dc);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            base.Dispose(disposing);
        }
    }
}
