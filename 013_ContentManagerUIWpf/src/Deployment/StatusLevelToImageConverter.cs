/*
 * Maps a deployment status level to the resource path of its icon. Warning, Error and Finale each
 * have their own image, and every other level shows a green check. Converting back yields
 * UnsetValue, so nothing is written back.
 */
using System;
using System.Globalization;
using ContentManager.UI.ViewModels.Deployment;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Deployment
{
    public class StatusLevelToImageConverter : WpfConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string imageFile;

            // A null value is treated as Error, so a missing status shows the error icon rather
            // than the check.
            var statusLevel = (DeploymentStatusLevel)(value ?? DeploymentStatusLevel.Error);
            switch (statusLevel)
            {
                case DeploymentStatusLevel.Warning:
                    imageFile = "/ContentManager.UI.Wpf;component/Resources/Alert.png";
                    break;
                case DeploymentStatusLevel.Error:
                    imageFile = "/ContentManager.UI.Wpf;component/Resources/Error.png";
                    break;
                case DeploymentStatusLevel.Finale:
                    imageFile = "/ContentManager.UI.Wpf;component/Resources/Trophy.png";
                    break;
                // Every level not matched above, whatever its name, shows the check icon.
                default:
                    imageFile = "/ContentManager.UI.Wpf;component/Resources/CheckGreen.png";
                    break;
            }

            return imageFile;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return WpfBinding.UnsetValue;
        }

        #endregion
    }
}
