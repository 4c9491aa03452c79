using System;
using System.Collections.Generic;
using System.Linq;
using Signage.Contents;
using Signage.Assets;
using Signage.Playlists;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Wayfinding;
using Signage.Scripts;
using System.ComponentModel;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;

// SignagePlayers classes for Wayfinding content
namespace Signage.Wayfinding
{
    /// <summary>
    /// Map Content player for Signage Players control
    /// </summary>
    public class MapPlayer : TypedContentPlayer<MapContent>
    {
        private bool _started = false;

        /// <summary>
        /// Name of the IsZoomControlVisible property
        /// </summary>
        public const string IsZoomControlVisiblePropertyName = "IsZoomControlVisible";
        private bool _isZoomControlVisible;

        /// <summary>
        /// Name of the IsCloseControlVisible property
        /// </summary>
        public const string IsCloseControlVisiblePropertyName = "IsCloseControlVisible";
        private bool _isCloseControlVisible;

        /// <summary>
        /// Name of the ZoomControlLeft property
        /// </summary>
        public const string ZoomControlLeftPropertyName = "ZoomControlLeft";
        private double _zoomControlLeft;

        /// <summary>
        /// Name of the ZoomControlTop property
        /// </summary>
        public const string ZoomControlTopPropertyName = "ZoomControlTop";
        private double _zoomControlTop;

        /// <summary>
        /// Name of the CloseControlLeft property
        /// </summary>
        public const string CloseControlLeftPropertyName = "CloseControlLeft";
        private double _closeControlLeft;

        /// <summary>
        /// Name of the CloseControlTop property
        /// </summary>
        public const string CloseControlTopPropertyName = "CloseControlTop";
        private double _closeControlTop;

        /// <summary>
        /// All floor indeces currently being resolved.
        /// </summary>
        private List<int> _allFloorIndeces;

        /// <summary>
        /// Name of the EventType field in an event returned from GeneratePathToEvent
        /// </summary>
        public const string RouteEventTypeFieldName = "EventType";

        /// <summary>
        /// Name of the BreadcrumbIndex field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string BreadcrumbIndexFieldName = "BreadcrumbIndex";

        /// <summary>
        /// Name of the BreadcrumbCount field in an event returned from GeneratePathToEvent.
        /// </summary>
        public const string BreadcrumbCountFieldName = "BreadcrumbCount";

        /// <summary>
        /// Name of the TimeToNextBreadcrumb field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string TimeToNextBreadcrumbFieldName = "TimeToNextBreadcrumb";

        /// <summary>
        /// Name of the BreadcrumbArriving field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string BreadcrumbArrivingFieldName = "BreadcrumbArriving";

        /// <summary>
        /// Name of the BreadcrumbDeparting field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string BreadcrumbDepartingFieldName = "BreadcrumbDeparting";

        /// <summary>
        /// Name of the BreadcrumbPopupAlignment field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string BreadcrumbPopupAlignmentFieldName = "PopupAlignment";

        /// <summary>
        /// Name of the RoutePause field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string RoutePauseFieldName = "RoutePause";

        /// <summary>
        /// Name of the MapObject field in an event returned when EventType is route.
        /// </summary>
        public const string MapObjectFieldName = "MapObject";

        /// <summary>
        /// Name of the IsYAH field in an event returned when EventType is route.
        /// </summary>
        public const string IsYahFieldName = "IsYAH";

        /// <summary>
        /// Name of the IsDestination field in an event returned when EventType is breadcrumb.
        /// </summary>
        public const string IsDestinationFieldName = "IsDestination";

        /// <summary>
        /// Gets the comparer to use when comparing two Costs.
        /// <para>
        /// Note that this value may change when arguments are added to the
        /// player.
        /// </para>
        /// </summary>
        public IComparer<Cost> CostComparer { get; private set; } = new DefaultCostComparer(RouteOptimizationMethod.Shortest);

        /// <summary>
        /// Gets the coordinate systems for the content.
        /// </summary>
        public CoordinateSystemCollection CoordinateSystems { get; } = new CoordinateSystemCollection();

        /// <summary>
        /// Initializes a new instance of the MapPlayer class.
        /// </summary>
        /// <param name="content">
        /// The SmartMap content to play.
        /// </param>
        /// <param name="state">
        /// The initial state information for the player.
        /// </param>
        public MapPlayer(MapContent content, InitialState state)
            : base(content, state)
        {
            // Retriever stays null when the content has no floor data; Routes and MarkerFromEvent
            // check for that and return empty or null instead of failing.
            Retriever = content.FloorData == null ? null : new MapDataRetriever(content, Context);

            // Replaces the field initializer's distance comparer with the content's own
            // optimization method. Arguments can still override it later through
            // UpdateCostComparer.
            CostComparer = new DefaultCostComparer(TypedContent.OptimizationMethod);

            // PathDrawBehavior keeps its default value unless floor data supplies one. Later calls
            // may overwrite it from arguments.
            if (TypedContent.FloorData != null)
            {
                PathDrawBehavior = TypedContent.FloorData.PathDrawBehavior;
            }

            // Populate properties based on the map and control's current settings.
            IsZoomControlVisible = content.IsInteractive && content.CanUserZoom;
            // Both controls are shown only when the content is interactive and also allows that
            // specific user action.
            IsCloseControlVisible = content.IsInteractive && content.CanUserClose;
            // These setters raise PropertyChanged only when the value changes. At construction the
            // fields are still 0, so a location of (0,0) raises nothing.
            ZoomControlLeft = content.ZoomControlLocation.X;
            ZoomControlTop = content.ZoomControlLocation.Y;
            CloseControlLeft = content.CloseControlLocation.X;
            CloseControlTop = content.CloseControlLocation.Y;
        }

