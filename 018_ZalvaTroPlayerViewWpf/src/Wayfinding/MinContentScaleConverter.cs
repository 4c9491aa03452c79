/*
 * Computes the largest content scale at which content of the given size fits entirely inside the
 * viewport, for use as a multi-binding converter.
 */
using System;
using System.Windows.Data;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// (available viewport widths, available viewport heights, actual width, actual height) ⟷ minimum content scale
	/// </summary>
	internal class MinContentScaleConverter : IMultiValueConverter
	{
		public static double Compute(double viewportWidth, double viewportHeight, double contentActualWidth, double contentActualHeight)
		{
			var scaleX = viewportWidth / contentActualWidth;
			// A zero content size yields infinity or NaN, which falls back to scale 1. Example: an
			// 800×600 viewport and 1600×900 content give 0.5 and 0.667, so the result is 0.5.
			if (double.IsNaN(scaleX) || double.IsInfinity(scaleX))
				scaleX = 1.0;

			var scaleY = viewportHeight / contentActualHeight;
			if (double.IsNaN(scaleY) || double.IsInfinity(scaleY))
				scaleY = 1.0;

			return Math.Min(scaleX, scaleY);
		}

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Compute(
				viewportWidth: (double)values[0],
				viewportHeight: (double)values[1],
				contentActualWidth: (double)values[2],
				contentActualHeight: (double)values[3]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
