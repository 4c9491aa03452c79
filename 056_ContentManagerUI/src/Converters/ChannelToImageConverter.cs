namespace ContentManager.UI.Converters
{
    using ContentManager.DataModel;
    using ContentManager.UI.WebSigns;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Provides an image to identify the type of cloud channel.
    /// </summary>
    public class ChannelToImageConverter
        : IValueConverter
    {
        /// <summary>
        /// Internal so other converters can share the same image paths.
        /// </summary>
        internal const string ChannelCloudImage = "/ContentManager.UI;component/Resources/cm-ico-16x16-channel-cloud.png";
        internal const string MachineImage = "/ContentManager.UI;component/Resources/cm-ico-16x16-machine-type-h.png";
        internal const string ChannelImage = "/ContentManager.UI;component/Resources/cm-ico-16x16-channel.png";

        /// <summary>
        /// Returns an image for the specified <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value produced by the binding source. This can be an implementation of <see cref="CreateWebSignDialogViewModel"/>, <see cref="WebSignListItem"/> or <see cref="Channel"/>.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An image resource.</returns>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            Channel channel = GetChannel( value );
            // A value GetChannel cannot resolve, such as the create dialog before a player is
            // selected, gives no image.
            if ( channel == null )
                return null;

            // The cloud check comes first, so a cloud-deployed Machine gets the cloud image.
            if ( channel.DeploymentType == MachineDeploymentType.Cloud )
                return ChannelCloudImage;

            else if ( channel is Machine )
                return MachineImage;

            return ChannelImage;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <exception cref="NotSupportedException"/>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts a dialog view model, a list item or a Channel; any other value, or one without a
        /// player, returns null.
        /// </summary>
        internal static Channel GetChannel( object value )
        {
            CreateWebSignDialogViewModel item = value as CreateWebSignDialogViewModel;
            if ( item != null )
                return item.SelectedPlayer;

            WebSignListItem webSignItem = value as WebSignListItem;
            if ( webSignItem != null )
                return webSignItem.Player;

            return value as Channel;
        }
    }
}
