/*
 * Draws pulsing location markers, each made of concentric rings that grow from a start radius to
 * an end radius and then vanish. The constructor builds one annulus geometry per ring, and every
 * marker shares these geometries, so one animation per ring in Start drives all markers at once.
 * AddMarker records the ring drawings, with optional centred text, into a new visual parented to
 * this element; RemoveMarker, ClearMarkers and HitTestMarker work on that visual list. Start
 * staggers the ring animations so the rings stay evenly spaced, and Stop removes them; removing
 * the last marker calls Stop.
 */
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Acts as a container for multiple animated concentric rings.  Each ring
	/// is continually animated between a start radius and an end radius.
	/// </summary>
	internal class MarkerContainer : UIElement
	{
		/// <summary>
		/// Maps a ring's animated outer radius to its inner radius, so the ring's thickness changes
		/// linearly from the start thickness to the end thickness as the radius travels from start
		/// to end. Example with radii 10 to 50 and thicknesses 4 and 2: radius 30 gives fraction
		/// 0.5, thickness 3 and inner radius 27.
		/// </summary>
		private class RadiusConverter : IValueConverter
		{
			private readonly double _startRadius;
			private readonly double _endRadius;
			private readonly double _startThickness;
			private readonly double _endThickness;

			public RadiusConverter(double startRadius, double endRadius, double startThickness, double endThickness)
			{
				_startRadius = startRadius;
				_endRadius = endRadius;
				_startThickness = startThickness;
				_endThickness = endThickness;
			}

			public object Convert(object value, Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
			{
				var radiusX = (double)value;

				// Radii below the start radius, including the 0 the animation jumps to, count as
				// the start radius; the constructor keeps the end radius above the start radius,
				// so the division below never divides by zero.
				var distance = radiusX - _startRadius;
				if (distance < 0)
					distance = 0;

				var distanceFraction = distance / (_endRadius - _startRadius);

				var targetRadiusX = _startThickness + distanceFraction * (_endThickness - _startThickness);
				// At radius 0 the inner radius clamps to 0 as well, so the ring draws nothing.
				var radiusXInner = radiusX - targetRadiusX;
				if (radiusXInner < 0)
					radiusXInner = 0;

				return radiusXInner;
			}

			public object ConvertBack(object value, Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
			{
				return DependencyProperty.UnsetValue;
			}
		}

		private readonly GeometryDrawing[] _drawings;
		private readonly double _ringSpacing;
		private readonly double _startRadius;
		private readonly double _endRadius;
		private readonly double _startThickness;
		private readonly double _endThickness;
		private readonly TimeSpan _animationDuration;
		private readonly TimeSpan _intervalDuration;
		private readonly RadiusConverter _radiusConverter;
		private readonly VisualCollection _ringVisuals;
		private List<DoubleAnimation>? _animations;

		/// <param name="ringCount">Number of rings</param>
		/// <param name="ringSpacing">px spacing between rings</param>
		/// <param name="startRadius">Outer radius where animation starts</param>
		/// <param name="endRadius">Outer radius where animation ends</param>
		/// <param name="startThickness">ring thickness at start of the animation</param>
		/// <param name="endThickness">ring thickness at end of the animation.</param>
		/// <param name="animationDuration">
		/// This is the amount of time that each ring is animated between the start and end radius.
		/// The total animation will include the time to animate all rings,
		/// plus the intervalDuration.
		/// </param>
		public MarkerContainer(
			int ringCount,
			double ringSpacing,
			double startRadius,
			double endRadius,
			double startThickness,
			double endThickness,
			TimeSpan animationDuration,
			TimeSpan intervalDuration,
			System.Windows.Media.Color startColor,
			System.Windows.Media.Color endColor,
			IEnumerable<byte>? alphas)
		{
			// Arguments are clamped rather than rejected: at least one ring, non-negative sizes,
			// an end radius above the start radius (start + 1 otherwise), thicknesses no larger
			// than their radius, a 1 s default duration and a non-negative interval.
			if (ringCount <= 0)
				ringCount = 1;

			if (ringSpacing < 0)
				ringSpacing = 0;

			if (startRadius < 0)
				startRadius = 0;

			if (endRadius < 0)
				endRadius = 0;

			if (endRadius <= startRadius)
				endRadius = startRadius + 1;

			if (ringSpacing > endRadius)
				ringSpacing = endRadius;

			if (startThickness < 0)
				startThickness = 0;

			if (startThickness > startRadius)
				startThickness = startRadius;

			if (endThickness < 0)
				endThickness = 0;

			if (endThickness > endRadius)
				endThickness = endRadius;

			if (animationDuration <= TimeSpan.Zero)
				animationDuration = TimeSpan.FromSeconds(1);

			if (intervalDuration < TimeSpan.Zero)
				intervalDuration = TimeSpan.Zero;

			_ringSpacing = ringSpacing;
			_startRadius = startRadius;
			_endRadius = endRadius;
			_startThickness = startThickness;
			_endThickness = endThickness;
			_animationDuration = animationDuration;
			_intervalDuration = intervalDuration;
			_radiusConverter = new RadiusConverter(_startRadius, _endRadius, _startThickness, _endThickness);

			RadialGradientBrush fillBrush;
			// With no alpha list, or a list with one entry, the gradient runs straight from the
			// start colour to the end colour. Otherwise each alpha gets one evenly spaced stop, so
			// three alphas give stops at 0, 0.5 and 1, with alpha taken from the list and RGB
			// interpolated between the two colours.
			if (alphas == null || alphas.Count() <= 1)
				fillBrush = new RadialGradientBrush(startColor, endColor);
			else
			{
				var gradientStops = new GradientStopCollection(alphas.Count());
				// Temporary implementation does RGB linear interpolation, not based on HSV/HSL.
				var rDiff = endColor.R - startColor.R;
				var gDiff = endColor.G - startColor.G;
				var bDiff = endColor.B - startColor.B;
				for (var i = 0; i < alphas.Count(); ++i)
				{
					var offset = (double)i / (double)(alphas.Count() - 1);
					var colorR = InterpolatedComponent(startColor.R, offset, rDiff);
					var colorG = InterpolatedComponent(startColor.G, offset, gDiff);
					var colorB = InterpolatedComponent(startColor.B, offset, bDiff);
					var color = System.Windows.Media.Color.FromArgb(alphas.ElementAt(i), colorR, colorG, colorB);
					gradientStops.Add(new GradientStop(color, offset));
				}
				fillBrush = new RadialGradientBrush(gradientStops);
			}
			// Absolute mapping centred on the origin, with a radius equal to the end radius, makes
			// the gradient a fixed pixel field, so a ring's colour depends on how far out it
			// currently is. Freezing the brush lets every ring drawing share it.
			fillBrush.Center = new Point(0, 0);
			fillBrush.GradientOrigin = new Point(0.0f, 0.0f);
			fillBrush.MappingMode = BrushMappingMode.Absolute;
			fillBrush.RadiusX = _endRadius;
			fillBrush.RadiusY = _endRadius;
			fillBrush.Freeze();

			// A transparent pen of zero width leaves only the fill visible.
			var strokePen = new Pen(Brushes.Transparent, 0.0f);

			_drawings = new GeometryDrawing[ringCount];
			for (var i = 0; i < _drawings.Length; ++i)
			{
				var outterEllipse = new EllipseGeometry
				{
					Center = new Point(0, 0)
				};
				// Binding RadiusY to the ellipse's own RadiusX keeps it circular while only
				// RadiusX is animated. The inner ellipse follows the outer one through the
				// converter and stays circular the same way.
				BindingOperations.SetBinding(outterEllipse,
					EllipseGeometry.RadiusYProperty,
					new Binding
					{
						Source = outterEllipse,
						Path = new PropertyPath(EllipseGeometry.RadiusXProperty)
					});

				var innerEllipse = new EllipseGeometry
				{
					Center = new Point(0, 0)
				};
				BindingOperations.SetBinding(innerEllipse,
					EllipseGeometry.RadiusXProperty,
					new Binding
					{
						Source = outterEllipse,
						Path = new PropertyPath(EllipseGeometry.RadiusXProperty),
						Converter = _radiusConverter
					});
				BindingOperations.SetBinding(innerEllipse,
					EllipseGeometry.RadiusYProperty,
					new Binding
					{
						Source = innerEllipse,
						Path = new PropertyPath(EllipseGeometry.RadiusXProperty),
					});

				// Excluding the inner ellipse from the outer one leaves an annulus, which is the
				// visible ring.
				_drawings[i] = new GeometryDrawing(fillBrush, strokePen,
					new CombinedGeometry(GeometryCombineMode.Exclude, outterEllipse, innerEllipse));
			}

			_ringVisuals = new VisualCollection(this);
		}

		/// <summary>
		/// Adds a fraction of the signed difference, truncating toward zero. For example, a start
		/// of 200, a difference of -100 and a fraction of 0.5 give 150.
		/// </summary>
		private static byte InterpolatedComponent(byte component, double frac, int diff)
		{
			int temp = component + (int)(frac * diff);
			// This shouldn't happen with lerp. In any case, [0, 255] is the range.
			if (temp < 0) temp = 0;
			else if (temp > 255) temp = 255;

			return (byte)temp;
		}

		/// <summary>
		/// Create a DrawingVisual to represent a marker.
		/// </summary>
		public ContainerVisual AddMarker()
		{
			return AddMarker(null);
		}

		/// <summary>
		/// The rings and the text are drawn around the visual's origin, which is the point
		/// HitTestMarker measures from. Because the ring drawings are shared, every marker shows
		/// the same animation. Adding a marker does not call Start.
		/// </summary>
		public ContainerVisual AddMarker(FormattedText? ft)
		{
			var dv = new DrawingVisual();

			using (var dc = dv.RenderOpen())
			{
				// Draw Rings
				foreach (var drawing in _drawings)
					dc.DrawDrawing(drawing);

				if (ft != null)
					dc.DrawText(ft, new Point(-ft.Width / 2, -ft.Height / 2));
			}

			var cVisual = new ContainerVisual();
			cVisual.Children.Add(dv);

			// Now add this collection of visuals to the visual collection,
			// VisualCollection contains the individual markers as ContainerVisuals.
			_ringVisuals.Add(cVisual);

			return cVisual;
		}

		/// <summary>
		/// Null is ignored. Removing the last marker stops the animation, and a later AddMarker
		/// does not restart it.
		/// </summary>
		public void RemoveMarker(ContainerVisual? marker)
		{
			if (marker == null)
				return;

			_ringVisuals.Remove(marker);

			// Animation needs to shut down if there are no
			// markers to animate
			if (_ringVisuals.Count == 0)
				Stop();
		}

		public void ClearMarkers()
		{
			// Stop animations and reset visual collection
			Stop();
			_ringVisuals.Clear();
		}

		/// <param name="hitPoint">in this element's coordinate system</param>
		public void HitTestMarker(HitTestResultCallback resultCallback, Point hitPoint)
		{
			HitTestMarker(resultCallback, hitPoint, _endRadius);
		}

		/// <summary>
		/// Checks markers newest first, because later children are drawn on top. The point is
		/// mapped through screen coordinates into each container, and its squared distance from the
		/// container origin is compared with the squared radius. A callback that returns Stop ends
		/// the scan. PointToScreen needs this element to be connected to a presentation source.
		/// </summary>
		public void HitTestMarker(HitTestResultCallback resultCallback, Point hitPoint, double radius)
		{
			var squaredRadius = radius * radius;
			var screenHitPoint = PointToScreen(hitPoint);
			for (var markerIndex = _ringVisuals.Count - 1; markerIndex >= 0; --markerIndex)
			{
				var container = (ContainerVisual)_ringVisuals[markerIndex];

				var containerRelativePoint = container.PointFromScreen(screenHitPoint);
				var rSqu = containerRelativePoint.X * containerRelativePoint.X
						 + containerRelativePoint.Y * containerRelativePoint.Y;
				if (rSqu < squaredRadius)
				{
					var result = new PointHitTestResult(container, containerRelativePoint);
					if (resultCallback(result) == HitTestResultBehavior.Stop)
						break;
				}
			}
		}

		public void Start()
		{
			// Does nothing while already running. The constructor guarantees at least one ring, so
			// the other checks never trip after construction.
			if (_animations != null || _drawings == null || _drawings.Length == 0)
				return;

			_animations = new List<DoubleAnimation>(_drawings.Length);

			// Ring spacing is expressed as a fraction of the radius travel. Growth time and
			// stagger are both scaled so the last ring reaches the end radius exactly when the
			// animation duration elapses. Example: three rings, spacing 10, radii 10 to 50 and 1.5
			// s give a fraction of 0.25 and a scale of 2/3. Each ring then grows for 1 s and
			// starts 0.25 s after the previous one, which keeps the rings 10 px apart.
			var dRadiusScaled = _ringSpacing / (_endRadius - _startRadius);
			var scale = 1.0 / ((_drawings.Length - 1) * dRadiusScaled + 1.0);
			var scaledIntervalFraction = dRadiusScaled * scale;
			var scaledAnimationDuration = TimeUtil.TimeSpanMultiply(_animationDuration, scale);
			var scaledInterval = TimeUtil.TimeSpanMultiply(_animationDuration, scaledIntervalFraction);

			// Stagger the ring animations to begin at specified intervals
			var startTime = TimeSpan.Zero;
			foreach (var drawing in _drawings)
			{
				// Every ring repeats with a period of the animation duration plus the interval, so
				// the BeginTime offsets persist across repeats.
				var animation = new DoubleAnimationUsingKeyFrames
				{
					Duration = _animationDuration + _intervalDuration,
					AutoReverse = false,
					BeginTime = startTime,
					RepeatBehavior = RepeatBehavior.Forever
				};
				// Each cycle jumps to the start radius, grows linearly to the end radius, and then
				// drops to 0, where the converter leaves an empty ring until the period ends.
				animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(_startRadius, KeyTime.FromTimeSpan(TimeSpan.Zero)));
				animation.KeyFrames.Add(new LinearDoubleKeyFrame(_endRadius, KeyTime.FromTimeSpan(scaledAnimationDuration)));
				animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0f, KeyTime.FromTimeSpan(scaledAnimationDuration)));

				((CombinedGeometry)drawing.Geometry).Geometry1
					.BeginAnimation(EllipseGeometry.RadiusXProperty, animation);

				startTime += scaledInterval;
			}
		}

		/// <summary>
		/// True between Start and the next Stop, tracked by _animations being non-null.
		/// </summary>
		public bool IsAnimating
		{
			get { return _animations != null; }
		}

		/// <summary>
		/// Removing the animation from each outer ellipse returns its radius to the base value, and
		/// the inner radii follow through their bindings.
		/// </summary>
		public void Stop()
		{
			if (_animations != null)
			{
				foreach (var drawing in _drawings)
				{
					((CombinedGeometry)drawing.Geometry).Geometry1
						.BeginAnimation(EllipseGeometry.RadiusXProperty, null);
				}

				_animations.Clear();
				_animations = null;
			}
		}

		protected override int VisualChildrenCount
		{
			get { return _ringVisuals.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return _ringVisuals[index];
		}
	}
}
