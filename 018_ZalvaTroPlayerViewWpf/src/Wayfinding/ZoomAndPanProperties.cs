/*
 * Lets callers turn actual map coordinates into viewport points and learn when the zoom-and-pan
 * control's content transform changes. The constructor subscribes to the control's scale change
 * and to both of its offset change events. Each handler raises ContentTransformPropertyChanged
 * with empty args, so listeners handle one event for any of the three. The static helpers take the
 * control and the player as arguments, while the instance overload passes the pair stored at
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Signage.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Helper type for P/Z/FA callers to act on vector/ZAP objects.
	/// </summary>
	internal class ZoomAndPanProperties
	{
		private readonly ZoomAndPan.ZoomAndPanControl _zoomAndPanControl;
		private readonly MapPlayer _mapPlayer;

		public ZoomAndPanProperties(ZoomAndPan.ZoomAndPanControl zapControl, MapPlayer mapPlayer)
		{
			if (zapControl == null)
			{
				throw new ArgumentNullException(nameof(zapControl));
			}

			if (mapPlayer == null)
			{
				throw new ArgumentNullException(nameof(mapPlayer));
			}

			_zoomAndPanControl = zapControl;
			_mapPlayer = mapPlayer;

			_zoomAndPanControl.ContentScaleChanged += ZoomAndPanControl_ContentScaleChanged;
			_zoomAndPanControl.ContentOffsetXChanged += ZoomAndPanControl_ContentOffsetXChanged;
			_zoomAndPanControl.ContentOffsetYChanged += ZoomAndPanControl_ContentOffsetYChanged;
		}

		private void ZoomAndPanControl_ContentScaleChanged(object sender, EventArgs e)
		{
			OnContentTransformPropertyChanged(EventArgs.Empty);
		}

		private void ZoomAndPanControl_ContentOffsetXChanged(object sender, EventArgs e)
		{
			OnContentTransformPropertyChanged(EventArgs.Empty);
		}

		private void ZoomAndPanControl_ContentOffsetYChanged(object sender, EventArgs e)
		{
			OnContentTransformPropertyChanged(EventArgs.Empty);
		}

		public event EventHandler ContentTransformPropertyChanged;

		protected virtual void OnContentTransformPropertyChanged(EventArgs e)
		{
			ContentTransformPropertyChanged?.Invoke(this, e);
		}

		public static TransformGroup CreateContentTransform(ZoomAndPan.ZoomAndPanControl zapControl)
		{
			var transformGroup = new TransformGroup();
			// The offset transform is added before the scale transform, so a point is translated
			// first and then scaled. Swapping the order would scale the offset as well.
			transformGroup.Children.Add(zapControl.ContentOffsetTransform);
			transformGroup.Children.Add(zapControl.ContentScaleTransform);

			return transformGroup;
		}

		public Point ActualToViewport(double actualX, double actualY, int floorIndex)
		{
			return ActualToViewport(actualX, actualY, floorIndex, _zoomAndPanControl, _mapPlayer);
		}

		public static Point ActualToViewport(double actualX, double actualY, int floorIndex,
			ZoomAndPan.ZoomAndPanControl zapControl, MapPlayer player)
		{
			// Only the translation part of the offset matrix is read here. The content scale is
			// passed separately, and floorIndex picks which of the player's coordinate systems the
			// converter uses.
			var contentOffset = zapControl.ContentOffsetTransform.Value;
			var point = new Point(contentOffset.OffsetX, contentOffset.OffsetY);
			var point1 = new Point(actualX, actualY);

			return ActualToViewportConverter.Convert(point1, player.CoordinateSystems[floorIndex], point, zapControl.ContentScale);
		}
	}
}
