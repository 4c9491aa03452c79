using System;
using System.Globalization;
using System.Windows.Media;
using ZalvaTro.UtilWpf.ViewModels;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    /// <summary>
    /// Turns a System.Drawing colour into an opaque brush of its inverse, so text in that colour stays readable on it.
    /// </summary>
    public class GdiColorToInverseBrushConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color color)
            {
                var inverse = ColorUtil.Inverse(ColorUtil.Convert(color));
                inverse.A = 255;
                var brush = new SolidColorBrush(inverse);
                brush.Freeze();
                return brush;
            }
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
