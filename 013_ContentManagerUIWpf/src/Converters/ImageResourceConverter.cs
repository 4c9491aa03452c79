/*
 * One-way converter that turns a name into a pack URI string for a PNG under Resources.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Converters
{
  public class ImageResourceConverter : IValueConverter
  {
    private const string UglyPackString= @"pack://application:,,,/ContentManager.UI.Wpf;component/Resources/";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A non-string value becomes null, so the result is the prefix plus ".png" alone.
      return UglyPackString +(value as string) +".png";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
