/*
 * Combines a multi-binding into one bool that is true only when every bound bool is true and every
 * other bound value is non-null.
 */
using System;
using System.Globalization;
using System.Linq;
using WpfMultiConverter = System.Windows.Data.IMultiValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class BoolNullToBoolConverter : WpfMultiConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            var boolValues = values.Where(v => v is bool).ToList();
            var nullValues = values.Except(boolValues);
            // With no values both checks pass, so the result is true. {true, "x"} gives true, and
            // {true, null} gives false.
            return boolValues.All(b => (bool) b) && nullValues.All(o => o != null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
