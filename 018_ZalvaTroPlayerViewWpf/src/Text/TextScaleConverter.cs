/*
 * Computes a uniform scale factor that shrinks text to fit its container's height, both as a
 * static helper and as a three-value WPF multi-binding converter. It never enlarges text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.DataModel;
namespace ZalvaTro.PlayerViewWpf.Text;

internal class TextScaleConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Values must arrive as size behavior, text height and container height; wrong types fail
        // in the casts below.
        if (values.Length != 3)
        {
            throw new ArgumentException("TextScaleConverter: Expected auto-size (bool), text height (double), and container height (double).");
        }

        var autoSize = (TextSizeBehavior) values[0];
        var textHeight = (double) values[1];
        var containerHeight = (double) values[2];

        return Convert(autoSize, textHeight, containerHeight);
    }

    public static double Convert(TextSizeBehavior sizeBehavior, double textHeight, double containerHeight)
    {
        // Resize text to fit container (decrease only when auto-size enabled)
        if (sizeBehavior == TextSizeBehavior.AutoSize
            && !(double.IsInfinity(textHeight) || double.IsNaN(textHeight))
            && !(double.IsInfinity(containerHeight) || double.IsNaN(containerHeight))
            && textHeight > 0
            && textHeight > containerHeight)
        {
            // For example, AutoSize with text height 120 and container height 60 gives 0.5.
            // Infinite, NaN or zero heights, and any behavior other than AutoSize, give 1.0.
            return containerHeight / textHeight;
        }

        return 1.0;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
