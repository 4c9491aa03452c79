/*
 * Formats a DateTime with FormatString in the binding's culture, and parses edited text back in
 * that same culture.
 */
using System;
using System.Globalization;
using System.Windows;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class DateTimeConverter : WpfConverter
    {
        public DateTimeConverter()
        {
            // "G" is the general date pattern with long time.
            FormatString = "G";
        }

        public string FormatString { get; set; }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // DBNull gives null just as null does. Any other non-DateTime value throws on
            // unboxing.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            return ((DateTime)value).ToString(FormatString, culture);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string s = value as string;
            if (s == null || string.IsNullOrWhiteSpace(s))
            {
                return null;
            }

            DateTime result;
            if (!DateTime.TryParse(s, culture, DateTimeStyles.None, out result))
            {
                // Unparsable text returns UnsetValue, so the binding leaves the source unchanged.
                // Blank text instead writes null.
                return WpfBinding.UnsetValue;
            }

            return result;
        }
    }
}
