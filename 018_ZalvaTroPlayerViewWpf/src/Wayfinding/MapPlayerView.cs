/*
 * Shows a wayfinding map player in WPF: one floor plan at a time inside a zoom-and-pan control,
 * with destination markers, a you-are-here marker, pulsing beacons, route legs, popups and
 * optional zoom and close buttons on top. HandlePlayerStarting hooks view-model and player events
 * and loads the floor images. Once the initial view is ready, a change of SelectedFloorIndex
 * reaches ShowSelectedFloor, which builds a new plan viewer and zoom-and-pan control. When that
 * control's content has loaded, the map is scaled to fit and any pan/zoom command is applied;
 * after the floor transition, markers and routes are created on a posted callback. Per-floor
 * fields (_zoomAndPanControl, the containers, _popupManager) are rebuilt for each floor and torn
 * down by ClearZoomAndPanControl. Touch gestures run through HandleGestureStarted,
 * HandleGestureProgress and HandleGestureCompleted, which share the manipulation fields to tell a
 * pan or pinch from a tap on a button, marker, breadcrumb or area.
 */
using static Logging;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.LiveData;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.PlayerViewWpf.Wayfinding;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.Wayfinding;
using ZoomAndPan;
using Signage;
using Signage.Contents;
using Signage.LiveData;
using Signage.Wayfinding;
using ContentManager.DataModel;
using ContentManager.Util;
using ContentManager.DataModel.Wayfinding;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Orientation = System.Windows.Controls.Orientation;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Children of this panel are the current plan viewer, an old plan viewer while a transition
	/// runs, and the optional button panels. TypedPlayer, Player, transitions and synchronization
	/// hooks come from the base class.
	/// </summary>
	public class MapPlayerView : TypedContentPlayerView<MapPlayer>
	{
		/// <summary>
		/// Built from the player in the constructor and disposed in Dispose. It is the source of
		/// the selected floor, destination markers, routes and buffered pan/zoom commands.
		/// </summary>
		readonly WayfindingViewModel _viewModel;
		/// <summary>
		/// Drives the enabled state, visibility and image of each button through bindings. Its
		/// ZoomAndPanControl is attached only after the map content has loaded and is detached
		/// again in ClearZoomAndPanControl.
		/// </summary>
		readonly ZoomAndPanState _zapState;
		/// <summary>
		/// Indexed by floor index, in the order of TypedPlayer.FloorImages. A null entry means that
		/// floor's image has not been retrieved yet, and ShowSelectedFloor then requests it instead
		/// of showing the floor.
		/// </summary>
		readonly List<ImageSource> _floorImages = new List<ImageSource>();
		
		StackPanel? _zoomButtonPanel;
		FrameworkElement? _zoomInButton;
		FrameworkElement? _zoomOutButton;

		FrameworkElement? _closeButton;

		StackPanel? _closeButtonPanel;
		
		/// <summary>
		/// While a floor transition runs, the previous viewer is kept here until
		/// OnTransitionCompleted or DisposeOldPlanViewer removes it from Children.
		/// </summary>
		PlanType _oldPlanType;
		Panel? _oldPlanViewer;

		PlanType _currentPlanType;
		Panel? _currentPlanViewer;

		ZoomAndPanControl? _zoomAndPanControl;

		/// <summary>
		/// Z-order inside a plan viewer, from bottom to top: map, destination beacons, you-are-here
		/// beacon, marker labels, route. Button panels use 100 so they stay above the plan viewers
		/// in this panel.
		/// </summary>
		const int ZoomAndPanelControlZIndex = 1;
		const int DestinationBeaconContainerZIndex = 2;
		const int YahBeaconContainerZIndex = 3;
		const int MarkerLabelContainerZIndex = 4;
		const int RouteContainerZIndex = 5;
		const int ButtonPanelZIndex = 100;

		/// <summary>
		/// Both pens are frozen in the constructor and handed to every route container that is
		/// created, one per floor.
		/// </summary>
		readonly Pen _pathPen;
		readonly Pen _egressPen;

		RouteContainer? _routeContainer;

		PopupManager? _popupManager;

		MarkerContainer? _destinationBeaconContainer;
		MarkerContainer? _yahBeaconContainer;
		
		Canvas? _markerLabelContainer;

		AreaContainer? _areaContainer;

		UIElement? _yahTextLabel;
		UIElement? _yahImageLabel;

		readonly YouAreHereMarkerProperties _yahProperties;
		readonly YouAreHereMarkerProperties _markerProperties;

		/// <summary>
		/// Set when a route animation starts. RouteContainer_AnimationCompleted subtracts the
		/// elapsed time from InterFloorDuration.
		/// </summary>
		DateTime _legAnimationStartTime;

		/// <summary>
		/// Tells TypedPlayer_AllFloorImagesRetrieved which step to resume: the first view of the
		/// map, or a floor whose image was missing.
		/// </summary>
		bool _waitingForInitialView;
		bool _waitingForFloorImage;

		/// <summary>
		/// AfterInitializeFloorPlanViewer resets this flag and checks it afterwards, to learn
		/// whether synchronization already created the markers.
		/// </summary>
		bool _didCreateMarkers;
		/// <summary>
		/// Set when ShowRoute could not create the route container because the zoom-and-pan control
		/// had not loaded yet. HandleZoomAndPanControlContentLoaded then calls ShowRoute again.
		/// </summary>
		bool _showRouteWhenZapContentLoaded;
		bool _synchronizationInitialized;

		/// <summary>
		/// _isManipulating becomes true once progress events count as a pan or pinch. The other two
		/// fields hold whether the gesture began on a marker or breadcrumb, and the first progress
		/// position in map-content coordinates.
		/// </summary>
		bool _isManipulating;
		bool _isOrigManipulationOnMarker;
		Point? _origManipulationPoint;

		public MapPlayerView(MapPlayer mp, RegionPlayerView regionView)
			: base(mp, regionView)
		{
			_viewModel = new WayfindingViewModel(mp);
			_zapState = new ZoomAndPanState(this);
			// Missing marker settings fall back to default-constructed ones, so later code reads
			// these fields without null checks.
			_yahProperties = mp.TypedContent.YouAreHereProperties ?? new YouAreHereMarkerProperties();
			_markerProperties = mp.TypedContent.MarkerProperties ?? new YouAreHereMarkerProperties();

			// Thickness and dash style come from the content. Freezing the pen makes it
			// unchangeable, so it can be shared by every route container.
			_pathPen = new Pen(new SolidColorBrush(PathColor), mp.TypedContent.PathThickness) { DashStyle = mp.TypedContent.PathStyle.FormsDashStyleToWpf() };
			_pathPen.Freeze();

			_egressPen = new Pen(new SolidColorBrush(EgressColor), mp.TypedContent.EgressThickness) { DashStyle = mp.TypedContent.EgressStyle.FormsDashStyleToWpf() };
			_egressPen.Freeze();
		}

		/// <summary>
		/// Read from the content on each access, not cached. Used for the route container and the
		/// pens.
		/// </summary>
		Color PathColor => ColorUtil.Convert(TypedPlayer.TypedContent.PathColor);

		Color EgressColor => ColorUtil.Convert(TypedPlayer.TypedContent.EgressColor);

		protected override Task HandlePlayerStarting(StartingEventArgs e)
		{
			// The button panels are created first, so they exist before any gesture or floor setup
			// looks at them.
			InitializeButtonPanels();

			// Every handler hooked here is removed in UnhookPlayerEvents, on stop and again on
			// dispose.
			_viewModel.AssociatedLiveDataViewModelRequested += ViewModel_AssociatedLiveDataViewModelRequested;
			_viewModel.DestinationMarkersChanged += ViewModel_DestinationMarkersChanged;
			_viewModel.ResetRequested += ViewModel_ResetRequested;
			_viewModel.SelectedFloorIndexChanged += ViewModel_SelectedFloorIndexChanged;
			_viewModel.CurrentRoutesChanged += ViewModel_CurrentRoutesChanged;

			TypedPlayer.FloorImageRetrieved += TypedPlayer_FloorImageRetrieved;
			TypedPlayer.PanZoomCommandRequested += TypedPlayer_PanZoomCommandRequested;
			TypedPlayer.PopupCommandRequested += TypedPlayer_PopupCommandRequested;
			TypedPlayer.RouteCommandRequested += TypedPlayer_RouteCommandRequested;
			TypedPlayer.AllFloorImagesRetrieved += TypedPlayer_AllFloorImagesRetrieved;

			foreach (CachedDocument? c in TypedPlayer.FloorImages)
				_floorImages.Add(c == null ? null! : WpfImageConverter.SourceFrom(c));

			// If the initial view is not ready, the busy background is shown and
			// TypedPlayer_AllFloorImagesRetrieved finishes the setup later. Otherwise setup runs
			// right away.
			_waitingForInitialView = !TypedPlayer.IsInitialViewReady;

			if (_waitingForInitialView)
			{
				CachedDocument? background = TypedPlayer.BusyBackgroundImage;

				if (background != null)
					Background = WpfImageConverter.BrushFrom(background);
			}
			else
			{
				HandleInitialViewReady();
			}

			return Task.CompletedTask;
		}

		public override GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
		{
			// PointToScreen and PointFromScreen need the map content to be attached to a
			// PresentationSource. Until it is, no gesture is taken.
			if (IsDisposed || !IsZoomAndPanContentConnected)
				return GestureStartedResult.None;

			if (!info.IsHitTest)
			{
				// Clear the manipulation state that may be left over from interactivity
				_isOrigManipulationOnMarker = false;
				_origManipulationPoint = null;
			}

			// The position is taken in map-content coordinates and then converted to screen
			// coordinates, because the button, marker and breadcrumb hit tests all work in screen
			// space.
			info.GetPosition(_zoomAndPanControl!.Content!, out double xMap, out double yMap);
			Point screenPoint = ((Visual)_zoomAndPanControl.Content!).PointToScreen(new Point(xMap, yMap));

			// Enabled buttons have priority. Only when none is hit are markers tested, and the
			// view registers itself for touch (if the map is gesturable) so it receives progress
			// events for panning and zooming.
			if (CheckControlButtonsForGestureStarted(info, screenPoint) == false)
			{
				CheckMarkersForGestureStarted(info, screenPoint);

				if ((TypedPlayer).IsMapGesturable)
					info.RegisterResponse(this, HitTestGestureTypes.Touch);
			}

			return base.HandleGestureStarted(info);
		}

		/// <summary>
		/// A hit on a disabled button returns false, so the gesture falls through to markers and
		/// the map itself.
		/// </summary>
		bool CheckControlButtonsForGestureStarted(IGestureStartInfo info, Point screenPoint)
		{
			bool handled = false;
			FrameworkElement? button = HitTestButtons(screenPoint);

			if (button != null && button == _closeButton)
			{
				if (_zapState.CloseState == ZoomAndPanOperationState.Enabled)
				{
					info.RegisterResponse(_closeButton, HitTestGestureTypes.Touch);
					handled = true;
				}
			}
			else if (button != null && button == _zoomInButton)
			{
				if (_zapState.ZoomInState == ZoomAndPanOperationState.Enabled)
				{
					info.RegisterResponse(_zoomInButton, HitTestGestureTypes.Touch);
					handled = true;
				}
			}
			else if (button != null && button == _zoomOutButton && _zapState.ZoomOutState == ZoomAndPanOperationState.Enabled)
			{
				info.RegisterResponse(_zoomOutButton, HitTestGestureTypes.Touch);
				handled = true;
			}

			return handled;
		}

		void CheckMarkersForGestureStarted(IGestureStartInfo info, Point screenPoint)
		{
			// The gesture types to respond to are derived from the player's interaction triggers.
			// With none, markers and breadcrumbs are not interactive and nothing is registered.
			HitTestGestureTypes responseGestures = 
				Gestures.GestureUtils.HitTestTriggerEvents(Player.InteractionTriggers.Select(trigger => trigger.Event));

			if (responseGestures == HitTestGestureTypes.None)
				return;

			// Breadcrumbs are tested before markers, so a breadcrumb lying over a marker wins.
			BreadcrumbHitTestInfo? breadcrumbHitTestInfo = _routeContainer?.HitTestBreadcrumb(screenPoint);

			if (breadcrumbHitTestInfo != null)
			{
				RegisterGestureStartedOnBreadcrumb(breadcrumbHitTestInfo.Breadcrumb, responseGestures, info);
				return;
			}

			MarkerViewModel? mvm = HitTestMarkers(screenPoint);

			if (mvm != null)
				RegisterGestureStartedOnMarker(mvm, responseGestures, info);
		}

		void RegisterGestureStartedOnBreadcrumb(RoutePointFeatureSet breadcrumb, HitTestGestureTypes responseGestures, IGestureStartInfo info)
		{
			// The response is registered on the label canvas. The response point is the
			// breadcrumb's viewport position as a fraction of that canvas: for example, (200, 150)
			// on an 800 x 600 canvas gives (0.25, 0.25).
			info.RegisterResponse(_markerLabelContainer!, responseGestures);

			GestureResponder? responder = info.Responders.FirstOrDefault(r => r.Element == _markerLabelContainer);

			if (responder != null)
			{
				MapLocation breadcrumbLocation = breadcrumb.Point.Location;
				Point viewportPoint = ZoomAndPanProperties.ActualToViewport
				(
					breadcrumbLocation.X, breadcrumbLocation.Y, breadcrumbLocation.FloorIndex,
					_zoomAndPanControl!, TypedPlayer
				);

				responder.ResponsePointX = viewportPoint.X / _markerLabelContainer!.ActualWidth;
				responder.ResponsePointY = viewportPoint.Y / _markerLabelContainer.ActualHeight;
			}

			// Only a real gesture, not a hit-test probe, sets the flag. The flag makes panning
			// from a marker wait for a small movement.
			if (!info.IsHitTest)
			{
				_isOrigManipulationOnMarker = true;
			}
		}

		void RegisterGestureStartedOnMarker(MarkerViewModel markerViewModel, HitTestGestureTypes responseGestures, IGestureStartInfo info)
		{
			// Same as the breadcrumb case, but the fraction is taken from the marker's viewport
			// position.
			info.RegisterResponse(_markerLabelContainer!, responseGestures);

			GestureResponder? responder = info.Responders.FirstOrDefault(r => r.Element == _markerLabelContainer);

			if (responder != null)
			{
				Point viewportPoint = ActualToViewport(markerViewModel);
				responder.ResponsePointX = viewportPoint.X / _markerLabelContainer!.ActualWidth;
				responder.ResponsePointY = viewportPoint.Y / _markerLabelContainer.ActualHeight;
			}

			if (!info.IsHitTest)
			{
				_isOrigManipulationOnMarker = true;
			}
		}

		/// <summary>
		/// Converts the marker's actual map coordinates on its own floor into viewport coordinates
		/// of the zoom-and-pan control.
		/// </summary>
		Point ActualToViewport(MarkerViewModel markerViewModel)
		{
			return ZoomAndPanProperties.ActualToViewport
			(
				markerViewModel.LocationX,
				markerViewModel.LocationY,
				markerViewModel.FloorIndex,
				_zoomAndPanControl!,
				TypedPlayer
			);
		}

		public override GestureProgressResult HandleGestureProgress(GestureProgressEventArgs e)
		{
			if (IsDisposed || !IsZoomAndPanContentConnected)
				return GestureProgressResult.None;

			// The first progress event of a gesture records the origin. Completion and
			// cancellation clear it again.
			if (!_origManipulationPoint.HasValue)
				_origManipulationPoint = ManipulationPoint(e);

			// When the map is not gesturable, _isManipulating stays false and every progress event
			// goes to the base class.
			if (!_isManipulating && TypedPlayer.IsMapGesturable)
			{
				if (_isOrigManipulationOnMarker)
				{
					// Allow a small positional move before recognizing a manipulation on a marker.
					Vector distanceVector = ManipulationPoint(e) - _origManipulationPoint!.Value;
					const double MinPixelsTraveled = 3;
					// The distance is measured in map-content coordinates. For example, a move
					// from (10, 10) to (12, 12) is about 2.8 and does not yet count as a pan.
					if (distanceVector.Length >= MinPixelsTraveled)
						_isManipulating = true;
				}
				else
					_isManipulating = true;
			}

			if (_isManipulating)
			{
				if (e.IsMultiInput)
					HandleMultiInputManipulation(e);
				else
					HandleSingleInputManipulation(e);
			}
			// Once manipulating, Capture keeps the rest of the gesture in this view.
			return _isManipulating ? GestureProgressResult.Capture : base.HandleGestureProgress(e);
		}

		/// <summary>
		/// Pinch zoom. The new scale is the current scale times the delta's ScaleX, so scale 2 with
		/// delta 1.1 gives 2.2. The gesture origin is moved from playlist-view coordinates into
		/// control coordinates, divided by the scale, then the content offset is added. For
		/// example, origin (400, 300) at scale 2 with offset (100, 50) becomes content point (300,
		/// 200), and the zoom keeps that point fixed.
		/// </summary>
		void HandleMultiInputManipulation(GestureProgressEventArgs e)
		{
			if (e.SourceArgs!.CurrentDelta is {} delta)
			{
				double currScale = _zoomAndPanControl!.ContentScale;
				double newScale = currScale * delta.ScaleX;

				Point mapPointFromCenter = new Point(e.SourceArgs.OriginX, e.SourceArgs.OriginY);
				mapPointFromCenter = PlaylistPlayerView.GetPlaylistPlayerView(this).TranslatePoint(mapPointFromCenter, _zoomAndPanControl);
				mapPointFromCenter.X /= currScale;
				mapPointFromCenter.Y /= currScale;
				mapPointFromCenter.X += _zoomAndPanControl.ContentOffsetX;
				mapPointFromCenter.Y += _zoomAndPanControl.ContentOffsetY;

				_zoomAndPanControl.ZoomAboutPoint(newScale, mapPointFromCenter);
			}
		}

		/// <summary>
		/// Pan. A screen translation is divided by the scale, so dragging 30 px at scale 2 moves
		/// the offset by 15 content units. Without a delta, the offset is shifted by the whole
		/// distance from the original manipulation point.
		/// </summary>
		void HandleSingleInputManipulation(GestureProgressEventArgs e)
		{
			if (e.SourceArgs!.CurrentDelta is {} delta)
			{
				double scale = _zoomAndPanControl!.ContentScale;
				_zoomAndPanControl.ContentOffsetX -= (delta.TranslationX / scale);
				_zoomAndPanControl.ContentOffsetY -= (delta.TranslationY / scale);
			}
			else
			{
				Vector distance = ManipulationPoint(e) - _origManipulationPoint!.Value;
				_zoomAndPanControl!.ContentOffsetX -= distance.X;
				_zoomAndPanControl.ContentOffsetY -= distance.Y;
			}
		}

		bool IsZoomAndPanContentConnected
		{
			get
			{
				// True only when the control exists and its content is a Visual connected to a
				// PresentationSource. Gesture handlers check this before any screen conversion.
				return _zoomAndPanControl?.Content is Visual v && PresentationSource.FromVisual(v) is { };
			}
		}

		Point ManipulationPoint(GestureProgressEventArgs e)
		{
			// Turns the gesture's screen position into map-content coordinates.
			return MapPointFromScreen(new Point(e.SourceArgs!.X, e.SourceArgs.Y));
		}

		Point MapPointFromScreen(Point screenPoint)
		{
			return ((Visual)_zoomAndPanControl!.Content!).PointFromScreen(screenPoint);
		}

		public override void HandleGestureCompleted(GestureCompletedEventArgs e)
		{
			// A gesture already handled elsewhere is ignored, and so are the state resets below.
			if (IsDisposed || !IsZoomAndPanContentConnected || e.Handled)
				return;

			// Ending a pan or pinch marks the event handled, so it does not also act as a tap on a
			// button or marker under the finger.
			if (_isManipulating)
				HandleGestureCompletedWhileManipulating(e);
			else
				CheckControlsAndMarkersForInteractivity(e);

			// Always clear manipulation state
			_isOrigManipulationOnMarker = false;
			_origManipulationPoint = null;

			base.HandleGestureCompleted(e);
		}

		void HandleGestureCompletedWhileManipulating(GestureCompletedEventArgs e)
		{
			// Only the manipulating flag is reset here. The caller clears the other two gesture
			// fields.
			_isManipulating = false;
			e.Handled = true;
		}

		void CheckControlsAndMarkersForInteractivity(GestureCompletedEventArgs e)
		{
			CheckControlButtonsForInteractivity(e);

			if (e.Handled == false)
			{
				CheckMarkersForInteractivity(e);
			}
		}

		public override void HandleGestureCanceled(GestureCanceledEventArgs e)
		{
			// A canceled gesture resets all three gesture fields, including _isManipulating, which
			// HandleGestureCompleted leaves set unless it was manipulating.
			_isManipulating = false;
			_isOrigManipulationOnMarker = false;
			_origManipulationPoint = null;
			base.HandleGestureCanceled(e);
		}

		void CheckControlButtonsForInteractivity(GestureCompletedEventArgs e)
		{
			// Buttons react only to Touch gestures. Other gesture types go straight on to markers.
			if (e.GestureType != GestureType.Touch)
				return;

			FrameworkElement? button = HitTestButtons(e.HitTestPosition);

			if (button != null)
			{
				if (button == _closeButton)
				{
					if (_zapState.CloseState == ZoomAndPanOperationState.Enabled)
					{
						// The close button stops the player, with UserInteraction as the reason.
						Player.Stop(ContentPlayerStopReason.UserInteraction);
					}

					// Even a disabled button takes the event, so a tap on it never reaches the
					// markers below.
					TakeOwnershipOfInteractivityEvent(e);
				}
				else if (button == _zoomInButton)
				{
					if (_zapState.ZoomInState == ZoomAndPanOperationState.Enabled)
					{
						_zapState.StartAnimatedZoom(ZoomOperation.ZoomIn);
						SetZoomAndPanControlAnimationPropertiesForGeneralZoom();
						// Zoom in multiplies the scale by 1.5 and zoom out by 2/3, so zooming in
						// and then out gets back to the start: 2 becomes 3, then 2 again.
						_zoomAndPanControl!.AnimatedZoomTo(_zoomAndPanControl.ContentScale * 3.0 / 2.0);
					}

					TakeOwnershipOfInteractivityEvent(e);
				}
				else if (button == _zoomOutButton)
				{
					if (_zapState.ZoomOutState == ZoomAndPanOperationState.Enabled)
					{
						_zapState.StartAnimatedZoom(ZoomOperation.ZoomOut);
						SetZoomAndPanControlAnimationPropertiesForGeneralZoom();
						_zoomAndPanControl!.AnimatedZoomTo(_zoomAndPanControl.ContentScale * 2.0 / 3.0);
					}

					TakeOwnershipOfInteractivityEvent(e);
				}
			}
		}

		/// <summary>
		/// Button zooms use the player's pan/zoom command duration, converted to seconds, and a
		/// cubic ease-in-out.
		/// </summary>
		void SetZoomAndPanControlAnimationPropertiesForGeneralZoom()
		{
			if (_zoomAndPanControl is { } zapc)
			{
				zapc.AnimationDuration = TypedPlayer.PanZoomCommandAnimationDuration.TotalSeconds;
				UpdateEasingFunction(zapc, AnimationEasingMode.EaseInOut);
			}
		}

		void CheckMarkersForInteractivity(GestureCompletedEventArgs e)
		{
			// Without a matching trigger the event is left untouched and not taken, so other
			// handlers may still act on it.
			IEnumerable<TriggeredBehavior> eventBehaviors = e.FindMatchingTriggers(Player.InteractionTriggers);

			if (eventBehaviors.Any() == false)
				return;

			BreadcrumbHitTestInfo? breadcrumbHitTestInfo = _routeContainer?.HitTestBreadcrumb(e.HitTestPosition);

			if (breadcrumbHitTestInfo != null)
			{
				RoutePointFeatureSet breadcrumbFeatureSet = breadcrumbHitTestInfo.Breadcrumb;

				if (breadcrumbHitTestInfo.BreadcrumbIndex != null)
				{
					// The breadcrumb's index is stored as a string field before the behaviors run,
					// so they can read which breadcrumb was tapped.
					breadcrumbFeatureSet.SetFieldValue("BreadcrumbIndex", breadcrumbHitTestInfo.BreadcrumbIndex.Value.ToString());
				}

				PerformInteractivityBehaviors(eventBehaviors.Select(trigger => trigger.Behavior), e, breadcrumbFeatureSet.Container);
				return;
			}

			MarkerViewModel? mvm = HitTestMarkers(e.HitTestPosition);

			if (mvm != null)
			{
				// Markers get MapObject = Marker. AddLegsToRouteContainer sets Breadcrumb on route
				// points, so behaviors can tell the two apart.
				mvm.Container.Event.SetValue("MapObject", "Marker");
				PerformInteractivityBehaviors(eventBehaviors.Select(trigger => trigger.Behavior), e, mvm.Container);
				return;
			}

			// A tap that hits neither a breadcrumb nor a marker is still taken by this view.
			TakeOwnershipOfInteractivityEvent(e);

			// This warning is logged only when an area was tested and none of its attribute names
			// matched a marker attribute.
			if (_areaContainer != null && _areaContainer.DidTestMarker && !_areaContainer.DidFindMarkerWithMatchingAttributeName)
				Logger.Warn("Wayfinding player did not find a marker with attribute names matching any area attribute names. To link map markers to areas, an area attribute must have the same name as a map marker attribute. Area attributes tested: " + string.Join(", ", _areaContainer.AreaAttributeNames));
		}

		/// <summary>
		/// The screen point is converted to each panel's own coordinates. Panels that were not
		/// created (their control is hidden) are skipped, and with neither panel the result is
		/// null.
		/// </summary>
		FrameworkElement? HitTestButtons(Point hitTestPosition)
		{
			FrameworkElement? button = null;

			if (_closeButtonPanel != null)
			{
				VisualTreeHelper.HitTest
				(
					_closeButtonPanel, null,
					result =>
					{
						// Any visual other than the close button resets the result to null, so the
						// hit test keeps looking deeper.
						button = result.VisualHit == _closeButton ? _closeButton : null;
						return button != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
					},
					new PointHitTestParameters(_closeButtonPanel.PointFromScreen(hitTestPosition))
				);
			}

			if (_zoomButtonPanel != null)
			{
				VisualTreeHelper.HitTest
				(
					_zoomButtonPanel, null,
					result =>
					{
						// If the close button was already found, this callback stops at the first
						// result without replacing it.
						if (result.VisualHit == _zoomInButton || result.VisualHit == _zoomOutButton)
							button = (FrameworkElement)result.VisualHit;
						return button != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
					},
					new PointHitTestParameters(_zoomButtonPanel.PointFromScreen(hitTestPosition))		
				);
			}

			return button;
		}

		MarkerViewModel? HitTestMarkers(Point hitTestPositionScreen)
		{
			MarkerViewModel? mvm;
			IEnumerable<MarkerViewModel>? markerViewModels = null;

			// With the simple image converter, marker labels are shared objects, so the label
			// under the point is found first (see HitTestMarkerLabels). Otherwise markers on the
			// current floor are tested by distance.
			if (TextConverter.IsSimpleImageConverter(TypedPlayer.TypedContent.Converters))
			{
				UIElement? marker = HitTestMarkerLabels(hitTestPositionScreen);
				mvm = marker == null ? null : GetMarkerViewModel(marker);
			}
			else
			{
				markerViewModels = _viewModel.DestinationMarkersOnCurrentFloor;
				mvm = HitTestMarkerViewModels(hitTestPositionScreen, markerViewModels);
			}

			if (mvm == null)
			{
				// Did not find a marker. Check areas.
				markerViewModels ??= _viewModel.DestinationMarkersOnCurrentFloor;
				mvm = HitTestAreas(hitTestPositionScreen, markerViewModels);
			}

			return mvm;
		}

		MarkerViewModel? HitTestAreas(Point positionScreen, IEnumerable<MarkerViewModel> markerViewModels)
		{
			if (_areaContainer == null)
				return null;

			// The hit point is converted with the selected floor's coordinate system. A hit
			// polygon is mapped back to a marker through matching attribute names.
			PointD point = ScreenToActual(positionScreen, TypedPlayer.CoordinateSystems[_viewModel.SelectedFloorIndex]);
			Polygon? polygon = _areaContainer.HitTestAreas(point);

			if (polygon != null)
				return _areaContainer.FindMarkerForArea(polygon, markerViewModels);

			return null;
		}

		PointD ScreenToActual(Point positionScreen, CoordinateSystem coordSystem)
		{
			Point mapPoint = MapPointFromScreen(positionScreen);
			// DeviceToActual takes integer device points, so map coordinates are rounded first:
			// (10.4, 20.6) becomes (10, 21).
			return coordSystem.DeviceToActual(new PointI((int)Math.Round(mapPoint.X), (int)Math.Round(mapPoint.Y)));
		}

		/// <summary>
		/// Returns the marker nearest to the point whose center lies within half the marker
		/// EndDiameter, measured in viewport units. Squared distances avoid square roots. For
		/// example, EndDiameter 40 gives radius 20 and a limit of 400; a marker 15 away (225)
		/// qualifies and one 25 away (625) does not. Markers with NaN coordinates are skipped, and
		/// a null list returns null.
		/// </summary>
		MarkerViewModel? HitTestMarkerViewModels(Point hitTestPositionScreen, IEnumerable<MarkerViewModel>? markerViewModels)
		{
			MarkerViewModel? result = null;

			if (markerViewModels != null)
			{
				Point hitTestPositionViewport = _zoomAndPanControl!.PointFromScreen(hitTestPositionScreen);

				double markerRadius = _markerProperties.EndDiameter / 2.0;
				double markerRadiusSquared = markerRadius * markerRadius;
				double minDistanceSquared = double.MaxValue;

				foreach (MarkerViewModel mvm in markerViewModels)
				{
					if (!double.IsNaN(mvm.LocationX) && !double.IsNaN(mvm.LocationY))
					{
						double markerLocationViewportDistanceSquared = (ActualToViewport(mvm) - hitTestPositionViewport).LengthSquared;

						if (markerLocationViewportDistanceSquared <= markerRadiusSquared)
						{
							if (markerLocationViewportDistanceSquared < minDistanceSquared)
							{
								result = mvm;
								minDistanceSquared = markerLocationViewportDistanceSquared;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Find a marker label at the specified point.
		/// </summary>
		/// <param name="hitTestPositionScreen">Point of screen hit tested to find marker label.</param>
		/// <returns>Marker label at the specified point. If no marker label is found, will return null.</returns>
		/// <remarks>When markers are not bound to live data, we use shared label data objects so that we don't have to create a distinct label for each marker.
		/// In those cases, the MarkerViewModel property is attached to the label data object, so to hit test an marker, first find the label under the hit test point,
		/// then return the MarkerViewModel object on that label data object.
		/// </remarks>
		UIElement? HitTestMarkerLabels(Point hitTestPositionScreen)
		{
			UIElement? marker = null;

			if (_markerLabelContainer != null)
			{
				VisualTreeHelper.HitTest
				(
					_markerLabelContainer, null,
					result =>
					{
						// Only visuals that carry an attached MarkerViewModel count. Other hits
						// are passed over.
						marker = result.VisualHit is UIElement uie && GetMarkerViewModel(uie) != null ? uie : null;
						return marker != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
					},
					new PointHitTestParameters(_markerLabelContainer.PointFromScreen(hitTestPositionScreen))
				);
			}

			return marker;
		}

		/// <summary>
		/// Panels exist only when their control is set visible. A negative Left or Top anchors the
		/// panel to the right or bottom edge by the absolute value: ZoomControlLeft = -20 puts it
		/// 20 units from the right. Visibility and button images are bound to _zapState, so they
		/// follow its state.
		/// </summary>
		void InitializeButtonPanels()
		{
			if (TypedPlayer.IsZoomControlVisible)
			{
				_zoomButtonPanel = new StackPanel { Background = System.Windows.Media.Brushes.White, Orientation = Orientation.Vertical };
				Panel.SetZIndex(_zoomButtonPanel, ButtonPanelZIndex);
				PilePanel.SetPilable(_zoomButtonPanel, false);
				_zoomButtonPanel.SetValue(TypedPlayer.ZoomControlLeft >= 0.0 ? Canvas.LeftProperty : Canvas.RightProperty, Math.Abs(TypedPlayer.ZoomControlLeft));
				_zoomButtonPanel.SetValue(TypedPlayer.ZoomControlTop >= 0.0 ? Canvas.TopProperty : Canvas.BottomProperty, Math.Abs(TypedPlayer.ZoomControlTop));
				_zoomButtonPanel.SetBinding(VisibilityProperty, new Binding { Source = _zapState, Path = new PropertyPath(nameof(ZoomAndPanState.ZoomButtonPanelVisibility)) });

				_zoomInButton = CreateControlButton();
				_zoomInButton.SetBinding(Image.SourceProperty, new Binding { Source = _zapState, Path = new PropertyPath(nameof(ZoomAndPanState.ZoomInImageSource)) });
				_zoomButtonPanel.Children.Add(_zoomInButton);

				_zoomOutButton = CreateControlButton();
				_zoomOutButton.SetBinding(Image.SourceProperty, new Binding { Source = _zapState, Path = new PropertyPath(nameof(ZoomAndPanState.ZoomOutImageSource)) });
				_zoomButtonPanel.Children.Add(_zoomOutButton);

				Children.Add(_zoomButtonPanel);
			}

			if (TypedPlayer.IsCloseControlVisible)
			{
				_closeButtonPanel = new StackPanel { Background = System.Windows.Media.Brushes.White, Orientation = Orientation.Vertical };
				Panel.SetZIndex(_closeButtonPanel, ButtonPanelZIndex);
				PilePanel.SetPilable(_closeButtonPanel, false);
				_closeButtonPanel.SetValue(TypedPlayer.CloseControlLeft >= 0.0 ? Canvas.LeftProperty : Canvas.RightProperty, Math.Abs(TypedPlayer.CloseControlLeft));
				_closeButtonPanel.SetValue(TypedPlayer.CloseControlTop >= 0.0 ? Canvas.TopProperty : Canvas.BottomProperty, Math.Abs(TypedPlayer.CloseControlTop));
				_closeButtonPanel.SetBinding(VisibilityProperty, new Binding { Source = _zapState, Path = new PropertyPath(nameof(ZoomAndPanState.CloseButtonPanelVisibility)) });

				_closeButton = CreateControlButton();
				_closeButton.SetBinding(Image.SourceProperty, new Binding { Source = _zapState, Path = new PropertyPath(nameof(ZoomAndPanState.CloseImageSource)) });
				_closeButtonPanel.Children.Add(_closeButton);

				Children.Add(_closeButtonPanel);
			}
		}

		Image CreateControlButton()
		{
			// Stretch.None shows the button image at its natural pixel size, and that size is also
			// the hit area.
			return new Image { Stretch = Stretch.None };
		}

		void ViewModel_ResetRequested(object? sender, FieldEventArgs<bool> e)
		{
			// Nothing to do.
		}

		/// <summary>
		/// Events are unhooked when the player stops. Dispose unhooks them again.
		/// </summary>
		protected override Task HandlePlayerStopping(StopEventArgs e)
		{
			UnhookPlayerEvents();
			return base.HandlePlayerStopping(e);
		}

		void ClearPopups()
		{
			if (_popupManager != null)
			{
				_popupManager.Clear();
				// Setting the field to null makes TryInitializePopupManager build a new manager
				// with the current floor's control and plan viewer.
				_popupManager = null;
			}
		}

		void UnhookPlayerEvents()
		{
			_viewModel.AssociatedLiveDataViewModelRequested -= ViewModel_AssociatedLiveDataViewModelRequested;
			_viewModel.DestinationMarkersChanged -= ViewModel_DestinationMarkersChanged;
			_viewModel.ResetRequested -= ViewModel_ResetRequested;
			_viewModel.SelectedFloorIndexChanged -= ViewModel_SelectedFloorIndexChanged;
			_viewModel.CurrentRoutesChanged -= ViewModel_CurrentRoutesChanged;

			TypedPlayer.FloorImageRetrieved -= TypedPlayer_FloorImageRetrieved;
			TypedPlayer.PanZoomCommandRequested -= TypedPlayer_PanZoomCommandRequested;
			TypedPlayer.PopupCommandRequested -= TypedPlayer_PopupCommandRequested;
			TypedPlayer.RouteCommandRequested -= TypedPlayer_RouteCommandRequested;
			TypedPlayer.AllFloorImagesRetrieved -= TypedPlayer_AllFloorImagesRetrieved;
		}

		void ViewModel_AssociatedLiveDataViewModelRequested(object? sender, FieldEventArgs<LiveDataViewModel?> e)
		{
			// If there is no associated live-data view, e.Value is left as the caller set it.
			LiveDataPlayerView? evView = AssociatedLiveDataPlayerView();
			if (evView != null)
				e.Value = evView.ViewModel;
		}

		void ViewModel_DestinationMarkersChanged(object? sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			CreateDestinationMarkersForCurrentFloor();
		}

		/// <summary>
		/// Needs _currentPlanViewer and _markerLabelContainer from ShowSelectedFloor. The beacon
		/// container is created once per floor and then only cleared. Labels are made only for
		/// markers with non-blank text, but beacons for every marker, and only when the marker
		/// properties are animated. Each label and beacon gets its MarkerViewModel attached, so hit
		/// tests can map back to the marker.
		/// </summary>
		void CreateDestinationMarkersForCurrentFloor()
		{
			_didCreateMarkers = true;

			// Each destination marker has a label. Create marker containers to hold the label and destination beacon animation.

			if (_destinationBeaconContainer == null)
			{
				_destinationBeaconContainer = CreateBeaconContainer(_markerProperties);
				Panel.SetZIndex(_destinationBeaconContainer, DestinationBeaconContainerZIndex);
				_currentPlanViewer!.Children.Add(_destinationBeaconContainer);
			}
			else
				_destinationBeaconContainer.ClearMarkers();

			PreserveYouAreHereLabels();

			IEnumerable<MarkerViewModel> mvms = _viewModel.DestinationMarkersOnCurrentFloor;
			foreach (MarkerViewModel mvm in mvms.Where(mvm => !string.IsNullOrWhiteSpace(mvm.Text)))
				SetMarkerViewModel(CreateMarkerLabel(mvm, TypedPlayer.TypedContent.Converters), mvm);

			if (_markerProperties.IsAnimated)
			{
				foreach (MarkerViewModel mvm in mvms)
					SetMarkerViewModel(CreateBeacon(mvm, _destinationBeaconContainer), mvm);

				_destinationBeaconContainer.Start();
			}	
		}

		/// <summary>
		/// Removes every label except the you-are-here text and image labels. The index advances
		/// only past kept children, so no child is skipped after a removal. Removed labels have
		/// their live-data controller disposed.
		/// </summary>
		void PreserveYouAreHereLabels()
		{
			int i = 0;

			while (i < _markerLabelContainer!.Children.Count)
			{
				UIElement child = _markerLabelContainer.Children[i];
				if (child == _yahTextLabel || child == _yahImageLabel)
				{
					++i;
				}
				else
				{
					_markerLabelContainer.Children.RemoveAt(i);

					if (child is FrameworkElement fe)
						LiveDataLabelController.GetLiveDataLabelController(fe)?.Dispose();
				}
			}
		}

		ContainerVisual CreateBeacon(MarkerViewModel markerViewModel, MarkerContainer beaconContainer)
		{
			// Built with the marker's own floor coordinate system. The bindings keep the beacon in
			// place as the control zooms and pans.
			ActualToViewportBindingBuilder builder = new ActualToViewportBindingBuilder(markerViewModel, TypedPlayer.CoordinateSystems[markerViewModel.FloorIndex], _zoomAndPanControl!);
			(MultiBinding beaconLocationXBinding, MultiBinding beaconLocationYBinding) = builder.CreateBindings();

			ContainerVisual beacon = beaconContainer.AddMarker();
			beacon.Transform = new TranslateTransform();
			BindingOperations.SetBinding(beacon.Transform, TranslateTransform.XProperty, beaconLocationXBinding);
			BindingOperations.SetBinding(beacon.Transform, TranslateTransform.YProperty, beaconLocationYBinding);
			return beacon;
		}

		UIElement CreateMarkerLabel(MarkerViewModel markerViewModel, IEnumerable<TextConverter>? converters = null)
		{
			// Converters are optional. The you-are-here text label is created without them.
			WpfLabelViewModel labelViewModel = new WpfLabelViewModel(markerViewModel.Data, Player.Context)
			{
				Converters = converters
			};
			labelViewModel.Initialize(markerViewModel.Container);
			return CreateMarkerLabel(labelViewModel, markerViewModel);
		}

		UIElement CreateMarkerLabel(WpfLabelViewModel labelViewModel, MarkerViewModel markerViewModel)
		{
			// The label's own actual width and height feed into the position bindings, so its
			// placement updates once the label has been measured. The label is added to the canvas
			// before agent.Initialize runs.
			LiveDataLabelController agent = new LiveDataLabelController(labelViewModel, _markerLabelContainer!);

			(MultiBinding labelXBinding, MultiBinding labelYBinding) = new ActualToViewportBindingBuilder(markerViewModel, TypedPlayer.CoordinateSystems[markerViewModel.FloorIndex], _zoomAndPanControl!)
			{
				ActualWidthBinding = new Binding { RelativeSource = RelativeSource.Self, Path = new PropertyPath(FrameworkElement.ActualWidthProperty) },
				ActualHeightBinding = new Binding { RelativeSource = RelativeSource.Self, Path = new PropertyPath(FrameworkElement.ActualHeightProperty) }
			}.CreateBindings();

			LiveDataLabel label = agent.Label;
			label.SetBinding(Canvas.LeftProperty, labelXBinding);
			label.SetBinding(Canvas.TopProperty, labelYBinding);
			_markerLabelContainer!.Children.Add(label);

			agent.Initialize();
			return label;
		}

		/// <summary>
		/// Returns the label's center on the canvas. For example, Left 100 with ActualWidth 40
		/// gives x = 120.
		/// </summary>
		Point MarkerLabelLocation(UIElement marker)
		{
			double x = Canvas.GetLeft(marker);
			double y = Canvas.GetTop(marker);

			if (marker is FrameworkElement element)
			{
				x += element.ActualWidth / 2;
				y += element.ActualHeight / 2;
			}

			return new Point(x, y);
		}

		async void ViewModel_CurrentRoutesChanged(object? sender, FieldEventArgs<bool> e)
		{
			if (IsDisposed)
				return;

			// Only a false value clears popups and redraws the route.
			if (!e.Value)
			{
				ClearPopups();
				await ShowRoute();
			}
		}

		/// <summary>
		/// The deferred flag and the old legs are cleared first, so with no current routes the map
		/// ends up with no route. If the container cannot exist yet, drawing is deferred to content
		/// load. With animation settings, the animation starts and reaches the destination when the
		/// first enumerator has no more points. Without them, the view model waits
		/// InterFloorDuration and moves to the next floor.
		/// </summary>
		async Task ShowRoute()
		{
			_showRouteWhenZapContentLoaded = false;
			_routeContainer?.ClearLegs();

			IEnumerable<RoutePointEnumerator> rpEnumerators = _viewModel.CurrentRouteEnumerators;

			if (rpEnumerators.Any() == false)
				return;

			if (!TryInitializeRouteContainer())
			{
				_showRouteWhenZapContentLoaded = true;
				return;
			}

			AddLegsToRouteContainer(rpEnumerators);

			if (AnimationSettings != null)
			{
				bool didReachDestination = !rpEnumerators.First().HasMorePoints;
				_legAnimationStartTime = DateTime.UtcNow;
				_routeContainer!.StartAnimation(AnimationSettings, didReachDestination, TypedPlayer.EndBreadcrumbIndex);
			}
			else
				await _viewModel.WaitAndTransitionToNextFloor(TypedPlayer.TypedContent.InterFloorDuration);
		}

		/// <summary>
		/// The current floor is the floor of the first enumerator's first point, and only legs on
		/// that floor are added. Each enumerator is cloned before its feature set is built. Every
		/// breadcrumb gets marker location data and MapObject = Breadcrumb.
		/// </summary>
		void AddLegsToRouteContainer(IEnumerable<RoutePointEnumerator> enumerators)
		{
			RoutePointEnumerator firstRPE = enumerators.First();
			int currFloor = firstRPE.CurrentPoints.First().FloorIndex;

			foreach (RoutePointEnumerator rpe in enumerators)
			{
				RoutePointEnumerator clonedRPE = (RoutePointEnumerator)rpe.Clone();

				RouteFeatureSet routeFeatureSet = new RouteFeatureSetBuilder(clonedRPE, clonedRPE.CostCalculator, TypedPlayer.Context)
				{
					Behavior = RouteFeatureSetBuilderBehavior.BreadcrumbsOnly
				}.CreateRouteFeatureSet();

				// Ensure each route point feature set has a MapMarkerData
				foreach (RoutePointFeatureSet fs in routeFeatureSet.Legs.SelectMany(leg => leg.Points))
				{
					MarkerViewModel.PopulateContainer(fs.Container, fs.Point.Location);
					fs.SetFieldValue("MapObject", "Breadcrumb");
				}

				RoutePointFeatureSet firstFS = routeFeatureSet.Legs.SelectMany(leg => leg.Points).First();
				// A leg that starts at the first enumerator's first raw point is flagged as
				// you-are-here. One that ends at its last raw point is flagged as the destination.
				if (firstFS.Point == firstRPE.RawPoints.First())
					firstFS.SetBreadcrumbValue("IsYAH", true.ToString());

				RoutePointFeatureSet lastFS = routeFeatureSet.Legs.SelectMany(leg => leg.Points).Last();
				if (lastFS.Point == firstRPE.RawPoints.Last())
					lastFS.SetBreadcrumbValue("IsDestination", true.ToString());

				 _routeContainer!.AddLeg(routeFeatureSet.Legs.Where(lf => lf.Floor == currFloor));
			}
		}

		/// <summary>
		/// Null means routes are drawn without animation and ShowRoute times the floor change
		/// itself.
		/// </summary>
		RouteAnimation? AnimationSettings => TypedPlayer.TypedContent.RouteAnimation;

		/// <summary>
		/// The container is created lazily, once per floor, since ClearZoomAndPanControl drops it.
		/// It returns false, with an error logged, when there is no control. It returns false
		/// without logging before the control has loaded, and ShowRoute then defers.
		/// </summary>
		bool TryInitializeRouteContainer()
		{
			if (_routeContainer != null)
				return true;

			if (_zoomAndPanControl == null)
			{
				Logger.Error("MapPlayerView: RouteContainer requested, but there is no zoom and pan control.");
				return false;
			}

			if (_zoomAndPanControl.IsLoaded == false)
				return false;

			_routeContainer = new RouteContainer(_zoomAndPanControl)
			{
				PathPointAppearance = TypedPlayer.TypedContent.PathPointAppearance,
				DrawAnnotatedPathPointsOnly = TypedPlayer.TypedContent.DrawAnnotatedPathPointsOnly,
				PathColor = PathColor,
				PathPen = _pathPen,
				EgressColor = EgressColor,
				EgressPen = _egressPen,
				CoordinateSystems = TypedPlayer.CoordinateSystems
			};

			_routeContainer.AnimationCompleted += RouteContainer_AnimationCompleted;
			_routeContainer.BeforeAnimationStart += RouteContainer_BeforeAnimationStart;
			_routeContainer.RouteEventOccurred += RouteContainer_RouteEventOccurred;

			Panel.SetZIndex(_routeContainer, RouteContainerZIndex);

			_currentPlanViewer!.Children.Add(_routeContainer);

			return true;
		}

		async void RouteContainer_AnimationCompleted(object? sender, EventArgs e)
		{
			// Containers from earlier floors may still raise events, so only the current one is
			// handled.
			if (IsDisposed || _routeContainer != sender)
				return;

			if (_routeContainer!.EndBreadcrumb == null)
			{
				// The next floor follows InterFloorDuration counted from when the animation
				// started. With a duration of 10 s and an animation that took 6 s, it waits 4 s
				// more.
				TimeSpan elapsed = DateTime.UtcNow - _legAnimationStartTime;
				TimeSpan timeRemaining = TypedPlayer.TypedContent.InterFloorDuration - elapsed;
				await _viewModel.WaitAndTransitionToNextFloor(timeRemaining);
			}
		}

		void RouteContainer_BeforeAnimationStart(object? sender, EventArgs e)
		{
			// When RouteContainer animation reaches first breadcrumb, start floor
			LiveDataContainer container = Player.CreateEventDataContainer();
			// The start-floor event carries a fresh, empty Event in a new event-data container.
			container.Event = new Event();

			TypedPlayer.RaiseRouteEvent(RouteEventArgs.CreateStartFloor(container));
		}

		void RouteContainer_RouteEventOccurred(object? sender, RouteEventArgs e)
		{
			// Route events from the container are passed on through the player.
			TypedPlayer.RaiseRouteEvent(e);
		}

		/// <summary>
		/// None removes easing. Otherwise an existing CubicEase with the same mode is kept, and a
		/// new one is created only when the mode differs or the function is not a CubicEase.
		/// </summary>
		internal static void UpdateEasingFunction(ZoomAndPanControl zoomAndPanControl, AnimationEasingMode easingMode)
		{
			// Set zoomAndPanControl.EasingFunction if needed
			if (easingMode == AnimationEasingMode.None)
				zoomAndPanControl.EasingFunction = null;
			else
			{
				// Determine whether we need to recreate the easing function.
				EasingMode wpfEasingMode = WpfEasingModeFromSignageEasingMode(easingMode)!.Value;
				CubicEase? cubicEase = zoomAndPanControl.EasingFunction as CubicEase;
				if (cubicEase == null || cubicEase.EasingMode != wpfEasingMode)
					zoomAndPanControl.EasingFunction = new CubicEase { EasingMode = wpfEasingMode };
			}
		}

		/// <summary>
		/// Only the three easing values map to a WPF mode. None and any other value give null.
		/// </summary>
		static EasingMode? WpfEasingModeFromSignageEasingMode(AnimationEasingMode value)
		{
			switch (value)
			{
				case AnimationEasingMode.None:
					return null;
				case AnimationEasingMode.EaseInOut:
					return EasingMode.EaseInOut;
				case AnimationEasingMode.EaseIn:
					return EasingMode.EaseIn;
				case AnimationEasingMode.EaseOut:
					return EasingMode.EaseOut;
			}
			return null;
		}

		/// <summary>
		/// Tears down per-floor state: popups, the label canvas's band panel, both beacon
		/// containers, the route container and its handlers, the zap state's control, and the
		/// pending Loaded handler. The fields are set to null so that the lazy initializers build
		/// fresh objects for the next floor.
		/// </summary>
		void ClearZoomAndPanControl()
		{
			ClearPopups();

			if (_markerLabelContainer != null)
			{
				BandPanel.ReleaseBandPanel(_markerLabelContainer);
				_markerLabelContainer = null;
			}

			if (_yahBeaconContainer != null)
			{
				_yahBeaconContainer.Stop();
				_yahBeaconContainer = null;
			}

			if (_destinationBeaconContainer != null)
			{
				_destinationBeaconContainer.Stop();
				_destinationBeaconContainer = null;
			}

			if (_routeContainer != null)
			{
				_routeContainer.AnimationCompleted -= RouteContainer_AnimationCompleted;
				_routeContainer.BeforeAnimationStart -= RouteContainer_BeforeAnimationStart;
				_routeContainer.RouteEventOccurred -= RouteContainer_RouteEventOccurred;

				_routeContainer.ClearLegs();
				_routeContainer = null;
			}

			_zapState.ZoomAndPanControl = null;
			
			if (_zoomAndPanControl != null)
			{
				_zoomAndPanControl.Loaded -= ZoomAndPanControl_Loaded;
				_zoomAndPanControl = null;
			}
		}

		void ViewModel_SelectedFloorIndexChanged(object? sender, EventArgs e)
		{
			ShowSelectedFloor();
		}

		void ShowSelectedFloor()
		{
			if (IsDisposed)
				return;

			// Index must lie within _floorImages. If the image is missing it is requested, and
			// TypedPlayer_AllFloorImagesRetrieved calls this method again.
			if (_floorImages[_viewModel.SelectedFloorIndex] == null)
			{
				_waitingForFloorImage = true;
				TypedPlayer.RetrieveFloorImagesAsync(Enumerable.Repeat(_viewModel.SelectedFloorIndex, 1));
				return;
			}

			// Order matters: any pending old viewer is removed, per-floor state is cleared, and
			// only then does the current viewer become the old one and a new viewer get created.
			DisposeOldPlanViewer();
			_oldPlanType = _currentPlanType;

			ClearZoomAndPanControl();

			_currentPlanType = PlanType.Floor;
			_oldPlanViewer = _currentPlanViewer;
			_currentPlanViewer = new PilePanel();

			ImageSource floorImage = _floorImages[_viewModel.SelectedFloorIndex];

			// Custom bounds apply only when enabled and non-empty. Otherwise the floor-plan
			// padding becomes the viewer's margin.
			if (TypedPlayer.TypedContent.UseCustomViewerBounds && !TypedPlayer.TypedContent.CustomViewerBounds.IsEmpty)
			{
				var customViewerBounds = TypedPlayer.TypedContent.CustomViewerBounds;
				Canvas.SetLeft(_currentPlanViewer, customViewerBounds.Left);
				Canvas.SetTop(_currentPlanViewer, customViewerBounds.Top);
				_currentPlanViewer.Width = customViewerBounds.Width;
				_currentPlanViewer.Height = customViewerBounds.Height;
			}
			else
			{
				PaddingI padding = TypedPlayer.TypedContent.FloorPlanPadding;
				_currentPlanViewer.Margin = new Thickness(padding.Left, padding.Top, padding.Right, padding.Bottom);
			}

			// The content is sized to the image's pixel dimensions, so content coordinates match
			// image pixels. ScreenToActual relies on this.
			_zoomAndPanControl = new ZoomAndPan.ZoomAndPanControl
			{
				Content = new PilePanel
				{
					Background = new ImageBrush(floorImage),
					Width = floorImage.GetPixelWidth(),
					Height = floorImage.GetPixelHeight()
				}
			};

			Panel.SetZIndex(_zoomAndPanControl, ZoomAndPanelControlZIndex);
			// Setup continues in ZoomAndPanControl_Loaded once the control is in the visual tree.
			_zoomAndPanControl.Loaded += ZoomAndPanControl_Loaded;
			_currentPlanViewer.Children.Add(_zoomAndPanControl);

			_markerLabelContainer = new Canvas();
			Panel.SetZIndex(_markerLabelContainer, MarkerLabelContainerZIndex);
			_currentPlanViewer.Children.Add(_markerLabelContainer);

			Topology? topology = _viewModel.CurrentTopology;
			_areaContainer = topology == null ? null : new AreaContainer(topology);

			// Create you-are-here elements

			MapLocation? yahLoc = TypedPlayer.YouAreHereLocation;
			// The you-are-here elements are created only when its location is on the selected
			// floor. Its label uses the player's source event, and its text is the
			// markup-processed default text.
			if (yahLoc != null && yahLoc.FloorIndex == _viewModel.SelectedFloorIndex)
			{
				LiveDataContainer liveDataContainerYAH = Player.CreateEventDataContainer();
				liveDataContainerYAH.Event = Player.SourceEvent;
				var yahData = new MapMarkerData { Location = ContentManager.DataModel.MapLocation.FromImpl(yahLoc) };
				yahData.TextFormat = _yahProperties.TextFormat;
				yahData.StaticValue = Base.Text.EnsureFullNewLine(Player.MarkupValue(_yahProperties.DefaultText));
				MarkerViewModel yahMVM = new MarkerViewModel(yahData, liveDataContainerYAH);
				_yahTextLabel = CreateMarkerLabel(yahMVM);

				MarkerImage? yahImageData = TypedPlayer.TypedContent.YouAreHereMarkerImage;
				if (yahImageData != null)
					CreateYahImageLabel(yahImageData, yahLoc, liveDataContainerYAH);

				// The you-are-here beacon is always created here, but it pulses only when its
				// properties are animated.
				_yahBeaconContainer = CreateBeaconContainer(_yahProperties);
				Panel.SetZIndex(_yahBeaconContainer, YahBeaconContainerZIndex);

				CreateBeacon(yahMVM, _yahBeaconContainer);
				_currentPlanViewer.Children.Add(_yahBeaconContainer);

				if (_yahProperties.IsAnimated)
					_yahBeaconContainer.Start();
			}

			Children.Add(_currentPlanViewer);

			bool didTransition;
			if (_oldPlanType == PlanType.Building)
			{
				// Always dissolve to floor plan after transitioning from building plan.
				didTransition = false;
			}
			else
			{
				// The in-transition is clipped to the plan viewer. With no old viewer, as on the
				// first floor, an empty VisualBrush stands in for it. When no transition runs, the
				// old viewer is removed and marker setup is posted at once; otherwise
				// OnTransitionCompleted does both.
				TransitionData? @in = TypedPlayer.TypedContent.InTransition;

				if (@in != null)
				{
					@in.SetIsClipped(true);
					didTransition = TryPerformTransition(@in, _currentPlanViewer, () => _oldPlanViewer == null ? new VisualBrush() : null, () => _oldPlanViewer, true);
				}
				else
					didTransition = false;
			}

			if (!didTransition)
			{
				DisposeOldPlanViewer();
				AfterInitializeFloorPlanViewerAsync();
			}
		}

		/// <summary>
		/// The image URL is resolved against the player context and shown through an
		/// ImageTextConverter. A maximum size is applied only when it is positive. A non-zero
		/// offset shifts the image from its bound position through a render transform.
		/// </summary>
		void CreateYahImageLabel(ContentManager.DataModel.Wayfinding.MarkerImage yahImageData, MapLocation yahLoc, LiveDataContainer container)
		{
			var markerData = new MapMarkerData();
			markerData.Location = ContentManager.DataModel.MapLocation.FromImpl(yahLoc);
			markerData.StaticValue = DynamicUrlUtil.ToUrlString(yahImageData.ImageUrl, Player.Context);
			MarkerViewModel yahMVM = new MarkerViewModel(markerData, container);

			WpfLabelViewModel labelViewModel = new WpfLabelViewModel(markerData, Player.Context)
			{
				Converters = new[] { new ImageTextConverter() }
			};

			if (yahImageData.MaxWidth > 0)
				labelViewModel.DesignedWidth = yahImageData.MaxWidth;

			if (yahImageData.MaxHeight > 0)
				labelViewModel.DesignedHeight = yahImageData.MaxHeight;

			labelViewModel.Initialize(yahMVM.Container);
			_yahImageLabel = CreateMarkerLabel(labelViewModel, yahMVM);

			if (yahImageData.OffsetX != 0 || yahImageData.OffsetY != 0)
				_yahImageLabel.RenderTransform = new TranslateTransform(yahImageData.OffsetX, yahImageData.OffsetY);
		}

		/// <summary>
		/// Spacing, diameters and thicknesses are halved before they are passed on, so EndDiameter
		/// 60 becomes 30. Durations are read as milliseconds, and each alpha is cast to a byte.
		/// </summary>
		MarkerContainer CreateBeaconContainer(YouAreHereMarkerProperties props)
		{
			return new MarkerContainer(
				props.RingsPerIteration,
				props.RingSpacing / 2.0,
				props.BeginDiameter / 2.0,
				props.EndDiameter / 2.0,
				props.BeginThickness / 2.0,
				props.EndThickness / 2.0,
				TimeSpan.FromMilliseconds(props.Duration),
				TimeSpan.FromMilliseconds(props.IterationInterval),
				ColorUtil.Convert(props.BeginRingColor),
				ColorUtil.Convert(props.EndRingColor),
				from x in props.Alphas select (byte)x);
		}

		/// <summary>
		/// One-shot handler: it unhooks itself and applies the template before looking at the
		/// content. If the content has not loaded yet, it waits for the content's own Loaded event.
		/// </summary>
		async void ZoomAndPanControl_Loaded(object sender, RoutedEventArgs e)
		{
			ZoomAndPanControl zoomAndPanControl = (ZoomAndPanControl)sender;
			zoomAndPanControl.Loaded -= ZoomAndPanControl_Loaded;
			zoomAndPanControl.ApplyTemplate();

			if (zoomAndPanControl.Content is FrameworkElement child)
			{
				if (child.IsLoaded)
					await HandleZoomAndPanControlContentLoaded();
				else
					child.Loaded += ZoomAndPanControlContent_Loaded;
			}
		}

		async void ZoomAndPanControlContent_Loaded(object? sender, EventArgs e)
		{
			((FrameworkElement)sender!).Loaded -= ZoomAndPanControlContent_Loaded;
			await HandleZoomAndPanControlContentLoaded();
		}

		async Task HandleZoomAndPanControlContentLoaded()
		{
			if (IsDisposed)
				return;

			// A null field means the floor was already cleared, for instance by a newer floor
			// change.
			var zoomAndPanControl = _zoomAndPanControl;
			if (zoomAndPanControl == null)
				return;

			_viewModel.NotifyMapLoaded();

			FrameworkElement child = (FrameworkElement)zoomAndPanControl.Content!;
			// The minimum scale comes from the control and content sizes, so the map can be zoomed
			// out only so far. It is then scaled to fit.
			zoomAndPanControl.MinContentScale = MinContentScaleConverter.Compute(zoomAndPanControl.ActualWidth, zoomAndPanControl.ActualHeight, child.ActualWidth, child.ActualHeight);

			zoomAndPanControl.ScaleToFit();

			// The zap state gets the control only after the fit, so button state starts from the
			// fitted scale.
			_zapState.ZoomAndPanControl = _zoomAndPanControl;

			PanZoomCommand? onloadCommand = _viewModel.ComputeOnLoadPanZoomCommand();

			// An on-load command runs before any deferred route is drawn.
			if (onloadCommand != null)
				ExecutePanZoomCommand(onloadCommand);

			if (_showRouteWhenZapContentLoaded)
				await ShowRoute();
		}

		void TypedPlayer_PanZoomCommandRequested(object? sender, FieldEventArgs<PanZoomCommand> e)
		{
			ExecutePanZoomCommand(e.Value);
		}

		/// <summary>
		/// Commands need a control with content; until then they are buffered in the view model.
		/// Errors during execution are logged and swallowed. A command for another floor switches
		/// floors.
		/// </summary>
		void ExecutePanZoomCommand(PanZoomCommand panZoomCommand)
		{
			if (TryCreatePanZoomCommandHandler(out PanZoomCommandHandler? commandHandler))
			{
				try
				{
					if (commandHandler!.Execute(panZoomCommand) is PanZoomCommandHandlerResult.FloorMismatch)
						HandlePanZoomCommandFloorMismatch(panZoomCommand);
				}
				catch (Exception ex)
				{
					Logger.Error("Error executing map command.", ex);
				}
			}
			else
				_viewModel.BufferPanZoomCommand(panZoomCommand);
		}

		bool TryCreatePanZoomCommandHandler(out PanZoomCommandHandler? result)
		{
			ZoomAndPanControl control = _zoomAndPanControl!;
			
			if (control != null && control.Content != null)
			{
				int floorIndex = _viewModel.SelectedFloorIndex;
				// The handler is bound to the selected floor's coordinate system and the current
				// route container, which may be null.
				result = new PanZoomCommandHandler(control, TypedPlayer.CoordinateSystems[floorIndex], floorIndex, _routeContainer)
				{
					AnimationDuration = TypedPlayer.PanZoomCommandAnimationDuration
				};
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}

		void HandlePanZoomCommandFloorMismatch(PanZoomCommand panZoomCommand)
		{
			// If a pan/zoom command has a floor index that does not match the selected floor index, buffer the command
			// and change the selected floor index.
			if (panZoomCommand.FloorIndex >= _floorImages.Count)
			{
				// For example, floor index 3 with three floor images is out of range: an error is
				// logged and the command is dropped.
				Logger.ErrorFormat("Cannot execute map command: floor index {0} is out of range. Floor count = {1}.", panZoomCommand.FloorIndex, _floorImages.Count);
				return;
			}

			// Clone the command so that we can use a command with matching floor index for the buffered command.
			// Do this so that if the command is changed (e.g. a point is mapped to the screen) after it has been buffered,
			// then it can be retrieved when the floor is activated and applied to the map.
			var commandWithMatchingFloorIndex = (PanZoomCommand)panZoomCommand.Clone();
			// FloorIndex -1 marks the buffered copy. Changing SelectedFloorIndex then reaches
			// ShowSelectedFloor through the view model's floor-change event.
			commandWithMatchingFloorIndex.FloorIndex = -1;
			_viewModel.BufferPanZoomCommand(commandWithMatchingFloorIndex);

			_viewModel.SelectedFloorIndex = panZoomCommand.FloorIndex;
		}

		protected override void OnTransitionCompleted(TransitionPanelTransitionEventArgs e)
		{
			base.OnTransitionCompleted(e);

			// The old viewer is removed only when it is the object the transition replaced. Floor
			// plans then get their markers and route.
			if (e.OldObject == _oldPlanViewer)
			{
				DisposeOldPlanViewer();
			}

			if (_currentPlanType == PlanType.Floor)
			{
				AfterInitializeFloorPlanViewerAsync();
			}
		}

		void DisposeOldPlanViewer()
		{
			// The field is cleared before removal, so calling this again does nothing.
			Panel? planViewer = _oldPlanViewer;
			_oldPlanViewer = null;

			if (planViewer != null)
			{
				RemovePlanViewer(planViewer);
			}
		}

		/// <summary>
		/// Removing the current viewer also clears all per-floor state. Removing any other viewer
		/// only takes it out of Children.
		/// </summary>
		void RemovePlanViewer(Panel planViewer)
		{
			if (Children.Contains(planViewer))
			{
				Children.Remove(planViewer);
			}

			if (planViewer == _oldPlanViewer)
			{
				_oldPlanViewer = null;
			}
			else if (planViewer == _currentPlanViewer)
			{
				_currentPlanViewer = null;
				ClearZoomAndPanControl();
			}
		}

		void TypedPlayer_FloorImageRetrieved(object? sender, FieldEventArgs<int> e)
		{
			if (IsDisposed)
				return;

			int floor = e.Value;
			// The image is only stored here. TypedPlayer_AllFloorImagesRetrieved decides whether
			// to show a floor.
			_floorImages[floor] = WpfImageConverter.SourceFrom(TypedPlayer.ImageAt(floor));
		}

		void TypedPlayer_AllFloorImagesRetrieved(object? sender, EventArgs e)
		{
			// The initial view has priority. If it is still not ready, the view keeps waiting for
			// the next notification.
			if (_waitingForInitialView)
			{
				if (TypedPlayer.IsInitialViewReady)
				{
					_waitingForInitialView = false;
					HandleInitialViewReady();
				}
			}
			else if (_waitingForFloorImage)
			{
				_waitingForFloorImage = false;
				ShowSelectedFloor();
			}
		}

		void HandleInitialViewReady()
		{
			if (IsDisposed)
				return;

			// The floor-plan background replaces the busy background shown while waiting.
			CachedDocument? background = TypedPlayer.FloorPlanBackground;
			if (background != null)
				Background = WpfImageConverter.BrushFrom(background);

			// The floor is shown through the view model's SelectedFloorIndexChanged, handled by
			// ShowSelectedFloor.
			_viewModel.SelectedFloorIndex = TypedPlayer.InitialFloorIndex;
		}

		void InitializeSynchronization()
		{
			// Runs once per view, even though each floor change calls it.
			if (_synchronizationInitialized)
				return;

			_synchronizationInitialized = true;

			// Content may have arguments such as unique IDs of lists or markers that were hit to create a dynamic map.
			if (Player.Arguments != null && Player.Arguments.Count > 0)
			{
				TypedPlayer.UpdateDestinationMarkersFromArguments();
			}

			// FindContent by Id may return null if the content is of a different type, or if not found.
			var evListContent = string.IsNullOrEmpty(TypedPlayer.TypedContent.AssociatedEventListUniqueId)
				? null
				: Player.Context.DataHelper.FindContent(new Guid(TypedPlayer.TypedContent.AssociatedEventListUniqueId));

			// With an associated event list, the markers are refreshed in
			// HandleSynchronizedViewChanged. Without one, they are refreshed directly.
			if (evListContent != null)
				SynchronizeWith(evListContent);
			else
				_viewModel.UpdateDestinationMarkers();
		}

		protected override void HandleSynchronizedViewChanging(ContentPlayerView view)
		{
			base.HandleSynchronizedViewChanging(view);
			// The visible-events handler is removed from the view being replaced, so an old list
			// no longer updates the markers.
			if (view is LiveDataPlayerView evView)
			{
				UnhookSynchronizedViewEvents(evView);
			}
		}

		void UnhookSynchronizedViewEvents(LiveDataPlayerView? evView)
		{
			if (evView != null)
			{
				evView.VisibleEventsChanged -= AssociatedLiveDataPlayerView_VisibleEventsChanged;
			}
		}
		
		protected override void HandleSynchronizedViewChanged(ContentPlayerView view)
		{
			base.HandleSynchronizedViewChanged(view);
			// The handler is hooked onto the new live-data view, and the markers are refreshed
			// right away.
			if (view is LiveDataPlayerView evView)
			{
				evView.VisibleEventsChanged += AssociatedLiveDataPlayerView_VisibleEventsChanged;
			}
			_viewModel.UpdateDestinationMarkers();
		}

		void AssociatedLiveDataPlayerView_VisibleEventsChanged(object? sender, EventArgs e)
		{
			_viewModel.UpdateDestinationMarkers();
		}

		void AfterInitializeFloorPlanViewerAsync()
		{
			// Only start cycling routes in AfterInitializeFloorPlanViewer.
			// We don't support running this in Player.Starting event:
			//   - We want the arguments of the widget to be set;
			//   - Most player are start asynchronously.
			SynchronizationContext.Current!.Post(AfterInitializeFloorPlanViewer, null);
		}

		async void AfterInitializeFloorPlanViewer(object? state)
		{
			if (IsDisposed)
				return;

			try
			{
				// The zoom panel becomes visible only once a floor plan is set up.
				_zapState.ZoomButtonPanelVisibility = Visibility.Visible;
				_didCreateMarkers = false;
				InitializeSynchronization(); // This will call UpdateDestinationMarkers();
				if (!_didCreateMarkers)
					CreateDestinationMarkersForCurrentFloor(); // In case we are not synchronized with a data source.
				ClearPopups();
				await ShowRoute();
			}
			catch (Exception ex) // no app loop to catch unhandled exception
			{
				Logger.Error("Unexpected exception in AfterInitializeFloorPlanViewer.", ex);
			}
		}

		void TypedPlayer_PopupCommandRequested(object? sender, FieldEventArgs<PopupCommand> e)
		{
			ExecutePopupCommand(e.Value);
		}

		void ExecutePopupCommand(PopupCommand command)
		{
			// Popup commands that arrive before a plan viewer and control exist are dropped after
			// an error is logged.
			if (TryInitializePopupManager())
				_popupManager!.ExecuteCommand(command, _routeContainer);
		}

		bool TryInitializePopupManager()
		{
			if (_popupManager != null)
				return true;

			// First, verify that everything is in place to create popup manager

			if (_currentPlanViewer == null)
			{
				Logger.Error("MapPlayerView: Popup command received, but current plan viewer hasn't been created. Ignoring command.");
				return false;
			}

			if (_zoomAndPanControl == null)
			{
				Logger.Error("MapPlayerView: Popup command received, but current zoom-and-pan control hasn't been created. Ignoring command.");
				return false;
			}

			// The manager is created per floor from the view model, the control's zoom/pan
			// properties, the current plan viewer and the enclosing template view.
			var zapProps = new ZoomAndPanProperties(_zoomAndPanControl, TypedPlayer);
			_popupManager = new PopupManager(_viewModel, zapProps, _currentPlanViewer, TemplatePlayerView.GetTemplateView(this));
			return true;
		}

		void TypedPlayer_RouteCommandRequested(object? sender, FieldEventArgs<RouteCommand> e)
		{
			ExecuteRouteCommand(e.Value);
		}

		void ExecuteRouteCommand(RouteCommand command)
		{
			// Actions not listed here are ignored. A seek without a breadcrumb index is logged and
			// skipped.
			switch (command.Action)
			{
				case RouteCommandAction.SeekBreadcrumbIndex:
					if (command.BreadcrumbIndex == null)
					{
						Logger.Error("ExecuteRouteCommand: SeekBreadcrumbIndex command did not specify BreadcrumbIndex.");
						break;
					}

					SeekBreadcrumb(command.BreadcrumbIndex.Value);
					break;

				case RouteCommandAction.Pause:
					PauseRouteAnimation();
					break;

				case RouteCommandAction.Resume:
					ResumeRouteAnimation();
					break;
			}
		}

		void SeekBreadcrumb(int breadcrumbIndex)
		{
			// Route commands need a route container, which exists only after a route was drawn on
			// the current floor. Pause and resume below follow the same rule.
			if (_routeContainer == null)
			{
				Logger.Warn("MapPlayerView.SeekBreadcrumb: no route container. Ignoring request.");
				return;
			}

			_routeContainer.AnimateToBreadcrumb(breadcrumbIndex);
		}

		void PauseRouteAnimation()
		{
			if (_routeContainer == null)
			{
				Logger.Warn("MapPlayerView.PauseRouteAnimation: no route container. Ignoring request.");
				return;
			}

			_routeContainer.PauseAnimation();
		}

		void ResumeRouteAnimation()
		{
			if (_routeContainer == null)
			{
				Logger.Warn("MapPlayerView.ResumeRouteAnimation: no route container. Ignoring request.");
				return;
			}

			_routeContainer.ResumeAnimation();
		}

		protected override void Dispose(bool disposing)
		{
			// A second call does nothing.
			if (IsDisposed)
				return;

			// Managed teardown runs only when disposing. The view model is disposed in either
			// case.
			if (disposing)
			{
				ClearZoomAndPanControl();
				UnhookPlayerEvents();

				LiveDataPlayerView? evView = AssociatedLiveDataPlayerView();
				if (evView != null)
				{
					UnhookSynchronizedViewEvents(evView);
				}
			}

			_viewModel.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Attached to marker labels and beacons, so hit tests can map a visual back to its marker.
		/// </summary>
		public static readonly DependencyProperty MarkerViewModelProperty = DependencyProperty.RegisterAttached(
			"MarkerViewModel", typeof(MarkerViewModel), typeof(DependencyObject));

		public static MarkerViewModel? GetMarkerViewModel(DependencyObject o)
		{
			return (MarkerViewModel?)o.GetValue(MarkerViewModelProperty);
		}

		public static void SetMarkerViewModel(DependencyObject o, MarkerViewModel? value)
		{
			o.SetValue(MarkerViewModelProperty, value);
		}

		/// <summary>
		/// A Building old plan makes ShowSelectedFloor skip the configured in-transition.
		/// </summary>
		enum PlanType
		{
			Floor,
			Building
		}
	}
}
