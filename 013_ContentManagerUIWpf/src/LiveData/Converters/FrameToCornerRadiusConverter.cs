using System;
using System.Globalization;
using System.Windows;
using ContentManager.DataModel;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    /// <summary>
    /// Rounds a field frame's corners by its shape: a circle frame fully, a rectangle frame a little, a square frame or none not at all.
    /// </summary>
    public class FrameToCornerRadiusConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case CircleLabelFrame _:
                    return new CornerRadius(1000);
                case RectangleLabelFrame _:
                    return new CornerRadius(8);
                default:
                    return new CornerRadius(0);
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
