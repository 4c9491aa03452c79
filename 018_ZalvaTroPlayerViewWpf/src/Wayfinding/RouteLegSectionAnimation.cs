using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Data;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using static Logging;
using Signage.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Animate breadcrumbs drawing along a route leg section.
	/// </summary>
	internal class RouteLegSectionAnimation : Animatable
	{
		/// <summary>
		/// Owning section; every state change and point event is reported back to it, never raised
		/// on this Animatable.
		/// </summary>
		public RouteLegSection Section { get; }

		/// <param name="section">Section owning this animation.</param>
		/// <param name="timing">Duration for the whole section. Set either duration or
		/// breadcrumb speed. A zero duration is replaced by the smallest positive duration.</param>
		/// <param name="breadcrumbDelay">How long to pause the route when it meets a
		/// breadcrumb that has not explicitly stated a RoutePause. If zero, no breadcrumb
		/// will pause the fly-a-long trace even if it has no specific delay. Pre-feature
		/// maps will have a zero delay.</param>
		/// <exception cref="System.ArgumentNullException">section is null.</exception>
		public RouteLegSectionAnimation(RouteLegSection section, RouteAnimationTiming timing, TimeSpan breadcrumbDelay)
		{
			if (section == null)
			{
				throw new ArgumentNullException(nameof(section));
			}

			Section = section;

			// Only a zero Duration basis is replaced with one tick, so the section-fraction times
			// are never all zero. A speed basis passes through unchanged.
			if (timing.Basis == RouteAnimationTimingBasis.FixedTime && timing.Duration == TimeSpan.Zero)
			{
				_timing = new RouteAnimationTiming(TimeSpan.FromTicks(1));
			}
			else
			{
				_timing = timing;
			}

			_breadcrumbDelay = breadcrumbDelay;
		}
		private readonly RouteAnimationTiming _timing;
		private readonly TimeSpan _breadcrumbDelay;

		#region current state

		/// <summary>
		/// Whether this animation is still being run, has been stopped, or has completed.
		/// </summary>
		/// <value>This value changes immediately prior to
		/// <see cref="RouteLegSection.AnimationStateChanged"/> being raised.</value>
		public RouteLegSectionAnimationState CurrentState
		{
			get
			{
				return _currentState;
			}
			private set
			{
				// No need to fire AnimationStateChanged when there is no change.
				if (SetCurrentStateWithoutNotifyingSection(value))
				{
					// Fire AnimationStateChanged via RouteLeg such that RouteLeg may add or
					// remove our associated GeneralPath from its Geometry. Don't fire it on
					// this Animatable directly since clients will expect MapPlayer-supporting
					// objects to be components of MapPlayer and not animation classes.
					Section.HandleAnimationStateChanged(this);
				}
			}
		}

		/// <summary>
		/// Returns true only when the state actually changed, letting Stop update the state before
		/// removing clocks and notify afterwards.
		/// </summary>
		private bool SetCurrentStateWithoutNotifyingSection(RouteLegSectionAnimationState value)
		{
			if (_currentState == value)
			{
				return false;
			}

			_currentState = value;

			return true;
		}

		/// <summary>
		/// Whether current animation has been started and not stopped/completed.
		/// </summary>
		/// <value>True if animation is currently running or paused (by way of BreadCrumb.RoutePause).</value>
		private bool IsActive
		{
			get
			{
				var state = CurrentState;
				// Paused counts as active, so Start refuses to restart a paused animation and Stop
				// still tears it down.
				return state == RouteLegSectionAnimationState.Paused || state == RouteLegSectionAnimationState.Running;
			}
		}
		#endregion

		#region public animation control

		/// <summary>
		/// Set events on <see cref="PointEvent"/> for each (sub)section point.
		/// Run the animation.
		/// </summary>
		/// <param name="endpointLine">The end of the line protion of the <see cref="System.Windows.Shapes.Path"/>
		/// which represents the route section being drawn by fly-along animation.</param>
		/// <param name="endIndex">
		/// The index of the breadcrumb point at which we will stop drawing the line.
		/// A negative value draws through every point of the section.</param>
		/// <exception cref="System.ArgumentNullException">endpoint line is null.</exception>
		public void Start(LineSegment endpointLine, int endIndex)
		{
			if (endpointLine == null)
			{
				throw new ArgumentNullException(nameof(endpointLine));
			}

			// A second Start while running or paused is logged and ignored, leaving the existing
			// clocks and binding in place.
			if (IsActive)
			{
				Logger.Error("RouteLegSectionAnimation.Start: already running.");
				return;
			}

			// Both timelines get identical key times, one frame each per event, so the point event
			// and the endpoint location always change together.
			_pointEventAnimation = new ObjectAnimationUsingKeyFrames();
			_endpointAnimation = new PointAnimationUsingKeyFrames();
			// Completion is taken from the endpoint timeline only; its last key frame marks the
			// end of the section.
			_endpointAnimation.Completed += EndpointAnimation_Completed;
			AddKeyFrames(endIndex);

			// LineSegment could be a section of this class's GeometryPoints.
			// Instead, bind Point to our own Endpoint property.
			_endpointLine = endpointLine;

			// Point is bound to Endpoint instead of being animated directly, so RemoveClocks can
			// release the segment by clearing the binding.
			BindingOperations.SetBinding(
				endpointLine,
				LineSegment.PointProperty,
				new Binding()
				{
					Source = this,
					Path = new PropertyPath(EndpointProperty)
				});

			// Clocks are created after the key frames are added, because a clock takes its timing
			// from the timeline when it is made.
			CreateClocks();
			// Set last, so the section's state handler only runs once the clocks and binding
			// exist.
			CurrentState = RouteLegSectionAnimationState.Running;
		}

		private void CreateClocks()
		{
			var group = new ParallelTimeline();
			group.Children.Add(_pointEventAnimation);
			group.Children.Add(_endpointAnimation);

			// Both animations share one clock group, so a single controller pauses and resumes
			// them together.
			_clockGroup = group.CreateClock();
			// Children follow insertion order: index 0 is the point-event animation and index 1 is
			// the endpoint animation.
			ApplyAnimationClock(PointEventProperty, (AnimationClock)_clockGroup.Children[0]);
			ApplyAnimationClock(EndpointProperty, (AnimationClock)_clockGroup.Children[1]);
		}

		private void AddKeyFrames(int endIndex)
		{
			// First point in section is accessible. Apply no delay to it.
			var currentTime = TimeSpan.Zero;
			var startPoint = Section.StartPoint;
			AddKeyFrame(startPoint, 0, ref currentTime);

			// No need to go further if this section is just a single point.
			if (DoubleUtil.IsZero(Section.Length))
			{
				// A zero-length section still needs a second frame one tick later, or the timeline
				// would end at time zero.
				AddKeyFrame(RouteLegSectionPointEvent.CreateInstantaneous(startPoint, 0), TimeSpan.FromTicks(1));
				return;
			}

			// Emulate interior breadcrumbs.
			var sectionIndex = 0;
			var previousPoint = startPoint;

			foreach (var currentPoint in Section.SubsequentPoints)
			{
				++sectionIndex;

				// Stop processing vertices on a section which leads to an endIndex point.
				// Do not add key frames to vertices past the endIndex.
				if (endIndex >= 0 && sectionIndex > endIndex)
				{
					return;
				}

				// Apply duration to current point.
				currentTime += TimeToBreadcrumb(previousPoint, currentPoint);

				// If current point is a breadcrumb, it's eligible for a pause based on its
				// RoutePause property or a default non-zero value.
				AddKeyFrame(currentPoint, sectionIndex, ref currentTime);

				previousPoint = currentPoint;
			}
		}

		public TimeSpan TimeToBreadcrumb(RoutePointFeatureSet fromPoint, RoutePointFeatureSet toPoint)
		{
			var distanceToBreadcrumb = Section.DeviceDistance(fromPoint, toPoint);

			if (_timing.Basis == RouteAnimationTimingBasis.FixedSpeed)
			{
				// Speed basis: for example, 50 device units at 25 units per second gives 2
				// seconds. A zero speed is not guarded here.
				return TimeSpan.FromSeconds(distanceToBreadcrumb / _timing.Speed);
			}

			// Duration basis splits the section time by distance. For example, 30 of 120 units in
			// a 4-second section gives 1 second.
			var sectionFraction = distanceToBreadcrumb / Section.Length;

			return TimeUtil.TimeSpanMultiply(_timing.Duration, sectionFraction);
		}

		private void AddKeyFrame(RoutePointFeatureSet sectionPoint, int index, ref TimeSpan time)
		{
			// Points the section does not draw still get a frame, so the line passes through them,
			// but they never pause.
			if (!Section.ShouldDrawPathPoint(sectionPoint))
			{
				var key = RouteLegSectionPointEvent.CreateInstantaneous(sectionPoint, index);
				AddKeyFrame(key, time);
				return;
			}

			TimeSpan delay = BreadcrumbDelay(sectionPoint);

			// A positive delay holds the line still: an arriving frame and a departing frame at
			// the same location, separated by the delay.
			if (delay > TimeSpan.Zero)
			{
				AddKeyFrame(RouteLegSectionPointEvent.CreateArriving(sectionPoint, index), time);
				time += delay;
				AddKeyFrame(RouteLegSectionPointEvent.CreateDeparting(sectionPoint, index), time);
				return;
			}

			// A negative delay means pause until resumed. The Paused event stops the clock when it
			// fires in HandlePointEventPropertyChanged.
			var pointEvent = delay < TimeSpan.Zero ? RouteLegSectionPointEvent.CreatePaused(sectionPoint, index) :
				RouteLegSectionPointEvent.CreateInstantaneous(sectionPoint, index);

			AddKeyFrame(pointEvent, time);
		}

		private TimeSpan BreadcrumbDelay(RoutePointFeatureSet sectionPoint)
		{
			// Sections that want no breadcrumb events, such as egress links, never delay or pause.
			if (!Section.WantBreadcrumbEvents)
			{
				return TimeSpan.Zero;
			}

			// Does breadcrumb say to use a non-zero fly-a-long delay?
			const string pauseProperty = "RoutePause";
			var durationText = sectionPoint.ValueI18n(pauseProperty);

			// No: are we delaying at "default" breadcrumbs?
			if (string.IsNullOrEmpty(durationText))
			{
				// With no RoutePause of its own, the point uses the constructor default. A zero
				// default means no pause at all.
				return _breadcrumbDelay;
			}

			// Yes: use the breadcrumb's own pause duration.
			return BreadcrumbDelay(durationText);
		}

		private TimeSpan BreadcrumbDelay(string durationText)
		{
			if (PanZoomCommand.TryParseAnimationDuration(durationText, allowForever: true, out var duration))
			{
				return duration;
			}

			// An unparseable RoutePause is logged and treated as no delay, so the animation keeps
			// running.
			Logger.WarnFormat("MapPlayer: did not understand breadcrumb pause duration value \"{0}\". Ignoring script.", durationText);
			return TimeSpan.Zero;
		}

		private void AddKeyFrame(RouteLegSectionPointEvent pointEvent, TimeSpan time)
		{
			var keyTime = KeyTime.FromTimeSpan(time);

			_pointEventAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(pointEvent, keyTime));
			_endpointAnimation.KeyFrames.Add(new LinearPointKeyFrame(Section.DeviceLocation(pointEvent.FeatureSet), keyTime));
		}

		public void Pause()
		{
			Pause(null);
		}

		private void Pause(RouteLegSectionPointEvent pointEvent)
		{
			var controller = ClockGroupController;

			if (controller == null)
			{
				Logger.Warn("RouteLegSectionAnimation: Pause requested but no clock controller. Ignoring.");
				return;
			}

			try
			{
				controller.Pause();
				// Recorded only after controller.Pause succeeds. A null event means an external
				// pause, and the ending vector stays available.
				_pausedEvent = pointEvent;
				CurrentState = RouteLegSectionAnimationState.Paused;
			}
			catch (Exception ex)
			{
				Logger.Error("RouteLegSectionAnimation.Pause: clock group controller error.", ex);
			}
		}

		public bool Resume()
		{
			var controller = ClockGroupController;

			if (controller == null)
			{
				Logger.Warn("RouteLegSectionAnimation: Resume requested but no clock controller. Ignoring.");
				return false;
			}

			try
			{
				controller.Resume();
				CurrentState = RouteLegSectionAnimationState.Running;
				// The state is set to Running before the departing event is sent, so the section
				// sees the animation as active.
				HandlePausedEventUponResume();
				return true;
			}
			catch (Exception ex)
			{
				Logger.Error("RouteLegSectionAnimation.Pause: clock group controller error.", ex);
				return false;
			}
		}

		private void HandlePausedEventUponResume()
		{
			var pausedEvent = _pausedEvent;
			// Cleared before notifying, so a re-entrant pause from the handler is not lost.
			_pausedEvent = null;

			// If paused at a breadcrumb, tell the owning section that the animation
			// is now departing from it.
			if (pausedEvent != null)
			{
				var departing = RouteLegSectionPointEvent.CreateDeparting(pausedEvent.FeatureSet, pausedEvent.Index);
				Section.HandlePointEvent(this, departing);
			}
		}

		public void Stop()
		{
			Stop(false);
		}

		/// <summary>
		/// Stop this section's fly-along animation and <see cref="RouteLeg"/> may
		/// choose to remove the associated WPF <see cref="System.Windows.Shapes.Path"/>
		/// which owns it.
		/// </summary>
		/// <param name="didComplete">Whether the animation finished normally (the entire route
		/// slideshow played) or from an explicit stop or error.</param>
		private void Stop(bool didComplete)
		{
			// Stop is idempotent. A second call, or the completion after an explicit stop, does
			// nothing.
			if (IsActive == false)
			{
				return;
			}

			var didChangeCurrentState = SetCurrentStateWithoutNotifyingSection(
				didComplete ? RouteLegSectionAnimationState.Completed : RouteLegSectionAnimationState.Stopped);

			// Clocks are removed before notifying the section, so the handler sees no live
			// animation or binding.
			RemoveClocks();

			if (didChangeCurrentState)
			{
				// Fire AnimationStateChanged via RouteLeg such that RouteLeg may add or
				// remove our associated GeneralPath from its Geometry if no sections animate.
				Section.HandleAnimationStateChanged(this);
			}
		}

		private void RemoveClocks()
		{
			ClockGroupController?.Stop();
			_clockGroup = null;
			_pointEventAnimation = null;

			if (_endpointAnimation != null)
			{
				// Unsubscribing keeps a later Completed from this discarded timeline from calling
				// Stop again.
				_endpointAnimation.Completed -= EndpointAnimation_Completed;
				_endpointAnimation = null;
			}

			// Applying a null clock removes the animation and returns both properties to their
			// base values.
			ApplyAnimationClock(PointEventProperty, null);
			ApplyAnimationClock(EndpointProperty, null);

			_pausedEvent = null;

			if (_endpointLine != null)
			{
				BindingOperations.ClearBinding(_endpointLine, LineSegment.PointProperty);
				_endpointLine = null;
			}
		}

		protected override Freezable CreateInstanceCore()
		{
			// A Freezable clone carries only the construction arguments. Clocks, binding and state
			// start fresh.
			return new RouteLegSectionAnimation(Section, _timing, _breadcrumbDelay);
		}
		#endregion

		#region signage dependency binding
		/// <summary>
		/// Register-build property for <see cref="PointEvent"/> as a WPF dependency property.
		/// </summary>
		public static DependencyProperty PointEventProperty = DependencyProperty.Register(
			nameof(PointEvent),
			typeof(RouteLegSectionPointEvent),
			typeof(RouteLegSectionAnimation),
			new PropertyMetadata(null, OnPointEventPropertyChanged));

		private static void OnPointEventPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as RouteLegSectionAnimation)?.HandlePointEventPropertyChanged();
		}

		private void HandlePointEventPropertyChanged()
		{
			// We should only receive point events while this is executing. While paused,
			// no further PointEventChanged should fire. However, the settings of animatable
			// values immediately preceeding a pause, which change PointEvent to "Paused,"
			// will arrive after all animation is paused. This is the nature of PointEvent
			// changes and can by visually handled since animations may linger behind the
			// event.
			if (IsActive == false)
			{
				return;
			}

			var newEvent = PointEvent;

			if (newEvent == null)
			{
				return;
			}

			if (newEvent.PausesRoute)
			{
				// The pause comes before the notification, so the section handles the event
				// already in the Paused state.
				Pause(newEvent);
			}

			// Notify owning section of point event. For arrivals that are not pauses,
			// message precedes arrival such that PathPen can be determined in advance.
			Section.HandlePointEvent(this, newEvent);
		}

		public static DependencyProperty EndpointProperty = DependencyProperty.Register(
			nameof(Endpoint),
			typeof(Point),
			typeof(RouteLegSectionAnimation),
			new PropertyMetadata(default(Point), OnEndpointPropertyChanged));

		public RouteLegSectionPointEvent PointEvent
		{
			get
			{
				return (RouteLegSectionPointEvent)GetValue(PointEventProperty);
			}
			set
			{
				SetValue(PointEventProperty, value);
			}
		}

		public Point Endpoint
		{
			get
			{
				return (Point)GetValue(EndpointProperty);
			}
			set
			{
				SetValue(EndpointProperty, value);
			}
		}

		private static void OnEndpointPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as RouteLegSectionAnimation)?.HandleEndpointPropertyChanged();
		}

		private void HandleEndpointPropertyChanged()
		{
			// Clearing clocks in RemoveClocks also changes Endpoint. This guard keeps that reset
			// from reaching the section.
			if (IsActive == false)
			{
				return;
			}

			Section.NotifyEndingVectorChanged();
		}
		#endregion

		private void EndpointAnimation_Completed(object sender, EventArgs e)
		{
			Stop(true);
		}

		#region position and angle
		/// <summary>
		/// Provides start and end locations of animated line segment, suitable for deriving direction.
		/// </summary>
		/// <value>null if there is no ending vector. Otherwise, start and end device locations.</value>
		public Tuple<Point, Point> EndingVector
		{
			get
			{
				var eventAndEndpoint = PointEventLocationAndEndpointIfSet;

				// A zero-length vector has no direction, so it is reported as null rather than as
				// a degenerate line.
				if (eventAndEndpoint != null && eventAndEndpoint.Item1 == eventAndEndpoint.Item2)
				{
					return null;
				}

				return eventAndEndpoint;
			}
		}

		private Tuple<Point, Point> PointEventLocationAndEndpointIfSet
		{
			get
			{
				Tuple<Point, Point> eventAndEndpoint = null;

				// After a reliable line segment has been determined (including while paused),
				// provide ending vector.
				if (HasReliablePointEventAndEndpoint)
				{
					var pointEvent = PointEvent;
					var endpoint = Endpoint;

					if (pointEvent != null)
					{
						eventAndEndpoint = Tuple.Create(Section.DeviceLocation(pointEvent.FeatureSet), endpoint);
					}
				}

				return eventAndEndpoint;
			}
		}

		/// <summary>
		/// Whether PointEvent and Endpoint represents and valid position for current leg section.
		/// </summary>
		/// <value>
		/// True while running, or while paused by an external request.
		/// False when paused at a breadcrumb, until resumed, and when not active.
		/// </value>
		private bool HasReliablePointEventAndEndpoint
		{
			get
			{
				// While paused at a breadcrumb, the event and endpoint are mid-frame, so the
				// vector is withheld until resume.
				return CurrentState == RouteLegSectionAnimationState.Running ||
					(CurrentState == RouteLegSectionAnimationState.Paused && _pausedEvent == null);
			}
		}
		#endregion

		#region backing
		private ClockGroup _clockGroup;
		private ObjectAnimationUsingKeyFrames _pointEventAnimation;
		private PointAnimationUsingKeyFrames _endpointAnimation;
		private RouteLegSectionAnimationState _currentState;
		private LineSegment _endpointLine;
		private RouteLegSectionPointEvent _pausedEvent;

		private ClockController ClockGroupController
		{
			get
			{
				return _clockGroup?.Controller;
			}
		}
		#endregion
	}
}
