using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    /// <summary>
    /// Shows a cloud user's status word with a capital first letter (active becomes Active).
    /// </summary>
    public class StatusConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var status = value as string;
            return string.IsNullOrEmpty(status) ? string.Empty : char.ToUpper(status[0], culture) + status.Substring(1);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
