using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a font size in points into WPF device-independent pixels (96 a inch).
    /// </summary>
    public class FontSizeConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // An unset or non-positive size keeps the control's own size.
            double points = value == null ? 0 : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (points <= 0)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            return points * 96.0 / 72.0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * 72.0 / 96.0;
        }
    }
}
