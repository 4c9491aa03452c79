/*
 * Maps a DeploymentStatusLevel to the resource path of the icon shown beside a status row.
 * Warning, Error and Finale have their own images, and every other level falls back to the green
 * check. The conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ContentManager.UI.Deployment
{
	public class StatusLevelToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unboxing throws if the bound value is null or not a DeploymentStatusLevel.
			var level = (DeploymentStatusLevel)value;
			switch (level)
			{
				case DeploymentStatusLevel.Warning:
					return "/ContentManager.UI;component/Resources/Alert.png";
				case DeploymentStatusLevel.Error:
					return "/ContentManager.UI;component/Resources/Error.png";
				case DeploymentStatusLevel.Finale:
					return "/ContentManager.UI;component/Resources/Trophy.png";
				default:
					return "/ContentManager.UI;component/Resources/CheckGreen.png";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
