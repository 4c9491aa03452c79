using System;
using System.Globalization;
using System.Windows.Media;
using ZalvaTro.UtilWpf.ViewModels;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a System.Drawing colour into a WPF brush of the same colour.
    /// </summary>
    public class GdiColorToBrushConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color color)
            {
                var brush = new SolidColorBrush(ColorUtil.Convert(color));
                brush.Freeze();
                return brush;
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
