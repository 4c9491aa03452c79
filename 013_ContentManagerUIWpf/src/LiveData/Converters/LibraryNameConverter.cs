using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    /// <summary>
    /// Shows a user's content library name, or "(none)" when the user has none.
    /// </summary>
    public class LibraryNameConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var name = value as string;
            return string.IsNullOrWhiteSpace(name) ? "(none)" : name;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
