/*
 * One-way binding converter that builds a header label from a ChartType value; a null value yields
 * null, and converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.DataModel;

namespace ContentManager.UI.Wpf.Charts.Converters
{
    public class AxesHeaderConverter : IValueConverter
    {
        /// <summary>
        /// Pie yields for example "Pie Wedges"; every other type yields "&lt;type&gt;
        /// Axes".
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // There is no try/catch here, so a non-null value that is not a ChartType makes
                // this cast throw InvalidCastException.
                var type = (ChartType)value!;
                return $"{type} {(type == ChartType.Pie ? "Wedges" : "Axes")}";
            }

            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
