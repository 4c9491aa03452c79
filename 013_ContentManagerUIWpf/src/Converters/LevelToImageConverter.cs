/*
 * One-way converter that picks a gray icon path from the runtime type of the bound object, Company
 * or Location.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.DataModel;

namespace ContentManager.UI.Wpf.Converters
{
  public class LevelToImageConverter : IValueConverter
  {
    private const string CompanyImage= @"/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-network-gray.png";
    private const string LocationImage= @"/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-location-gray.png";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Type patterns also match subclasses; anything else, including null, yields null.
      switch(value)
      {
        case Company _: return CompanyImage;
        case Location _: return LocationImage;
        default: return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
