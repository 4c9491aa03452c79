/*
 * Picks a 16-pixel icon path for a channel. The input can be the channel itself or one of two view
 * models that hold it. GetChannel unwraps the input, and Convert then checks cloud deployment
 * before the machine type. Converting back is not supported.
 */
using System;
using System.Globalization;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.WebSigns;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    public class ChannelToImageConverter : WpfConverter
    {
        internal const string ChannelCloudImage = "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-channel-cloud.png";
        internal const string MachineImage = "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-machine-type-h.png";
        internal const string ChannelImage = "/ContentManager.UI.Wpf;component/Resources/cm-ico-16x16-channel.png";

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Null when the value is none of the accepted types, in which case no image is
            // returned.
            var channel = GetChannel(value);
            if (channel == null)
            {
              return null;
            }

            // This check comes first, so a cloud-deployed Machine gets the cloud icon rather than
            // the machine icon.
            if(channel.DeploymentType == MachineDeploymentType.Cloud)
            {
              return ChannelCloudImage;
            }

            // A non-cloud Machine gets the machine icon, and every other non-cloud channel gets
            // the generic channel icon.
            return channel is Machine ? MachineImage : ChannelImage;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the dialog's SelectedPlayer, the list item's Player, or the value cast to
        /// Channel. Any other type, or null, gives null.
        /// </summary>
        internal static Channel GetChannel(object value)
        {
            var createDialogVm = value as CreateWebSignDialogViewModel;
            if (createDialogVm != null)
            {
                return createDialogVm.SelectedPlayer;
            }

            var editWebSignVm = value as WebSignListItem;
            if (editWebSignVm != null)
            {
                return editWebSignVm.Player;
            }

            return value as Channel;
        }
    }
}
