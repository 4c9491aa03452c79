/*
 * Returns Hidden for a web sign list item when four things hold: the database is cloud, the
 * channel is cloud-deployed, the sign uses item data storage, and the channel's DeploymentId
 * equals the sign's Alias ignoring case. Otherwise it returns Visible.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.WebSigns;
using System;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;
using Visibility = System.Windows.Visibility;

namespace ContentManager.UI.Wpf.Converters
{
    public class ChannelToVisibilityDeleteConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must be a WebSignListItem with a non-null Player and WebSign, or the
            // member accesses below throw. Hidden keeps the element's layout space.
            var editWebSignVm = value as WebSignListItem;
            var channel = editWebSignVm.Player;
            var webSign = editWebSignVm.WebSign;
            
            return editWebSignVm.IsCloudDatabase &&
               channel.DeploymentType == MachineDeploymentType.Cloud &&
               editWebSignVm.WebSign.DeploymentDataStorage == DeploymentDataStorage.Item && 
               string.Equals(channel.DeploymentId, webSign.Alias, StringComparison.InvariantCultureIgnoreCase) ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
