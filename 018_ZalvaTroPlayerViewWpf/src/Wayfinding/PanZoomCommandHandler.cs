/*
 * Carries out pan and zoom commands on a zoom-and-pan control for one floor. Execute stores the
 * command, which the private helpers then read, applies its animation settings and dispatches on
 * its action. Each action's helper chooses between the animated and the immediate control call.
 * Point-based commands convert their coordinates to device coordinates through the coordinate
 * system, while breadcrumb actions take their point from the route. Helpers report Success,
 * FloorMismatch when the command targets another floor, or Failure when no breadcrumb is found.
 */
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Signage.Wayfinding;
using System;
using System.Windows;
using ZoomAndPan;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	internal class PanZoomCommandHandler
	{
		/// <summary>
		/// Used when an animated command carries no positive duration of its own.
		/// </summary>
		public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromSeconds(0.6);

		public PanZoomCommandHandler(
			ZoomAndPanControl zoomAndPanControl,
			CoordinateSystem? coordSystem,
			int floorIndex,
			RouteContainer? routeContainer)
		{
			_zoomAndPanControl = zoomAndPanControl;
			_coordinateSystem = coordSystem;
			_floorIndex = floorIndex;
			_routeContainer = routeContainer;
		}

		/// <summary>
		/// These and the other helpers dereference _command, so they are valid only after Execute
		/// has set it.
		/// </summary>
		private bool IsAnimated { get { return _command!.IsAnimated; } }
		private PanZoomCommandAction Action { get { return _command!.Action; } }

		/// <summary>
		/// Each call replaces the stored command, so one handler can run many commands in turn.
		/// ScaleToFit, ZoomBy and ZoomTo ignore the floor and return Success, and an unknown action
		/// throws ArgumentException.
		/// </summary>
		public PanZoomCommandHandlerResult Execute(PanZoomCommand command)
		{
			if (command == null) { throw new ArgumentNullException(nameof(command)); }

			_command = command;
			this.UpdateZoomAndPanControlAnimationProperties();

			switch (this.Action)
			{
				case PanZoomCommandAction.ScaleToFit:
					ScaleToFit();
					return PanZoomCommandHandlerResult.Success;

				case PanZoomCommandAction.PanTo:
					return PanTo();

				case PanZoomCommandAction.PanToBreadcrumb:
					return PanToBreadcrumb();

				case PanZoomCommandAction.ZoomAboutPoint:
					return ZoomAboutPoint();

				case PanZoomCommandAction.ZoomBy:
					ZoomBy();
					return PanZoomCommandHandlerResult.Success;

				case PanZoomCommandAction.ZoomTo:
					ZoomTo();
					return PanZoomCommandHandlerResult.Success;

				case PanZoomCommandAction.ZoomToPoint:
					return ZoomToPoint();

				case PanZoomCommandAction.ZoomToBreadcrumb:
					return ZoomToBreadcrumb();

				case PanZoomCommandAction.ZoomToRect:
					return ZoomToRect();

				default:
					throw new ArgumentException("Unknown command pan/zoom action: " + command.Action.ToString());
			}
		}

		private void UpdateZoomAndPanControlAnimationProperties()
		{
			// A command that is not animated leaves the control's previous duration and easing in
			// place. The control takes the duration in seconds, so the 0.6 s default becomes 0.6.
			if (this.IsAnimated)
			{
				var animationDuration = _command!.AnimationDuration > TimeSpan.Zero
					? _command.AnimationDuration
					: this.AnimationDuration;

				_zoomAndPanControl!.AnimationDuration = animationDuration.TotalSeconds;
				MapPlayerView.UpdateEasingFunction(_zoomAndPanControl, _command.EasingMode);
			}
		}

		private bool FloorMatches
		{
			get
			{
				// A negative floor index on either side acts as a wildcard, so a command without a
				// floor, or a handler without one, always matches.
				return
					_command!.FloorIndex < 0
					|| _floorIndex < 0
					|| _command.FloorIndex == _floorIndex;
			}
		}

		private void ScaleToFit()
		{
			if (this.IsAnimated)
				_zoomAndPanControl!.AnimatedScaleToFit();
			else
				_zoomAndPanControl!.ScaleToFit();
		}

		private PanZoomCommandHandlerResult PanTo()
		{
			if (this.FloorMatches)
			{
				var contentLocation = this.PanZoomCommandPointToDevice;
				this.PanTo(contentLocation);
				return PanZoomCommandHandlerResult.Success;
			}
			else
				return PanZoomCommandHandlerResult.FloorMismatch;
		}

		private void PanTo(Point contentLocation)
		{
			if (this.IsAnimated)
				_zoomAndPanControl!.AnimatedSnapTo(contentLocation);
			else
				_zoomAndPanControl!.SnapTo(contentLocation);
		}

		private PanZoomCommandHandlerResult PanToBreadcrumb()
		{
			// Breadcrumb actions skip the floor check and take their point from the route rather
			// than from the command's coordinates.
			if (!TryGetBreadcrumb(out var breadcrumb))
				return PanZoomCommandHandlerResult.Failure;

			var centerOnContent = _routeContainer!.ActualToDevice(breadcrumb!);
			PanTo(centerOnContent);
			return PanZoomCommandHandlerResult.Success;
		}

		/// <summary>
		/// Logs the reason and fails when no route is shown, the command has no breadcrumb index,
		/// or the route has no breadcrumb at that index. The out value is non-null only on success.
		/// </summary>
		private bool TryGetBreadcrumb(out RoutePointFeatureSet? breadcrumb)
		{
			breadcrumb = null;

			if (_routeContainer == null)
			{
				Logging.Logger.ErrorFormat("PanZoomCommandHandler: breadcrumb requested for action {0} but no route was showing.",
					this.Action);
				return false;
			}

			if (_command!.BreadcrumbIndex == null)
			{
				Logging.Logger.ErrorFormat("PanZoomCommandHandler: breadcrumb requested for action {0} but no breadcrumb index was given.",
					this.Action);
				return false;
			}

			var index = _command.BreadcrumbIndex.Value;
			breadcrumb = _routeContainer.BreadcrumbByIndex(index);
			if (breadcrumb == null)
			{
				Logging.Logger.ErrorFormat("PanZoomCommandHandler: Requested breadcrumb index {0} for action {1} yielded no breadcrumb.",
					index, this.Action);
				return false;
			}

			return true;
		}

		private PanZoomCommandHandlerResult ZoomAboutPoint()
		{
			if (this.FloorMatches)
			{
				var contentLocation = this.PanZoomCommandPointToDevice;
				this.ZoomAboutPoint(_command!.ContentScaleOrFactor, contentLocation);
				return PanZoomCommandHandlerResult.Success;
			}
			else
				return PanZoomCommandHandlerResult.FloorMismatch;
		}

		private void ZoomAboutPoint(double contentScale, Point contentLocation)
		{
			if (this.IsAnimated)
				_zoomAndPanControl!.AnimatedZoomAboutPoint(contentScale, contentLocation);
			else
				_zoomAndPanControl!.ZoomAboutPoint(contentScale, contentLocation);
		}

		private void ZoomBy()
		{
			// The factor multiplies the current scale, so a scale of 2 with a factor of 1.5 gives
			// 3.
			var contentScale = _zoomAndPanControl!.ContentScale * _command!.ContentScaleOrFactor;
			if (this.IsAnimated)
				_zoomAndPanControl.AnimatedZoomTo(contentScale);
			else
				_zoomAndPanControl.ZoomTo(contentScale);
		}

		private void ZoomTo()
		{
			if (this.IsAnimated)
				_zoomAndPanControl!.AnimatedZoomTo(_command!.ContentScaleOrFactor);
			else
				_zoomAndPanControl!.ZoomTo(_command!.ContentScaleOrFactor);
		}

		private PanZoomCommandHandlerResult ZoomToPoint()
		{
			if (this.FloorMatches)
			{
				this.ZoomToPoint(this.PanZoomCommandPointToDevice, _command!.ContentScaleOrFactor);
				return PanZoomCommandHandlerResult.Success;
			}
			else
				return PanZoomCommandHandlerResult.FloorMismatch;
		}

		/// <summary>
		/// Builds the content rectangle that fills the viewport at the requested scale, centred on
		/// the point. Example: a 1000×500 viewport at scale 2 gives a 500×250 rectangle, so point
		/// (300, 200) gives a rectangle at (50, 75).
		/// </summary>
		private void ZoomToPoint(Point contentLocation, double contentScale)
		{
			var width = _zoomAndPanControl!.ViewportWidth / contentScale;
			var height = _zoomAndPanControl.ViewportHeight / contentScale;

			var x = contentLocation.X - width / 2;
			var y = contentLocation.Y - height / 2;
			this.ZoomToRect(new Rect(x, y, width, height));
		}

		private PanZoomCommandHandlerResult ZoomToBreadcrumb()
		{
			if (!TryGetBreadcrumb(out var breadcrumb))
				return PanZoomCommandHandlerResult.Failure;

			var contentLocation = _routeContainer!.ActualToDevice(breadcrumb!);
			this.ZoomToPoint(contentLocation, _command!.ContentScaleOrFactor);
			return PanZoomCommandHandlerResult.Success;
		}

		private PanZoomCommandHandlerResult ZoomToRect()
		{
			if (this.FloorMatches)
			{
				ZoomToRect(this.PanZoomCommandRectToDevice);
				return PanZoomCommandHandlerResult.Success;
			}
			else
				return PanZoomCommandHandlerResult.FloorMismatch;
		}

		/// <summary>
		/// Animated zooms go through the near-1 check below, while immediate zooms call the control
		/// directly.
		/// </summary>
		private void ZoomToRect(Rect contentRect)
		{
			if (this.IsAnimated)
				this.AnimatedZoomToRect(contentRect);
			else
				_zoomAndPanControl!.ZoomTo(contentRect);
		}

		private void AnimatedZoomToRect(Rect rect)
		{
			// Each ratio compares the content extent that is currently visible with the target
			// rectangle. A minimum near 1 therefore means the rectangle already fits at the
			// current scale, and only the centre needs to move.
			var widthScale = _zoomAndPanControl!.ContentViewportWidth / rect.Width;
			var heightScale = _zoomAndPanControl.ContentViewportHeight / rect.Height;

			// To avoid a spurious zoom-out animation in this scenario:
			//		1) User is playing back a timecoded offline directions animation, controlled by
			//			pan/zoom floor React to Timecode triggers.
			//		2) The player command recipient should already be zoomed to fit, per the last triggers,
			//			but somehow is not (because of timer accuracy, floating point imprecision, or otherwise).
			//		3) As this code executes, ZoomToRect is called repeatedly with slightly different rect heights
			//			that _should_ round to the content height, so yielding a minFitScale of 1.
			//			But instead minFitScale fluctuates between 1.00000000000000022 and 1.00066666666666673
			//			from command to command, causing jittering between a toImg zoomed to fit and not-zoomed-to-fit state.
			//		4) We handle this by snapping the zoom to be exactly 1 if it is close to 1 here.
			var minFitScale = Math.Min(widthScale, heightScale);
			if (DoubleUtil.AreClose(minFitScale, 1.0))
			{
				var centerOnScreen = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
				_zoomAndPanControl.AnimatedSnapTo(centerOnScreen);
			}
			else
			{
				_zoomAndPanControl.AnimatedZoomTo(rect);
			}
		}

		/// <summary>
		/// Converts the command's X and Y from actual to device coordinates and needs a coordinate
		/// system to do so.
		/// </summary>
		private Point PanZoomCommandPointToDevice
		{
			get
			{
				_coordinateSystem!.ActualToDevice(_command!.X, _command.Y,
					out var x, out var y);
				return new Point(x, y);
			}
		}

		private Rect PanZoomCommandRectToDevice
		{
			get
			{
				var topLeft = this.PanZoomCommandPointToDevice;
				_coordinateSystem!.ActualToDevice(_command!.X2, _command.Y2,
					out var x2, out var y2);
				var bottomRight = new Point(x2, y2);
				// The Rect constructor that takes two points normalises them, so the corners may
				// come in either order.
				return new Rect(topLeft, bottomRight);
			}
		}

		private readonly ZoomAndPanControl _zoomAndPanControl;
		/// <summary>
		/// May be null only if every command this handler receives is ScaleToFit, ZoomBy, ZoomTo or
		/// a breadcrumb action, since those never convert coordinates through it.
		/// </summary>
		private readonly CoordinateSystem? _coordinateSystem;
		private readonly int _floorIndex;
		private readonly RouteContainer? _routeContainer;

		// Set during Execute().
		private PanZoomCommand? _command;
	}
}
