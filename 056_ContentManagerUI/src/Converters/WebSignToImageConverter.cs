using System;
using System.Globalization;
using System.Windows.Data;
using ContentManager.UI.WebSigns;
namespace ContentManager.UI.Converters
{
    /// <summary>
    /// Provides an image for a web sign list item.
    /// </summary>
    public class WebSignToImageConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a WebSignListItem becomes null here, and the next line then
            // throws NullReferenceException.
            var item = value as WebSignListItem;

            // Cloud storage is checked first, so a cloud sign shows the cloud icon even when its
            // player is a Machine.
            if (item.WebSign.DeploymentDataStorage == DataModel.DeploymentDataStorage.Cloud)
                return "/ContentManager.UI;component/Resources/cm-ico-16x16-channel-cloud.png";

            else if (item.Player is DataModel.Machine)
                return "/ContentManager.UI;component/Resources/cm-ico-16x16-machine-type-h.png";

            else
                return "/ContentManager.UI;component/Resources/cm-ico-16x16-channel.png";
        }



        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion // Methods
    } // class WebSignToImageConverter

} // namespace ContentManager.UI.Converters
