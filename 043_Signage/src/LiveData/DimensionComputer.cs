/*
 * Maps axis-neutral layout queries onto a band's or container's vertical or horizontal properties,
 * using the scroll orientation fixed at construction. Vertical selects Top and Height, and any
 * other orientation selects Left and Width. "Boundary" is the leading offset along the scroll
 * axis, "extent" is the size along it, and "transverse" is the cross axis.
 */
using ZalvaTro.Download.Context;

namespace Signage.LiveData
{
	public class DimensionComputer
	{
		private readonly BandLayoutOrientation _scrollOrientation;

		public BandLayoutOrientation ScrollOrientation { get { return _scrollOrientation; } }

		public DimensionComputer(BandLayoutOrientation scrollOrientation)
		{
			_scrollOrientation = scrollOrientation;
		}

		/// <summary>
		/// Reads the rendered size, unlike ExtentValue, which reads the container's assigned Height
		/// or Width.
		/// </summary>
		public double ActualExtentValue(IElement element)
		{
			return  (ScrollOrientation == BandLayoutOrientation.Vertical ? element.ActualHeight : element.ActualWidth);
		}

		public double ExtentValue(IBandContainer bandContainer)
		{
			return (ScrollOrientation == BandLayoutOrientation.Vertical ? bandContainer.Height : bandContainer.Width);
		}

		public double ExtentValue(LiveDataRect bounds)
		{
			return (ScrollOrientation == BandLayoutOrientation.Vertical ? bounds.Height : bounds.Width);
		}

		public double BoundaryValue(IBand band)
		{
			return (ScrollOrientation == BandLayoutOrientation.Vertical ? band.ViewModel.Top : band.ViewModel.Left);
		}

		public void SetBoundaryValue(IBand band, double value)
		{
			if (ScrollOrientation == BandLayoutOrientation.Vertical)
				band.ViewModel.Top = value;
			else
				band.ViewModel.Left = value;
		}

		/// <summary>
		/// Returns the offset across the scroll axis, which is the opposite of BoundaryValue.
		/// </summary>
		public double TransverseBoundaryValue(IBand band)
		{
			return (ScrollOrientation == BandLayoutOrientation.Vertical ? band.ViewModel.Left : band.ViewModel.Top);
		}

		public void SetExtentValue(IBandContainer bandContainer, double value)
		{
			if (ScrollOrientation == BandLayoutOrientation.Vertical)
				bandContainer.Height = value;
			else
				bandContainer.Width = value;
		}

		/// <summary>
		/// Compared against a proposed extent so the page never shrinks below its minimum.
		/// </summary>
		public double MinExtentValue(IBandContainer bandContainer)
		{
			return (ScrollOrientation == BandLayoutOrientation.Vertical ? bandContainer.MinHeight : bandContainer.MinWidth);
		}

		/// <summary>
		/// Removes the explicit size along the scroll axis instead of setting it to a number.
		/// </summary>
		public void ClearExtentValue(IBandContainer bandContainer)
		{
			if (ScrollOrientation == BandLayoutOrientation.Vertical)
				bandContainer.ClearHeight();
			else
				bandContainer.ClearWidth();
		}
	}
}
