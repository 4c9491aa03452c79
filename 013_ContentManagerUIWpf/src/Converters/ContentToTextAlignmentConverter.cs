using System;
using System.Globalization;
using System.Drawing;
using System.Windows;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a System.Drawing ContentAlignment into the WPF text alignment of its column (left, center, right).
    /// </summary>
    public class ContentToTextAlignmentConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var name = ((ContentAlignment)value).ToString();
            return name.EndsWith("Left") ? TextAlignment.Left : name.EndsWith("Right") ? TextAlignment.Right : TextAlignment.Center;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
