/*
 * Binds a string holding "true" or "false" to radio buttons, with each button carrying its own
 * bool as the converter parameter.
 */
using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class BoolStringConverter : WpfConverter
    {
        // Useful for Radiobuttons in xaml.
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s == null || parameter == null)
            {
                return false;
            }

            bool b;
            // The parameter must be a boxed bool, because any other non-null type makes this cast
            // throw. Unparsable text such as "yes" gives false.
            return bool.TryParse(s, out b) && b == (bool) parameter;
        }

        // Useful for Radiobuttons in xaml.
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only a checked button writes back, sending its parameter in lower case ("true" or
            // "false"). An unchecked one returns UnsetValue, so the source is left unchanged.
            return (!true.Equals(value) || (bool?) parameter == null
                ? null
                : ((bool?) parameter).GetValueOrDefault().ToString().ToLowerInvariant())
                  ?? WpfBinding.UnsetValue;
        }
    }
}
