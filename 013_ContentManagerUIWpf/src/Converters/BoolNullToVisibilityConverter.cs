/*
 * Shows an element only when every bound bool in a multi-binding is true and every other bound
 * value is non-null. Otherwise the element is collapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using WpfMultiConverter = System.Windows.Data.IMultiValueConverter;
using Visibility = System.Windows.Visibility;

namespace ContentManager.UI.Wpf.Converters
{
    public class BoolNullToVisibilityConverter : WpfMultiConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            var boolValues = values.Where(v => v is bool).ToList();
            var nullValues = values.Except(boolValues);
            // Collapsed removes the element from layout instead of leaving blank space. An empty
            // values array passes both checks, so it gives Visible.
            return boolValues.All(b => (bool) b) && nullValues.All(o => o != null)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
