/*
 * Produces a contrasting text color for a color given as text. The input is parsed, then mostly
 * transparent colors map to black and all others to their bitwise-inverted RGB, and the result is
 * formatted back to text. A parse failure is logged as a warning and yields null. Converting back
 * is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using static ContentManager.Util.Forms;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class AppParameterColorTextConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            object result = null;

            var colorText = value as string;
            if (colorText != null)
            {
                try
                {
                    var color = ColorUtil.Convert(colorText.ColorFromText());
                    // Alpha below 160 gives black. Otherwise each channel is complemented, so
                    // R=0x20 becomes 0xDF after the cast back to byte.
                    var colorInverted = color.A < 160
                        ? Colors.Black
                        : Color.FromRgb((byte) ~color.R, (byte) ~color.G, (byte) ~color.B);
                    colorInverted.A = 255;

                    result = ColorUtil.ColorToString(colorInverted);
                }
                catch (Exception err)
                {
                    var message = $"Failure parsing color value: name={colorText}";
                    Logger.Warn(message, err);
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
