/*
 * Scales lengths for zoom: the multi-binding converter enlarges a length when zooming out by
 * dividing by scales between 0 and 1, while Adjust shrinks a length only for scales above 1.
 */
using ZalvaTro.Base;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Controls.Ruler;

public class ScaledLengthConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        double length = (double) values[0];
        double scale = (double) values[1];

        // At scale 0.5 a length of 400 becomes 800. Both values must be boxed doubles, or the
        // casts throw.
        return scale > 0 && scale < 1 ? length / scale : length;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static double Adjust(double length, double scale)
    {
        return DoubleUtil.GreaterThan(scale, 1) ? length / scale : length;
    }
}
