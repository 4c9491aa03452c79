/*
 * Binding converter between packed 32-bit ARGB integers and SolidColorBrush colors, exposed as one
 * lazily created instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Bindings
{
  internal class ColorConverter : IValueConverter
  {
    private static ColorConverter _instance;

    private ColorConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return new SolidColorBrush( ArgbToColor( (int)value ) );
    }

    /// <summary>
    /// Example: 0xFF000000 unpacks to alpha 255 and red, green and blue 0, which is opaque black.
    /// </summary>
    public static Color ArgbToColor(int argb)
    {
      return Color.FromArgb(
        ( byte )((argb >> 24) & 0xFF),    // alpha
        ( byte )((argb >> 16) & 0xFF),    // red
        ( byte )((argb >>  8) & 0xFF),    // green
        ( byte )( argb        & 0xFF )    // blue
          );
    }
    
    public static int ColorToArgb(Color c)
    {
      // An alpha of 128 or more sets the sign bit, so opaque colors pack to negative ints;
      // ArgbToColor unpacks them back to the same color.
      return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
    }

    public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value must be a SolidColorBrush, or the cast throws.
      return ColorToArgb( ( (SolidColorBrush)value ).Color );
    }

    public static ColorConverter Instance
    {
      // The instance is created on first access and reused afterwards.
      get { return _instance ?? (_instance = new ColorConverter()); }
    }
  }
}
