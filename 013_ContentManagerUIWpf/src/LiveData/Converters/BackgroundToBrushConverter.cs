/*
 * Turns the first two values of a multi-binding into a TileBrush by handing them to
 * CachedImageToBrushConverter, with the second value passed as the converter parameter; nothing is
 * converted back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.LiveData.Converters
{
    public class BackgroundToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With fewer than two values, or a first value that is null or UnsetValue, the result
            // is null and no converter is created.
            if (values.Length > 1)
            {
                var value0 = Sanitize(values[0]);

                if (value0 != null)
                {
                    var value1 = Sanitize(values[1]);

                    // The `as` cast makes any result that is not a TileBrush null; for values
                    // {image, UnsetValue} the parameter passed is null.
                    return new CachedImageToBrushConverter().Convert(value0, targetType, value1, culture) as TileBrush;
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }

        private static object Sanitize(object value)
        {
            return value == default || value == DependencyProperty.UnsetValue ? default : value;
        }
    }
}
