using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalvaTro.UtilWpf.Converters
{
    /// <summary>
    /// Converts a bool to one of two given values (trueValue when true, falseValue otherwise).
    /// </summary>
    public class BoolToObjectConverter : IValueConverter
    {
        private readonly object _trueValue;
        private readonly object _falseValue;

        public BoolToObjectConverter(object trueValue, object falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? _trueValue : _falseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, _trueValue);
        }
    }
}
