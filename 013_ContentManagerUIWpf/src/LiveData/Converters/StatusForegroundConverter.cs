using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    /// <summary>
    /// Draws an active user's status in the normal text colour and any other status (pending, disabled...) in gray.
    /// </summary>
    public class StatusForegroundConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return string.Equals(value as string, "active", StringComparison.OrdinalIgnoreCase)
                ? SystemColors.ControlTextBrush
                : Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
