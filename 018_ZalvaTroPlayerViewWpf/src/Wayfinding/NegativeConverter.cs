/*
 * Negates a double in both directions, so each direction undoes the other. The private constructor
 * forces callers to use the single instance, which is created lazily.
 */
using System;
using System.Windows.Data;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	internal class NegativeConverter : IValueConverter
	{
		private static NegativeConverter _instance;

		NegativeConverter()
		{ }

		public static NegativeConverter Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new NegativeConverter();
				}

				return _instance;
			}
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a double throws InvalidCastException on unboxing.
			return -(double)value;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return -(double)value;
		}

		#endregion // IValueConverter Members
	}
}
