/*
 * Turns an orientation value into Visible when it equals the configured Orientation property, and
 * into Collapsed otherwise. It only converts one way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public class OrientationToVisibilityConverter : IValueConverter
	{
		public Orientation Orientation { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value, or a value of another type, is never equal to the configured
			// orientation, so it yields Collapsed.
			return value != null && value.Equals(Orientation) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
