/*
 * Two-way converter between numbers and text: numbers display through ToString, and text is parsed
 * back to int, double or decimal, chosen by the binding's target type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Converters
{
  public class NumberToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value?.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Empty or whitespace text, or a non-string value, becomes null.
      if(string.IsNullOrWhiteSpace(value as string))
        return null;

      if( (targetType == typeof(int?)) ||
          (targetType == typeof(int)) )
      {
        // TryParse here uses the thread's current culture, not the culture argument.
        if(int.TryParse(value.ToString(), out int number))
          return number;
      }

      if( (targetType == typeof(double?)) ||
          (targetType == typeof(double)) )
      {
        if(double.TryParse(value.ToString(), out double number))
          return number;
      }

      if( (targetType == typeof(decimal?)) ||
          (targetType == typeof(decimal)) )
      {
        if(decimal.TryParse(value.ToString(), out decimal number))
          return number;
      }

      // Unparsable text or any other target type gives UnsetValue; for example "12a" bound to int
      // ends here.
      return DependencyProperty.UnsetValue;
    }
  }
}
