using System;
using System.Globalization;
using System.Windows;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Shows a value through the application's string resource of the same key (as the status
    /// columns' captions are looked up); a value with no such resource shows as its own text.
    /// </summary>
    public class StringResourceLookupConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string key = System.Convert.ToString(value, culture);
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