        /// <summary>
        /// Gets the assets as a TypedContentAssets.
        /// </summary>
        private WayfindingAssets TypedAssets
        {
            get
            {
                return (WayfindingAssets)Assets;
            }
        }

        /// <summary>
        /// Gets the object used to retrieve nearest route events based on a map.
        /// </summary>
        private MapDataRetriever Retriever { get; }

        /// <summary>
        /// Gets path draw behavior.
        /// </summary>
        public FloorData.MultiplePathDrawBehavior PathDrawBehavior { get; private set; }

        /// <summary>
        /// Gets whether or not the map can be zoomed or panned by the user
        /// (as opposed to programatically).
        /// </summary>
        public bool IsMapGesturable
        {
            get
            {
                var scheduledContent = ScheduledContent;

                // With no scheduled content, gestures are off.
                if (scheduledContent == null)
                {
                    return false;
                }

                bool canPanZoom;
                // When the CanPanZoom variable is missing or cannot be read as a bool, gestures
                // default to enabled. They are disabled only when the variable is explicitly
                // false.
                if (!scheduledContent.TryGetTypedVariable<bool>("CanPanZoom", false, out canPanZoom))
                {
                    return true;
                }

                return canPanZoom;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to display the zoom control.
        /// </summary>
        public bool IsZoomControlVisible
        {
            get
            {
                return _isZoomControlVisible;
            }
            set
            {
                if (_isZoomControlVisible != value)
                {
                    _isZoomControlVisible = value;
                    InvokePropertyChanged(MapPlayer.IsZoomControlVisiblePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to display the close control.
        /// </summary>
        public bool IsCloseControlVisible
        {
            get
            {
                return _isCloseControlVisible;
            }
            set
            {
                if (_isCloseControlVisible != value)
                {
                    _isCloseControlVisible = value;
                    InvokePropertyChanged(MapPlayer.IsCloseControlVisiblePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the left position of the zoom control
        /// </summary>
        public double ZoomControlLeft
        {
            get
            {
                return _zoomControlLeft;
            }
            set
            {
                if (_zoomControlLeft != value)
                {
                    _zoomControlLeft = value;
                    InvokePropertyChanged(MapPlayer.ZoomControlLeftPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the top position of the zoom control.
        /// </summary>
        public double ZoomControlTop
        {
            get
            {
                return _zoomControlTop;
            }
            set
            {
                if (_zoomControlTop != value)
                {
                    _zoomControlTop = value;
                    InvokePropertyChanged(MapPlayer.ZoomControlTopPropertyName);
                }
            }
        }
        /// <summary>
        /// Gets or sets the left position of the close control.
        /// </summary>
        public double CloseControlLeft
        {
            get
            {
                return _closeControlLeft;
            }
            set
            {
                if (_closeControlLeft != value)
                {
                    _closeControlLeft = value;
                    InvokePropertyChanged(MapPlayer.CloseControlLeftPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the top position of the close control.
        /// </summary>
        public double CloseControlTop
        {
            get
            {
                return _closeControlTop;
            }
            set
            {
                if (_closeControlTop != value)
                {
                    _closeControlTop = value;
                    InvokePropertyChanged(MapPlayer.CloseControlTopPropertyName);
                }
            }
        }

        /// <summary>
        /// Called when a single argument is set.
        /// <para>
        /// Wraps the argument in a query and sends it as a message.
        /// </para>
        /// </summary>
        /// <param name="name">
        /// The name of the argument.
        /// </param>
        /// <param name="value">
        /// The value of the argument.
        /// </param>
        protected override void HandleSetArgument(string name, string value)
        {
            // Arguments that arrive after disposal are dropped instead of being forwarded as a
            // message.
            if (IsDisposed)
            {
                return;
            }

            // A single argument is sent as a one-pair query, so it goes through the same
            // SendMessage pipeline as a full query.
            var container = new QueryContainer();
            container.Pairs[name] = value;

            SendMessage(container);
        }

        /// <summary>
        /// Tries to create a RouteCommand from the specified statement.
        /// </summary>
        /// <param name="statement">
        /// The statement to interpret.
        /// </param>
        /// <param name="result">
        /// If successful, a RouteCommand; otherwise, null.
        /// </param>
        /// <returns>
        /// Value indicating whether or not the command was successfully created.
        /// </returns>
        private bool TryCreateRouteCommand(ScriptStatement statement, out RouteCommand result)
        {
            var parser = new RouteCommandParser(TypedContent, Context);
            return parser.TryCreate(statement, out result);
        }

        /// <summary>
        /// Tries to create a PopupCommand from the specified statement.
        /// </summary>
        /// <param name="statement">
        /// The statement to interpret.
        /// </param>
        /// <param name="result">
        /// If successful, a PopupCommand; otherwise, null.
        /// </param>
        /// <returns>
        /// Value indicating whether or not the command was successfully created.
        /// </returns>
        private bool TryCreatePopupCommand(ScriptStatement statement, out PopupCommand result)
        {
            var parser = new PopupCommandParser();
            return parser.TryCreate(statement, out result);
        }

        /// <summary>
        /// Tries to create a PanZoomCommand from the specified statement.
        /// </summary>
        /// <param name="statement">
        /// The statement to interpret.
        /// </param>
        /// <param name="result">
        /// If successful, a PanZoomCommand; otherwise, null.
        /// </param>
        /// <returns>
        /// Value indicating whether or not the command was successfully created.
        /// </returns>
        private bool TryCreatePanZoomCommand(ScriptStatement statement, out PanZoomCommand result)
        {
            var parser = new PanZoomCommandParser();
            return parser.TryCreate(statement, out result);
        }

        /// <summary>
        /// Sends a message that applies arguments to current content.
        /// </summary>
        public override void SendMessage(QueryContainer arguments)
        {
            if (IsDisposed)
            {
                return;
            }

            // The base class must apply the arguments first, because the three updates below read
            // from Arguments.
            base.SendMessage(arguments);

            // Order matters here. The comparer and path behavior are refreshed before the route
            // destinations are recomputed from the same arguments.
            UpdateCostComparer();
            UpdatePathDrawBehavior();
            UpdateRouteDestinationsFromArguments();

            // A reset request raises MapResetRequested and skips the initial-script pan/zoom
            // commands entirely.
            if (MapDataRetriever.IsResetRequest(arguments))
            {
                OnMapResetRequested(EventArgs.Empty);
                return;
            }

            // Each statement in the arguments' _onload script is run as a pan/zoom command, and
            // the commands are raised in order.
            foreach (ScriptStatement statement in InitialScriptFromArguments)
            {
                PanZoomCommand command;
                if (TryCreatePanZoomCommand(statement, out command))
                {
                    OnPanZoomCommandRequested(FieldEventArgs.Create(command));
                }
                else
                {
                    Logging.Logger.WarnFormat("MapPlayer: Failed to create PanZoomCommand from statement \"{0}\". Ignoring.", statement);
                    // The first statement that is not a pan/zoom command stops processing.
                    // Statements after it are not raised, even if they are valid.
                    return;
                }
            }
        }

        /// <summary>
        /// Updates DestinationMarkers based on Arguments.
        /// </summary>
        public void UpdateDestinationMarkersFromArguments()
        {
            UpdateDestinationMarkers(Arguments);
        }

        private IEnumerable<GeneratedMapMarkerData> _destinationMarkers = Enumerable.Empty<GeneratedMapMarkerData>();

        /// <summary>
        /// Gets a collections of destinations currently being displayed on top of the map.
        /// </summary>
        public IEnumerable<GeneratedMapMarkerData> DestinationMarkers
        {
            get
            {
                return _destinationMarkers;
            }
            private set
            {
                // Null is treated the same as an empty marker set, so clearing with null and
                // clearing with empty behave identically.
                if (value == null)
                {
                    value = Enumerable.Empty<GeneratedMapMarkerData>();
                }

                // If the destinations are currently empty, make sure the new destinations are,
                // and vice versa. Otherwise, check destinations for equality.
                if (! _destinationMarkers.SequenceEqual(value))
                {
                    CoerceDestinationMarkers(value);
                }
            }
        }

        /// <summary>
        /// Coerces the markers to the specified value.
        /// </summary>
        /// <param name="value">
        /// The new markers.
        /// </param>
        private void CoerceDestinationMarkers(IEnumerable<GeneratedMapMarkerData> value)
        {
            // The markers are materialized with ToList so that later reads and SequenceEqual
            // checks see a fixed snapshot, not a lazy query that is evaluated again.
            _destinationMarkers = (value ?? Enumerable.Empty<GeneratedMapMarkerData>()).ToList();
            OnDestinationMarkersChanged(EventArgs.Empty);
        }

        private IEnumerable<GeneratedMapMarkerData> _routeDestinations = Enumerable.Empty<GeneratedMapMarkerData>();

        /// <summary>
        /// Gets a collections of destinations currently being displayed as part of a route on top of the map.
        /// </summary>
        public IEnumerable<GeneratedMapMarkerData> RouteDestinations
        {
            get
            {
                return _routeDestinations;
            }
        }

        /// <summary>
        /// Sets the route destinations to the specified value.
        /// </summary>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="endBreadcrumbIndex">
        /// Optional. The index of the expected breadcrumb that will mark the end of the route, or null.
        /// </param>
        private void SetRouteDestinations(IEnumerable<GeneratedMapMarkerData> value, int? endBreadcrumbIndex)
        {
            if (value == null)
            {
                value = Enumerable.Empty<GeneratedMapMarkerData>();
            }

            // DestinationMarkers is always updated before route destinations, so its changed event
            // fires before RouteDestinationsChanged.
            DestinationMarkers = value;

            // A change in only the end breadcrumb index still counts as a route change, even when
            // the markers are equal.
            if (! _routeDestinations.SequenceEqual(value) || endBreadcrumbIndex != EndBreadcrumbIndex)
            {
                CoerceRouteDestinations(value, endBreadcrumbIndex);
            }
        }

        /// <summary>
        /// Coerces the route markers to the specified value.
        /// </summary>
        /// <param name="value">
        /// The new markers.
        /// </param>
        /// <param name="endBreadcrumbIndex">
        /// Optional. The index of the expected breadcrumb that will mark the end of the route, or null.
        /// </param>
        private void CoerceRouteDestinations(IEnumerable<GeneratedMapMarkerData> value, int? endBreadcrumbIndex)
        {
            // EndBreadcrumbIndex is set before the event is raised, so handlers see the markers
            // and the index together.
            _routeDestinations = (value ?? Enumerable.Empty<GeneratedMapMarkerData>()).ToList();
            EndBreadcrumbIndex = endBreadcrumbIndex;
            OnRouteDestinationsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when RouteDestinations has changed.
        /// </summary>
        public event EventHandler RouteDestinationsChanged;

        /// <summary>
        /// Raises the RouteDestinationsChanged event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected virtual void OnRouteDestinationsChanged(EventArgs e)
        {
            if (RouteDestinationsChanged != null)
            {
                RouteDestinationsChanged(this, e);
            }
        }

        /// <summary>
        /// Gets the expected index of the breadcrumb that will mark the end of the route, or null.
        /// </summary>
        public int? EndBreadcrumbIndex { get; private set; } = null;

        /// <summary>
        /// Executes a SetMarkers command.
        /// </summary>
        /// <param name="statement">
        /// The statement with the request arguments.
        /// </param>
        private void ExecuteSetMarkersScript(ScriptStatement statement)
        {
            // A SetMarkers statement without a query argument is logged and ignored; it does not
            // clear the markers.
            if (statement.ArgCountEquals(0))
            {
                Logging.Logger.Warn("MapPlayer.ExecuteScript: SetMarkers request did not specify the query. Ignoring.");
                return;
            }

            var arguments = QueryContainer.FromString(statement.Args[0]);
            UpdateDestinationMarkers(arguments);
        }

        /// <summary>
        /// Updates the DestinationMarkers property.
        /// </summary>
        private void UpdateDestinationMarkers(QueryContainer arguments)
        {
            IEnumerable<GeneratedMapMarkerData> result;
            // When the query cannot be parsed, the current markers stay as they are.
            if (TryGetMarkersFromArguments(arguments, out result))
            {
                DestinationMarkers = result;
            }
        }

        /// <summary>
        /// Tries to get the tuple indicating nearest route event data from the specified
        /// arguments. Sets nearest to null if an error occurs.
        /// </summary>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <param name="result">
        /// If successful, the markers to display; otherwise null.
        /// </param>
        /// <returns>
        /// Value indicating whether or not the query was successfully parsed.
        /// </returns>
        private bool TryGetMarkersFromArguments(QueryContainer arguments, out IEnumerable<GeneratedMapMarkerData> result)
        {
            // A new processor is created on every call, so no parsing state carries over from one
            // query to the next.
            return (new MapMarkerQueryProcessor(TypedContent, Context, Settings.DownloadService))
                .TryGetMarkersFromArguments(arguments, out result);
        }

        /// <summary>
        /// Occurs when DestinationMarkers has changed.
        /// </summary>
        public event EventHandler DestinationMarkersChanged;

        /// <summary>
        /// Raises the DestinationMarkersChanged event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected virtual void OnDestinationMarkersChanged(EventArgs e)
        {
            if (DestinationMarkersChanged != null)
            {
                DestinationMarkersChanged(this, e);
            }
        }

        /// <summary>
        /// Occurs when a map reset was requested.
        /// </summary>
        public event EventHandler MapResetRequested;

        /// <summary>
        /// Raises the MapResetRequested event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected virtual void OnMapResetRequested(EventArgs e)
        {
            if (MapResetRequested != null)
            {
                MapResetRequested(this, e);
            }
        }


        /// <summary>
        /// Occurs when PanZoomCommand was requested.
        /// </summary>
        public event EventHandler<FieldEventArgs<PanZoomCommand>> PanZoomCommandRequested;

        /// <summary>
        /// Raises the PanZoomCommandRequested event.
        /// </summary>
        /// <param name="e">
        /// An FieldEventArgs that contains the event data.
        /// </param>
        protected virtual void OnPanZoomCommandRequested(FieldEventArgs<PanZoomCommand> e)
        {
            if (PanZoomCommandRequested != null)
            {
                PanZoomCommandRequested(this, e);
            }
        }

        /// <summary>
        /// Occurs when PopupCommand was requested.
        /// </summary>
        public event EventHandler<FieldEventArgs<PopupCommand>> PopupCommandRequested;

        /// <summary>
        /// Raises the PopupCommandRequested event.
        /// </summary>
        /// <param name="e">
        /// An FieldEventArgs that contains the event data.
        /// </param>
        protected virtual void OnPopupCommandRequested(FieldEventArgs<PopupCommand> e)
        {
            if (PopupCommandRequested != null)
            {
                PopupCommandRequested(this, e);
            }
        }

        /// <summary>
        /// Occurs when a RouteCommand was requested.
        /// </summary>
        public event EventHandler<FieldEventArgs<RouteCommand>> RouteCommandRequested;

        /// <summary>
        /// Raises the RouteCommandRequested event.
        /// </summary>
        /// <param name="e">
        /// An FieldEventArgs that contains the event data.
        /// </param>
        protected virtual void OnRouteCommandRequested(FieldEventArgs<RouteCommand> e)
        {
            if (RouteCommandRequested != null)
            {
                RouteCommandRequested(this, e);
            }
        }

        /// <summary>
        /// When implemented by a deriving class, allows derivers to perform work when
        /// a play request is received.
        /// </summary>
        /// <returns>
        /// Value indicating the result of the request.
        /// </returns>
        protected override PlayRequestResult HandlePlayRequested()
        {
            // Replacing the assets fires HandleAssetsChanging/Changed, which rewires the image
            // events before any retrieval starts below.
            SetAssets(new WayfindingAssets(TypedContent, Context));
            // This repeats the argument updates done in SendMessage, because play can start
            // without any SendMessage call.
            UpdateCostComparer();
            UpdatePathDrawBehavior();
            UpdateRouteDestinationsFromArguments();
            // The initial pan/zoom command must be computed before the assets load, so it is ready
            // when Start runs.
            ComputeInitialPanZoomCommand();
            TypedAssets.RetrieveBackgroundsAsync();
            // Only the initial floor is requested here. Start is triggered either by the busy
            // background arriving or by this floor's image arriving.
            RetrieveFloorImagesAsync(Enumerable.Repeat(InitialFloorIndex, 1));

            // Wait: play is confirmed later, when Start is called from one of the retrieval
            // handlers.
            return PlayRequestResult.Wait;
        }

        /// <summary>
        /// Retrieves the images for floors at the specified indeces.
        /// </summary>
        /// <param name="indeces">
        /// The indeces of the images to retrieve, or null to start synchronizing
        /// the map's start.
        /// </param>
        /// <remarks>
        /// Must be called before the first call to Start on the base class.
        /// </remarks>
        public void RetrieveFloorImagesAsync(IEnumerable<int> indeces)
        {
            // Null clears the pending set, so AllFloorImagesRetrieved will not fire for earlier
            // requests.
            if (indeces == null)
            {
                _allFloorIndeces = null;
                return;
            }

            // Duplicates are removed so that each retrieved index clears exactly one entry. For
            // example, [2,2,3] becomes [2,3] and finishes after two callbacks.
            _allFloorIndeces = indeces.Distinct().ToList();
            TypedAssets.RetrieveFloorImagesAsync(_allFloorIndeces);
        }

        /// <summary>
        /// Performs work appropriate for the specified script statement.
        /// </summary>
        /// <param name="statement">
        /// The statement to run.
        /// </param>
        /// <param name="reason">
        /// The reason for playing the statement.
        /// </param>
        /// <returns>
        /// True if script was successfully executed; False if no script was
        /// executed.
        /// </returns>
        internal override bool ExecuteScript(ScriptStatement statement, PlayReason reason)
        {
            // SetMarkers is checked first, so a route, popup or pan/zoom parser never sees that
            // statement.
            if (statement.MethodEquals("SetMarkers"))
            {
                ExecuteSetMarkersScript(statement);
                return true;
            }

            RouteCommand routeCommand;
            // A route command changes the markers before the event is raised, so handlers see the
            // updated state.
            if (TryCreateRouteCommand(statement, out routeCommand))
            {
                ExecuteRouteCommand(routeCommand);
                OnRouteCommandRequested(FieldEventArgs.Create(routeCommand));
                return true;
            }

            PopupCommand popupCommand;
            if (TryCreatePopupCommand(statement, out popupCommand))
            {
                OnPopupCommandRequested(FieldEventArgs.Create(popupCommand));
                return true;
            }

            PanZoomCommand panZoomCommand;
            if (TryCreatePanZoomCommand(statement, out panZoomCommand))
            {
                OnPanZoomCommandRequested(FieldEventArgs.Create(panZoomCommand));
                return true;
            }

            // Statements none of these parsers accept fall through to the base class.
            return base.ExecuteScript(statement, reason);
        }

        /// <summary>
        /// Executes the specified route command.
        /// </summary>
        /// <param name="routeCommand">
        /// The command to execute.
        /// </param>
        private void ExecuteRouteCommand(RouteCommand routeCommand)
        {
            switch (routeCommand.Action)
            {
            // Clear bypasses the equality checks and always raises both changed events, even when
            // the markers are already empty.
            case RouteCommandAction.Clear:
                CoerceDestinationMarkers(Enumerable.Empty<GeneratedMapMarkerData>());
                CoerceRouteDestinations(Enumerable.Empty<GeneratedMapMarkerData>(), null);
                break;

            // Show also forces both events and takes the breadcrumb index from the command.
            case RouteCommandAction.Show:
                CoerceDestinationMarkers(routeCommand.Destinations);
                CoerceRouteDestinations(routeCommand.Destinations, routeCommand.BreadcrumbIndex);
                break;
            }
        }

        /// <summary>
        /// Updates the RouteDestinations property by processing the current Arguments.
        /// </summary>
        private void UpdateRouteDestinationsFromArguments()
        {
            IEnumerable<GeneratedMapMarkerData> value;
            if (TryGetMarkersFromArguments(Arguments, out value))
            {
                // Routes built from arguments never carry an end breadcrumb index.
                SetRouteDestinations(value, null);
            }
        }

        /// <summary>
        /// Gets a GeneratedRoute to each of the locations in mapLocations.
        /// </summary>
        /// <param name="mapLocations">
        /// The locations in the map. If no YAH location is configured
        /// for a map, the first map location is used as the starting point.
        /// </param>
        /// <returns>
        /// An enumerable of GeneratedRoute objects.
        /// </returns>
        public IEnumerable<Route> Routes(IEnumerable<MapLocation> mapLocations)
        {
            if (Retriever != null)
            {
                return Retriever.Routes(mapLocations, CostComparer, PathDrawBehavior);
            }
            else
            {
                return Enumerable.Empty<Route>();
            }
        }

        /// <summary>
        /// Gets the marker for the specified event.
        /// </summary>
        /// <param name="ev">
        /// The event to get the marker for.
        /// </param>
        /// <returns>
        /// The marker for the event, or null.
        /// </returns>
        public GeneratedMapMarkerData MarkerFromEvent(Event ev)
        {
            if (Retriever == null) return null;
            else return Retriever.MarkerFromEvent(ev);
        }

        /// <summary>
        /// Called when Assets is changing.
        /// </summary>
        protected override void HandleAssetsChanging()
        {
            // Handlers are detached from the old assets before the swap, so retrieval callbacks
            // from the old assets stop reaching this player.
            if (TypedAssets != null)
            {
                TypedAssets.FloorImageRetrieved -= new EventHandler<FieldEventArgs<int>>(TypedAssets_FloorImageRetrieved);
                TypedAssets.BusyBackgroundRetrieved -= new EventHandler(TypedAssets_BusyBackgroundRetrieved);
            }
            base.HandleAssetsChanging();
        }

        /// <summary>
        /// Called when Assets has changed.
        /// </summary>
        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.FloorImageRetrieved += new EventHandler<FieldEventArgs<int>>(TypedAssets_FloorImageRetrieved);
                TypedAssets.BusyBackgroundRetrieved += new EventHandler(TypedAssets_BusyBackgroundRetrieved);
            }
            base.HandleAssetsChanged();
        }

        /// <summary>
        /// Gets the busy background image.
        /// </summary>
        public CachedDocument BusyBackgroundImage
        {
            get
            {
                var assets = TypedAssets;
                return assets == null ? null : assets.BusyBackground;
            }
        }

        /// <summary>
        /// Called when a busy background image has been retrieved.
        /// </summary>
        /// <param name="sender">
        /// The object instance that raised the event causing sender to call this method.
        /// </param>
        /// <param name="e">
        /// Contains the event data for the event.
        /// </param>
        private void TypedAssets_BusyBackgroundRetrieved(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // The work is marshalled with BeginInvoke, so _started is read and written on a single
            // thread and not in the retrieval callback.
            BeginInvoke(new Action(HandleBusyBackgroundRetrieved));
        }

        private void HandleBusyBackgroundRetrieved()
        {
            if (IsDisposed)
            {
                return;
            }
            // Start runs at most once, whichever of the busy background or the floor images
            // arrives first.
            if (! _started)
            {
                _started = true;
                // This will trigger the start behaviors, which will show the busy screen.
                Start();
            }
        }


        /// <summary>
        /// Called when a floor image has been retrieved for a particular floor.
        /// </summary>
        private void TypedAssets_FloorImageRetrieved(object sender, FieldEventArgs<int> e)
        {
            // Unlike the busy-background handler, there is no disposal check here;
            // HandleFloorImageRetrieved checks disposal after the marshal.
            BeginInvoke(new Action<FieldEventArgs<int>>(HandleFloorImageRetrieved), e);
        }

        /// <summary>
        /// Handles when a floor image has been retrieved for a particular floor.
        /// </summary>
        private void HandleFloorImageRetrieved(FieldEventArgs<int> e)
        {
            if (IsDisposed)
            {
                return;
            }
            // Notify anyone that wants to know all of the floor images are available.
            bool raiseAll = false;

            // A null set means no request is pending, so nothing counts toward
            // AllFloorImagesRetrieved.
            if (_allFloorIndeces != null)
            {
                _allFloorIndeces.Remove(e.Value);
                // The last pending index raises AllFloorImagesRetrieved. The set is then cleared
                // so the event fires once per request.
                if (_allFloorIndeces.Count == 0)
                {
                    raiseAll = true;
                    _allFloorIndeces = null;
                }
            }

            // Per-floor and all-floor events are raised only after Start. Images that arrive
            // earlier produce no event, apart from the Start they trigger.
            if (_started)
            {
                // This case happens when the busy screen is down, but
                // not all images have been loaded.
                OnFloorImageRetrieved(e);

                if (raiseAll)
                {
                    OnAllFloorImagesRetrieved(EventArgs.Empty);
                }
                return;
            }

            // Before Start, only completing the whole requested set starts the player. A single
            // image among several does not.
            if (raiseAll)
            {
                _started = true;
                // This will trigger the start behaviors, which will start a timer
                // used to resync the internal clock of the trigger handler.
                Start();
            }
        }

        /// <summary>
        /// Gets whether or not all the floor images have been retrieved and
        /// match the player's existing configuration.
        /// </summary>
        public bool HaveAllFloorImages
        {
            get
            {
                var assets = TypedAssets;
                return assets != null && assets.HaveAllFloorImages;
            }
        }

        /// <summary>
        /// Occurs when a floor image has been resolved for a given floor.
        /// </summary>
        public event EventHandler<FieldEventArgs<int>> FloorImageRetrieved;

        /// <summary>
        /// Raises the FloorImageRetrieved event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected virtual void OnFloorImageRetrieved(FieldEventArgs<int> e)
        {
            if (FloorImageRetrieved != null)
            {
                FloorImageRetrieved(this, e);
            }
        }

        /// <summary>
        /// Occurs when all floor images have been resolved.
        /// </summary>
        public event EventHandler AllFloorImagesRetrieved;

        /// <summary>
        /// Raises the AllFloorImagesRetrieved event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        protected virtual void OnAllFloorImagesRetrieved(EventArgs e)
        {
            if (AllFloorImagesRetrieved != null)
            {
                AllFloorImagesRetrieved(this, e);
            }
        }

        /// <summary>
        /// Gets the floor images in order.
        /// </summary>
        public IEnumerable<CachedDocument> FloorImages
        {
            get
            {
                return TypedAssets?.FloorImages;
            }
        }

        /// <summary>
        /// Gets the floor index of the you-are-here location, or 0.
        /// </summary>
        public int InitialFloorIndex
        {
            get
            {
                // With no you-are-here location, floor 0 is both the first image loaded and the
                // one IsInitialViewReady checks.
                return YouAreHereLocation?.FloorIndex ?? 0;
            }
        }

        /// <summary>
        /// Gets the floor image at the specified index if it was retrieved,
        /// or null.
        /// </summary>
        /// <param name="index">
        /// The index of the image to return.
        /// </param>
        /// <returns>
        /// The ContentInterface for the image at index, or null.
        /// </returns>
        public CachedDocument ImageAt(int index)
        {
            // TypedAssets is not null-checked here, so this must be called only after play has
            // been requested and assets are set.
            return TypedAssets.FloorImageAt(index);
        }

        /// <summary>
        /// Gets a value indicating whether or not the background and the
        /// initial floor image are ready for use with a view model.
        /// </summary>
        public bool IsInitialViewReady
        {
            get
            {
                // This also dereferences TypedAssets without a null check.
                if (! TypedAssets.IsBackgroundReady)
                {
                    return false;
                }
                // ElementAt throws if the floor image list has fewer entries than
                // InitialFloorIndex + 1.
                var intendedImage = this.FloorImages?.ElementAt(InitialFloorIndex);
                return intendedImage != null;
            }
        }

        /// <summary>
        /// Gets the background image for all floors.
        /// </summary>
        public CachedDocument FloorPlanBackground
        {
            get
            {
                return TypedAssets?.FloorPlanBackground;
            }
        }

        /// <summary>
        /// Finds you-are-here marker properties.
        /// </summary>
        private YouAreHereMarkerProperties FindYouAreHereProperties()
        {
            YouAreHereMarkerProperties you = null;
            if (TypedContent != null)
            {
                you = TypedContent.YouAreHereProperties;
            }

            // Callers always receive a properties object; the defaults are used when the content
            // has none.
            if (you == null)
            {
                you = new YouAreHereMarkerProperties();
            }

            return you;
        }

        /// <summary>
        /// Gets the you-are-here location if there is one, or null.
        /// </summary>
        public MapLocation YouAreHereLocation
        {
            get
            {
                return TypedContent.YouAreHereLocation?.ToImpl();
            }
        }

        /// <summary>
        /// Updates CostComparer based on Arguments.
        /// </summary>
        private void UpdateCostComparer()
        {
            var comparer = MapDataRetriever.CostComparerFromArguments(Arguments);
            // A null comparer means the arguments did not specify one, so the previous comparer is
            // kept instead of being reset.
            if (comparer != null)
            {
                CostComparer = comparer;
            }
        }

        /// <summary>
        /// Updates PathDrawBehavior based on Arguments.
        /// </summary>
        private void UpdatePathDrawBehavior()
        {
            var behavior = MapDataRetriever.PathDrawBehaviorFromArguments(Arguments);
            // As with the comparer, a missing behavior leaves the current value in place.
            if (behavior != null)
            {
                PathDrawBehavior = behavior.Value;
            }
        }

        /// <summary>
        /// Gets the initial PanZoomCommand, if one was provided; otherwise null.
        /// </summary>
        public PanZoomCommand InitialPanZoomCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines what the InitialPanZoomCommand should be from the content's initialization script.
        /// </summary>
        private void ComputeInitialPanZoomCommand()
        {
            var script = InitialScriptFromArguments;

            // Arguments take precedence. The content variables' _onload is used only when the
            // arguments give no statements.
            if (! script.Any())
            {
                script = InitialScriptFromVariables;
            }

            // We only support one pan/zoom command at this point.
            var statement = script.FirstOrDefault();
            // Both scripts are empty, so InitialPanZoomCommand keeps its previous value.
            if (statement == null) return;

            PanZoomCommand command;
            if (TryCreatePanZoomCommand(statement, out command))
            {
                // Only the first statement is used, and it is used only if it is a pan/zoom
                // command. Any other statements are ignored.
                InitialPanZoomCommand = command;
            }
            else
            {
                Logging.Logger.WarnFormat("MapPlayer: Failed to create PanZoomCommand from statement \"{0}\". Ignoring.", statement);
            }
        }

        /// <summary>
        /// Gets the initial script provided by the URL query string, or
        /// or an empty script as appropriate.
        /// </summary>
        private Script InitialScriptFromArguments
        {
            get
            {
                var arguments = Arguments;
                if (arguments != null)
                {
                    string text;
                    if (arguments.Pairs.TryGetValue(OnLoadKey, out text))
                    {
                        // The argument value is URL-decoded before parsing. The variable value in
                        // InitialScriptFromVariables is not.
                        text = Uri.UnescapeDataString(text);
                        return ParseInitialScript(text);
                    }
                }

                return Script.Empty;
            }
        }

        /// <summary>
        /// Gets the key to specify an initial pan/zoom command.
        /// </summary>
        private const string OnLoadKey = "_onload";

        /// <summary>
        /// Gets the initial script provided by the content's public variables,
        /// or an empty script as appropriate.
        /// </summary>
        private Script InitialScriptFromVariables
        {
            get
            {
                var scheduledContent = ScheduledContent;
                if (scheduledContent != null)
                {
                    string text;
                    if (scheduledContent.TryGetVariableValue(OnLoadKey, false, out text))
                    {
                        return ParseInitialScript(text);
                    }
                }

                return Script.Empty;
            }
        }

        /// <summary>
        /// Parses the statement(s) in the specified text.
        /// </summary>
        /// <param name="initialStatementText">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// Any statements successfully parsed, or empty.
        /// </returns>
        private Script ParseInitialScript(string initialStatementText)
        {
            ScriptParser parser = new ScriptParser(initialStatementText, this.Container);
            var script = parser.Script;
            // Unparseable text yields an empty script, which is logged and returned so the caller
            // falls back or does nothing.
            if (! script.Any())
            {
                Logging.Logger.WarnFormat("MapPlayer: Failed to parse OnLoad statement \"{0}\". Ignoring.", initialStatementText);
            }
            return script;
        }

        /// <summary>
        /// Gets the amount of time to animate a pan/zoom command.
        /// </summary>
        public TimeSpan PanZoomCommandAnimationDuration
        {
            get
            {
                // The default is 0.6 s whenever the variable is missing or is not a number.
                double durationSeconds = 0.6;
                
                string text;
                if (Context.TryGetVariableValue("MapAnimationDuration", out text))
                {
                    double value;
                    // This parses in the current culture, so a value such as "0.5" depends on the
                    // locale's decimal separator.
                    if (double.TryParse(text, out value))
                    {
                        durationSeconds = value;
                    }
                    else
                    {
                        Logging.Logger.WarnFormat("MapPlayer: Unable to parse {0} variable value \"{1}\". Ignoring.", "MapAnimationDuration", text);
                    }
                }

                return TimeSpan.FromSeconds(durationSeconds);
            }
        }

        /// <summary>
        /// Gets a topology associated with the specified floor index, if there is one; otherwise null.
        /// </summary>
        /// <param name="floorIndex">
        /// Zero-based index to the building floor under question.
        /// </param>
        /// <returns>
        /// Topology the specified floor index if there is one; oterwise null.
        /// </returns>
        public Topology TopologyForFloor(int floorIndex)
        {
            // TypedContent.FloorData may be null, as the constructor allows; there is no topology
            // then.
            if (TypedContent.FloorData == null)
            {
                return null;
            }
            return TypedContent.FloorData.GetTopology(floorIndex);
        }


        /// <summary>
        /// Raises a route event relevant to this map.
        /// </summary>
        /// <param name="e">
        /// The route event to raise.
        /// </param>
        public void RaiseRouteEvent(RouteEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            // Every route trigger's behavior is invoked with the event's container. The event is
            // not filtered further here.
            TriggerHandler.InvokeBehaviors(RouteTriggers.Select(trigger => trigger.Behavior), e.Container, PlayReason.FromRouteTrigger());
        }

        /// <summary>
        /// Gets a collection of triggers that represent events when something happens in the context of this content.
        /// </summary>
        private IEnumerable<TriggeredBehavior> RouteTriggers
        {
            get
            {
                return TriggerHandler.TriggersWithEventType<RouteTriggerEvent>();
            }
        }
    }
}
