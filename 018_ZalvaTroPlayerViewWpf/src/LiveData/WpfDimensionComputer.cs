/*
 * Maps the live data scroll orientation onto WPF properties so layout code can work along one axis
 * without checking orientation itself. Horizontal scrolling uses Canvas.Left for the boundary and
 * the Width family for extents. Any other orientation uses Canvas.Top and the Height family. The
 * transverse boundary is always the other Canvas coordinate.
 */
using System.Windows;
using System.Windows.Controls;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	/// <summary>
	/// Provide abstract dimensions and boundaries within a Wpf coordinate system.
	/// </summary>
	internal class WpfDimensionComputer : DimensionComputer
	{
		//*********************************************************************
		//
		// Constructor
		//
		//*********************************************************************
		#region Constructor

		public WpfDimensionComputer(BandLayoutOrientation scrollOrientation)
			: base(scrollOrientation)
		{
		}

		#endregion

		#region Boundary

		/// <summary>
		/// Gets a DependencyProperty that represents the axis-directional scroll boundary of a DependencyObject.
		/// </summary>
		public DependencyProperty BoundaryProperty
		{
			get 
			{
				// Any orientation other than Horizontal falls through to the vertical properties.
				if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
					return Canvas.LeftProperty;
				return Canvas.TopProperty;
			}
		}

		/// <summary>
		/// The Canvas coordinate perpendicular to scrolling: Top when scrolling horizontally, Left
		/// otherwise.
		/// </summary>
		public DependencyProperty TransverseBoundaryProperty
		{
			get
			{
				if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
					return Canvas.TopProperty;
				return Canvas.LeftProperty;
			}
		}

		/// <summary>
		/// Gets the value of the axis-directional scroll boundary of a FrameworkElement.
		/// </summary>
		public double BoundaryValue(FrameworkElement element)
		{
			// Canvas.Left and Canvas.Top default to NaN, so an element never positioned returns
			// NaN rather than zero.
			return (double)element.GetValue(this.BoundaryProperty);
		}

		#endregion

		#region Extent

		/// <summary>
		/// Holds the declared size along the scroll axis, as opposed to the size from layout.
		/// </summary>
		public DependencyProperty ExtentProperty
		{
			get 
			{
				if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
					return FrameworkElement.WidthProperty;
				return FrameworkElement.HeightProperty;
			}
		}

		public DependencyProperty MinExtentProperty
		{
			get
			{
				if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
					return FrameworkElement.MinWidthProperty;
				return FrameworkElement.MinHeightProperty;
			}
		}

		/// <summary>
		/// The dependency-property form of the value returned by ActualExtentValue.
		/// </summary>
		public DependencyProperty ActualExtentProperty
		{
			get 
			{
				if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
					return FrameworkElement.ActualWidthProperty;
				return FrameworkElement.ActualHeightProperty;
			}
		}

		/// <summary>
		/// Reflects the last layout pass, so it reads 0 until the element has been arranged.
		/// </summary>
		public double ActualExtentValue(FrameworkElement element)
		{
			if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
				return element.ActualWidth;
			return element.ActualHeight;
		}

		/// <summary>
		/// Returns the declared Width or Height, which is NaN when no explicit size was set.
		/// </summary>
		public double ExtentValue(FrameworkElement element)
		{
			if (base.ScrollOrientation == BandLayoutOrientation.Horizontal)
				return element.Width;
			return element.Height; 
		}

		#endregion
	}
}
