using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Charts.Converters
{
    /// <summary>
    /// Maps a boolean to a brush: true gives transparent, false or null gives red; conversion back
    /// is not supported.
    /// </summary>
    public class ValidColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not a bool throws InvalidCastException.
            return (value != null && ((bool)value)) ? Brushes.Transparent : Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding that no value is produced.
            return DependencyProperty.UnsetValue;
        }
    }
}
