using System;
using System.Globalization;
using System.Windows.Data;

namespace ZalvaTro.PlayerViewWpf.Bindings
{
    /// <summary>
    /// Converts a container length and a control length (in that order) into the offset that
    /// centres the control in the container; a control larger than the container gets a negative
    /// offset and overhangs both sides equally.
    /// </summary>
    internal class CenterControlInContainerConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2 || !(values[0] is double container) || !(values[1] is double control))
                return 0.0;
            return (container - control) / 2.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
