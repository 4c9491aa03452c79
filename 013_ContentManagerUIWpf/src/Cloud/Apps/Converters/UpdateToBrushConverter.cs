/*
 * Maps a nullable bool update flag to a brush: null gives black, false gives the settable
 * MajorBrush and true gives green; converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Cloud.Apps.Converters;

public class UpdateToBrushConverter : IValueConverter
{
    public Brush MajorBrush { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The direct cast throws InvalidCastException for a bound value that is neither null nor a
        // bool.
        var update = (bool?)value;
        return update switch
        {
            null => Brushes.Black,
            false => MajorBrush,
            _ => Brushes.Green
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
