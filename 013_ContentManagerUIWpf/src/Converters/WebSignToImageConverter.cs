/*
 * One-way converter that picks an icon path for a web sign list item. Cloud storage gets the cloud
 * icon; otherwise a Machine player gets the machine icon, and any other player gets the channel
 * icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.WebSigns;

namespace ContentManager.UI.Wpf.Converters
{
  public class WebSignToImageConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var item= value as WebSignListItem;

      // Storage is checked first, so a cloud sign shows the cloud icon even when its player is a
      // Machine.
      switch(item.WebSign.DeploymentDataStorage)
      {
        case DeploymentDataStorage.Cloud:
          return "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-channel-cloud.png";

        default:
          switch(item.Player)
          {
            case Machine _:
              return "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-machine-type-h.png";
            default:
              return "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-channel.png";
          }
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
