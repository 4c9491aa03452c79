/*
 * Contract for a rolling-number odometer that shows an unsigned 64-bit value. Its look is set
 * through background, separators, currency symbol placement, leading zeros, fractional digits and
 * optimum digit count. Its motion is tuned by maximum velocity, acceleration and deceleration, and
 * it can be positioned, scaled and faded.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Progressive
{
  public interface IOdometerControl
  {
    bool BackgroundOn { get; set; }
    Color BackgroundColor { get; set; }
    /// <summary>
    /// There are two ways to reach a new value: RollToValue rolls to it and SnapToValue jumps to
    /// it, and CurrentValue and FinalValue expose the shown value and the target.
    /// </summary>
    void RollToValue( ulong value );
    void SnapToValue( ulong value );
    bool DisplayFractionals { get; set; }
    bool IncrementFractionals { get; set; }
    void SetPosition( Rect pos );
    ulong SnapThreshold { get; set; }
    float MaxVelocity { get; set; }
    float Acceleration { get; set; }
    float Deceleration { get; set; }
    byte OptimumDigits { get; set; }
    bool ShowLeadingZeros { get; set; }
    Vector Position { get; }
    double Width { get; set; }
    double Height { get; set; }
    bool DisplaySeparators { get; set; }
    bool DisplayCurrencySymbol { get; set; }
    bool TrailingCurrencySymbol { get; set; }
    ulong CurrentValue { get; }
    ulong FinalValue { get; }
    Vector Scale { get; set; }
    bool Initialized { get; }
    Vector Origin { get; set; }
    float Opacity { get; set; }
  }
}
