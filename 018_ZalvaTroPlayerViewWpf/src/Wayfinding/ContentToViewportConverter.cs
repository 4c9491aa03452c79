using System;
using System.Windows.Data;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <since>6.3.0</since>
	/// <seealso cref="IMultiValueConverter"/>
	internal class ContentToViewportConverter : IMultiValueConverter
	{
		#region Static singleton

		private static ContentToViewportConverter _instance;

		private ContentToViewportConverter()
		{
			
		}

		/// <since>6.3.0</since>
		public static ContentToViewportConverter Instance
		{
			get
			{
				// The instance is created lazily without a lock, so first use from two threads
				// could create two instances.
				if (_instance == null)
				{
					_instance = new ContentToViewportConverter();
				}
			
				return _instance;
			}
		}

		#endregion

		#region Static

		/// <summary>
		/// mathemathic algorithm to calculate the real position of a virtual content point, in dependency of current scale factor (and offset) of a viexports
		/// </summary>
		/// <param name="contentValue"></param>
		/// <param name="offset"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		/// <since>6.3.0</since>
		public static double Convert(double contentValue, double offset, double scale)
		{
			// Offset is added before scaling, so it is in content units, not screen pixels.
			// Example: content 10, offset 5, scale 2 gives (10 + 5) * 2 = 30.
			return (contentValue  + offset) * scale;
		}

		#endregion
		
		#region IMultiValueConverter Members

		/// <summary>
		/// 1» Value of content (e.g. PointOnClick)
		/// 2» Offset of content (e.g. Offsetx or OffsetY of HeightMap)
		/// 3» Scaling of content
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The three values are unboxed straight to double, so each binding must deliver a
			// double in the order content, offset, scale; a missing entry or another type throws.
			double content = (double)values[0];
			double offset = (double)values[1];
			double scale = (double)values[2];

			return Convert(content, offset, scale);
		}
		

		///
		/// This method is not supported
		///
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
