/*
 * Maps a nullable bool update flag to a label, one way only: null reads Ready, false reads Major
 * and true reads Minor.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Cloud.Apps.Converters;

public class UpdateToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any bound value other than null or a bool makes this cast throw.
        var update = (bool?)value;
        return update switch
        {
            null => "Ready",
            false => "Major",
            _ => "Minor"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
