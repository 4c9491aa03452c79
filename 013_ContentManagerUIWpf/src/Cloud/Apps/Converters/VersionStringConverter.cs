/*
 * Prefixes a value with "Version ", using the Unpublished label when the value is null, whitespace
 * or not a string; for example "1.2" becomes "Version 1.2" and "" becomes "Version Unpublished".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Cloud.Apps.Converters;

public class VersionStringConverter : IValueConverter
{
    public static readonly string LabelUnpublished = "Unpublished";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return "Version " + (!string.IsNullOrWhiteSpace(value as string) ? value : LabelUnpublished);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
