/*
 * Ruler user control built around a LineDisplay element. It passes LineDisplay's marker requests
 * on to its own MarkerRequested subscribers. It shows the current-position marker while the mouse
 * is over the ruler and reports size changes to LineDisplay. It also holds the fonts, brushes and
 * sizes that RulerBorder and RulerAdorner read from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.UI.Wpf.Controls;
using ContentManager.UI.Wpf.Controls.Ruler;

namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public partial class Ruler : UserControl
	{
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof (Orientation), typeof (Ruler), new FrameworkPropertyMetadata(Orientation.Horizontal));

		public static readonly DependencyProperty ZoomScaleProperty =
			DependencyProperty.Register("ZoomScale", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(1d));

		internal const double TextPosition = 2;
		internal const int TextPadding = 3;

		private const double TextFontSize = 11;

		private static readonly Brush TextColor = Brushes.Black;

		internal static readonly Brush TickColor = Brushes.LightGray;
		internal static readonly Brush BorderColor = Brushes.LightGray;
		/// <summary>
		/// The colour's RGB channels are zero and its alpha is 179, so this is black at about 70%
		/// opacity (179 / 255 ≈ 0.70).
		/// </summary>
		internal static readonly Brush HoverColor = new SolidColorBrush(new Color() {A = 179});
		internal static readonly Brush TempGuideColor = Brushes.Red;

		/// <summary>
		/// A single -90 degree rotation that all users share, for text drawn along a vertical
		/// ruler.
		/// </summary>
		internal static readonly Transform TextRotate = new RotateTransform(-90);

		/// <summary>
		/// An unbounded size for measuring elements so that they report their natural size.
		/// </summary>
		internal static readonly Size InfiniteSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

		public Ruler()
		{
			InitializeComponent();
			
			// Marker requests from LineDisplay bubble up through OnMarkerRequested, so a host such
			// as RulerAdorner only has to subscribe to the Ruler.
			LineDisplay.MarkerRequested += LineDisplay_MarkerRequested;
			MouseEnter += This_MouseEnter;
			MouseLeave += This_MouseLeave;
			SizeChanged += This_SizeChanged;
		}

		public Orientation Orientation
		{
			get { return (Orientation) GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public double ZoomScale
		{
			get { return (double)GetValue(ZoomScaleProperty); }
			set { SetValue(ZoomScaleProperty, value); }
		}

		public event EventHandler<RulerMarkerEventArgs> MarkerRequested;
		
		private void OnMarkerRequested(RulerMarkerEventArgs e)
		{
			// Raising the event with no subscribers is skipped, because calling a null delegate
			// would throw.
			if (MarkerRequested != null)
			{
				MarkerRequested(this, e);
			}
		}

		private void LineDisplay_MarkerRequested(object sender, RulerMarkerEventArgs e)
		{
			OnMarkerRequested(e);
		}

		private void This_MouseEnter(object sender, MouseEventArgs e)
		{
			LineDisplay.SetCurrentVisible(true);
		}

		private void This_MouseLeave(object sender, MouseEventArgs e)
		{
			LineDisplay.SetCurrentVisible(false);
		}

		private void This_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			LineDisplay.ParentSizeChanged();
		}

		/// <summary>
		/// A negative position hides the marker. The position is still passed on, so the marker
		/// keeps the last value that was set.
		/// </summary>
		public void ShowMarker(double position)
		{
			LineDisplay.SetCurrentVisible(position >= 0);
			LineDisplay.SetCurrentPosition(position);
		}

		public void HideMarker()
		{
			LineDisplay.SetCurrentVisible(false);
		}

		/// <summary>
		/// Builds a fresh TextBlock for each ruler label, with zero margin and padding so that
		/// TextPosition and TextPadding alone control where the label sits.
		/// </summary>
		internal static TextBlock CreateTextBlock()
		{
			return new TextBlock
			{
				FontSize = TextFontSize,
				Foreground = TextColor,
				HorizontalAlignment = HorizontalAlignment.Left,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};
		}
	}
}
