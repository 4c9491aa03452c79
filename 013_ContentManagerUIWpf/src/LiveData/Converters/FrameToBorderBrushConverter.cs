using System;
using System.Globalization;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    /// <summary>
    /// Gives a field frame's border colour at the frame's opacity; no frame, no border.
    /// </summary>
    public class FrameToBorderBrushConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is EventListLabelFrame frame)
            {
                var brush = new SolidColorBrush(ColorUtil.Convert(frame.BorderColor)) { Opacity = frame.Opacity / 255.0 };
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
