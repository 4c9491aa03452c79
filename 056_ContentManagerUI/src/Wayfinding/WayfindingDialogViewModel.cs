// The wayfinding editor works on the data model's map locations, paths and assets (009 holds others of the same names).
using MapLocation = ContentManager.DataModel.MapLocation;
using Path = ContentManager.DataModel.Wayfinding.Path;
using Asset = ContentManager.DataModel.Wayfinding.Asset;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Wayfinding;
using static Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Holds the state behind the wayfinding editor dialog: the FloorData being edited, a floor
    /// image list whose edits are copied into FloorData, the view toggles, the editor colors and
    /// the route display options. Every setter here compares with the current value before storing,
    /// and raises PropertyChanged only on a real change, passing one of the name constants below.
    /// </summary>
    internal class WayfindingDialogViewModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Names passed in PropertyChanged and PropertyChanging events. The SelectedFloorIndex name
        /// is raised from the floor list handlers, not from a setter in this class.
        /// </summary>
        public const string SelectedFloorIndexPropertyName = "SelectedFloorIndex";
        public const string FloorDataPropertyName = "FloorData";
        public const string WantViewLocationsPropertyName = "WantViewLocations";
        public const string WantViewPathsPropertyName = "WantViewPaths";
        public const string WantViewAreasPropertyName = "WantViewAreas";
        public const string WantViewExtendedAttributesPropertyName = "WantViewExtendedAttributes";
        public const string WantViewAnnotatedOnlyPropertyName = "WantViewAnnotatedOnly";
        public const string WantViewYouAreHerePropertyName = "WantViewYouAreHere";
        public const string EditorSelectedLocationColorPropertyName = "EditorSelectedLocationColor";
        public const string EditorLocationColorPropertyName = "EditorLocationColor";
        /// <summary>
        /// Raised by the EditorUnselectedPathColor property, so subscribers must test for this name
        /// rather than that property's name.
        /// </summary>
        public const string EditorInactivePathColorPropertyName = "EditorInactivePathColor";
        public const string EditorSelectedPathColorPropertyName = "EditorSelectedPathColor";
        public const string EditorIntersectionColorPropertyName = "EditorIntersectionColor";
        public const string EditorAreaColorPropertyName = "EditorAreaColor";
        public const string EditorWorkspaceColorPropertyName = "EditorWorkspaceColor";
        /// <summary>
        /// Raised only by the coordinate system setter. A selection change does not raise it, even
        /// though the getter's result depends on SelectedFloorIndex.
        /// </summary>
        public const string SelectedFloorCoordinateSystemDefinitionPropertyName = "SelectedFloorCoordinateSystemDefinition";

        public const string PathColorPropertyName = "PathColor";
        public const string PathThicknessPropertyName = "PathThickness";
        public const string PathStylePropertyName = "PathStyle";
        public const string EgressColorPropertyName = "EgressColor";
        public const string EgressThicknessPropertyName = "EgressThickness";
        public const string EgressStylePropertyName = "EgressStyle";
        public const string PathDrawBehaviorPropertyName = "PathDrawBehavior";
        public const string OptimizationMethodPropertyName = "OptimizationMethod";

        public const string YouAreHereLocationPropertyName = "YouAreHereLocation";
        public const string YouAreHereVariableNamePropertyName = "YouAreHereVariableName";
        public const string XFieldNamePropertyName = "XFieldName";
        public const string YFieldNamePropertyName = "YFieldName";
        public const string FloorFieldNamePropertyName = "FloorFieldName";
        public const string MarkerFieldNamePropertyName = "MarkerFieldName";
        public const string IsMarkerFieldImagePropertyName = "IsMarkerFieldImage";
        public const string CanUserZoomPropertyName = "CanUserZoom";
        public const string ZoomControlLocationPropertyName = "ZoomControlLocation";
        public const string CanUserClosePropertyName = "CanUserClose";
        public const string CloseControlLocationPropertyName = "CloseControlLocation";

        public const string CoordinateSystemVariableNamePropertyName = "CoordinateSystemVariableName";

        public const string PathPointAppearancePropertyName = "PathPointAppearance";
        public const string DrawAnnotatedPathPointsOnlyPropertyName = "DrawAnnotatedPathPointsOnly";

        public const string YouAreHereMarkerImagePropertyName = "YouAreHereMarkerImage";
        public const string YouAreHereMarkerPropertiesPropertyName = "YouAreHereMarkerProperties";
        public const string DestinationMarkerPropertiesPropertyName = "DestinationMarkerProperties";

        public const string FloorTransitionPropertyName = "FloorTransition";
        public const string FloorDurationPropertyName = "FloorDuration";
        public const string RouteAnimationPropertyName = "RouteAnimation";

        /// <summary>
        /// The floor list handlers write into this object by floor index when floors are deleted or
        /// moved, and so does the coordinate system setter. Its floor order must therefore stay the
        /// same as FloorList's item order.
        /// </summary>
        FloorData _floorData;
        bool _wantViewLocations = true;
        bool _wantViewPaths = true;
        bool _wantViewAreas = true;
        /// <summary>
        /// Starts from the user setting, and SaveSettings copies it back, so the flag round-trips
        /// through the settings object.
        /// </summary>
        bool _wantViewExtendedAttributes = Properties.Settings.Default.WayfindingEditorShowExtendedAttributes;
        bool _wantViewAnnotatedOnly = false;
        bool _wantViewYouAreHere = true;
        Color _editorSelectedLocationColor = Color.Lime;
        Color _editorLocationColor = Color.PowderBlue;
        Color _editorInactivePathColor = Color.Black;
        Color _editorSelectedPathColor = Color.Blue;
        /// <summary>
        /// These three colors stay at default(Color), the empty color, until LoadEditorSettings
        /// assigns them from settings.
        /// </summary>
        Color _editorIntersectionColor;
        Color _editorAreaColor;
        Color _editorWorkspaceColor;
        Color _pathColor = Color.Lime;
        float _pathThickness = 6;
        DashStyle _pathStyle = DashStyle.Dash;
        Color _egressColor = Color.Yellow;
        float _egressThickness = 6;
        DashStyle _egressStyle = DashStyle.Dot;
        RouteOptimizationMethod _optimizationMethod;
        MapLocation _youAreHereLocation;
        string _youAreHereVariableName;
        string _xFieldName;
        string _yFieldName;
        string _floorFieldName;
        string _markerFieldName;
        bool _isMarkerFieldImage;
        bool _canUserZoom = true;
        Point _zoomControlLocation = new Point(4, 4);
        bool _canUserClose = false;
        Point _closeControlLocation = new Point(-4, 4);
        string _coordinateSystemVariableName;
        PointAppearance _pathPointAppearance;
        bool _drawAnnotatedPathPointsOnly = true;
        MarkerImage _youAreHereMarkerImage;
        YouAreHereMarkerProperties _youAreHereMarkerProperties;
        YouAreHereMarkerProperties _destinationMarkerProperties;
        TransitionData _floorTransition;
        /// <summary>
        /// Five seconds is the starting length of each floor's route fragment.
        /// </summary>
        TimeSpan _floorDuration = TimeSpan.FromSeconds(5);
        RouteAnimation _routeAnimation;

        /// <summary>
        /// FloorData is assigned first, then the list editor is built and subscribed to.
        /// FloorData's setter raises PropertyChanged here, but nothing can have subscribed yet
        /// while the constructor is running.
        /// </summary>
        public WayfindingDialogViewModel(FloorData floorData, IPlayerContext context)
        {
            FloorData = floorData;

            // The floor list browses image content, uses the map content file filter, accepts
            // image extensions and builds every item as a FloorImageListItem. The cast in
            // FloorItems relies on that item type.
            FloorList = new DynamicUrlListViewModel(context, UI.Utilities.UiUtil.GetZalvatroCloudUrl(), MainFormControllerHost.HostedController)
            {
                BrowseContentTypes = Enumerable.Repeat(typeof(ImageContent), 1),
                CanSelectContentItems = true,
                DefaultDeploymentBehavior = DeploymentBehavior.Deploy,
                FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof(MapContent)),
                ItemFactory = (url, vm) => new FloorImageListItem(url, vm),
                HideDeploymentBehavior = false,
                Orientation = DynamicUrlListEditorOrientation.ButtonsOnTop,
                ShowFolderButton = false,
                ShowMoveButtons = true,
                ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent)),
            };

            // These subscriptions are the only link from list edits to FloorData. Changes,
            // deletions and moves are replayed by index. Selection changes and delete queries are
            // passed on as this class's own events.
            FloorList.ItemChanged += FloorList_ItemChanged;
            FloorList.ItemDeleted += FloorList_ItemDeleted;
            FloorList.ItemMoved += FloorList_ItemMoved;

            FloorList.PropertyChanging += FloorList_PropertyChanging;
            FloorList.PropertyChanged += FloorList_PropertyChanged;
            FloorList.QueryItemDelete += FloorList_QueryItemDelete;
        }

        /// <summary>
        /// Taken from the list view model, which received the constructor's context.
        /// </summary>
        public IPlayerContext Context => FloorList.Context;

        /// <summary>
        /// A negative list index means no floor is selected. For example, -1 makes this false, and
        /// the coordinate system getter then returns the default definition.
        /// </summary>
        public bool HasSelectedFloor => SelectedFloorIndex >= 0;
        /// <summary>
        /// Passes straight through to the list. Change notifications for it come from
        /// FloorList_PropertyChanging and FloorList_PropertyChanged, not from this setter.
        /// </summary>
        public int SelectedFloorIndex
        {
            get => FloorList.SelectedIndex;
            set => FloorList.SelectedIndex = value;
        }


        /// <summary>
        /// The cast holds because the constructor's ItemFactory creates every list item as a
        /// FloorImageListItem.
        /// </summary>
        public IEnumerable<DynamicUrlListEditorItem> FloorItems => FloorList.Items.Cast<FloorImageListItem>();
        public DynamicUrlListEditorItem FloorItemAt(int index) => FloorList.ItemAt(index);
        public int IndexOfFloorItem(DynamicUrlListEditorItem item) => FloorList.IndexOf(item);

        public IEnumerable<DynamicUrl> FloorUrls
        {
            get => FloorList.Urls;
            // Null is replaced with an empty sequence, so assigning null clears the list instead
            // of handing null to it.
            set => FloorList.Urls = value ?? Enumerable.Empty<DynamicUrl>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e) => PropertyChanging?.Invoke(this, e);

        void RaisePropertyChanging(string propertyName)
        {
            OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// Raised before a selection change and before a delete query. This lets subscribers write
        /// into FloorData while the current index still refers to the floor being edited.
        /// </summary>
        public event EventHandler FloorDataCommitRequested;

        protected virtual void OnFloorDataCommitRequested(EventArgs e) => FloorDataCommitRequested?.Invoke(this, e);

        /// <summary>
        /// Can also be called from outside the class. It does no work itself beyond raising
        /// FloorDataCommitRequested.
        /// </summary>
        public void RequestFloorDataCommit() => OnFloorDataCommitRequested(EventArgs.Empty);

        /// <summary>
        /// Lets the dialog confirm or refuse a floor deletion. The handler's Cancel value is copied
        /// back into the list's delete query.
        /// </summary>
        public event EventHandler<WayfindingDialogQueryFloorDeleteEventArgs> QueryFloorDelete;

        protected virtual void OnQueryFloorDelete(WayfindingDialogQueryFloorDeleteEventArgs e) => QueryFloorDelete?.Invoke(this, e);

        /// <summary>
        /// Raised only when the list reports a change to the item at the selected index.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        protected virtual void OnSelectedItemChanged(EventArgs e) => SelectedItemChanged?.Invoke(this, e);

        public FloorData FloorData
        {
            get => _floorData;

            set
            {
                if (_floorData != value)
                {
                    _floorData = value;
                    RaisePropertyChanged(FloorDataPropertyName);
                }
            }
        }

        public DynamicUrlListViewModel FloorList { get; }
        /// <summary>
        /// Enumerates all list items on every call.
        /// </summary>
        public int FloorCount => FloorList.Items.Count();

        /// <summary>
        /// e.Value is the changed item's index. Changes to floors other than the selected one are
        /// ignored here.
        /// </summary>
        void FloorList_ItemChanged(object sender, FieldEventArgs<int> e)
        {
            if (e.Value == SelectedFloorIndex)
            {
                OnSelectedItemChanged(EventArgs.Empty);
            }
        }

        void FloorList_ItemDeleted(object sender, FieldEventArgs<int> e)
        {
            // Removes the floor at the same index from FloorData, so later floors stay aligned
            // with the remaining list items. The SelectedFloorIndex change is then raised so
            // listeners re-read the selection.
            FloorData.DeleteFloor(e.Value);
            RaisePropertyChanged(SelectedFloorIndexPropertyName);
        }

        void FloorList_ItemMoved(object sender, DynamicUrlListEditorItemMovedEventArgs e)
        {
            // Applies the same reorder to FloorData. For example, moving item 0 to position 2
            // calls MoveFloor(0, 2), so each floor's data follows its image.
            FloorData.MoveFloor(e.OldIndex, e.NewIndex);
        }

        void FloorList_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Only selection changes matter here. The commit runs first, while SelectedIndex still
            // holds the old floor, and only then is PropertyChanging forwarded under this class's
            // property name.
            if (e.PropertyName == nameof(FloorList.SelectedIndex))
            {
                RequestFloorDataCommit();
                RaisePropertyChanging(SelectedFloorIndexPropertyName);
            }
        }

        void FloorList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the completed selection change as SelectedFloorIndex. Other list property
            // changes are not forwarded.
            if (e.PropertyName == nameof(FloorList.SelectedIndex))
            {
                RaisePropertyChanged(SelectedFloorIndexPropertyName);
            }
        }

        void FloorList_QueryItemDelete(object sender, DynamicUrlListEditorQueryItemDeleteEventArgs e)
        {
            // The commit is requested before counting, so anything commit subscribers write into
            // FloorData is included in the counts.
            RequestFloorDataCommit();
            // List indexes are zero-based but the prompt is one-based, so item 2 is shown as floor
            // 3.
            int floorNumber = e.ItemIndex + 1;
            int assetCount = FloorData.AssetsOnFloor(e.ItemIndex).Count();
            int pathCount = FloorData.GetPathsOnFloor(e.ItemIndex).Paths.Count();
            // A floor with no topology counts as having zero areas.
            int areaCount = FloorData.GetTopology(e.ItemIndex)?.AreaCount ?? 0;
            bool canceling;
            string prompt;

            // The assignment sits inside the condition. canceling becomes true when the floor has
            // at least one asset, path or area, and it selects the detailed prompt.
            if (canceling = (assetCount > 0 || pathCount > 0 || areaCount > 0))
            {
                // The singular is used only for a count of exactly one, and assets are called
                // locations in the text. Example: index 2 with 1 asset, 0 paths and 2 areas gives
                // "Delete floor 3 that has 1 location, 0 paths, and 2 areas?".
                string locationMessage = assetCount == 1 ? "location" : "locations";
                string pathMessage = pathCount == 1 ? "path" : "paths";
                string areaMessage = areaCount == 1 ? "area" : "areas";
                // Invariant formatting keeps the numbers independent of the user's culture. The
                // string is built in two interpolated parts that are joined.
                prompt = FormattableString.Invariant($"Delete floor {floorNumber} that has {assetCount} {locationMessage}, {pathCount} {pathMessage}") +
                    FormattableString.Invariant($", and {areaCount} {areaMessage}?");
            }
            else
            {
                prompt = FormattableString.Invariant($"Delete floor {floorNumber} that has no locations, paths, or areas?");
            }

            // The content flag travels with the prompt to QueryFloorDelete handlers. Whatever they
            // leave in Cancel is copied to the list's query arguments.
            var eventArgs = new WayfindingDialogQueryFloorDeleteEventArgs(e.ItemIndex, prompt, canceling);
            OnQueryFloorDelete(eventArgs);
            e.Cancel = eventArgs.Cancel;
        }

        /// <summary>
        /// This class never reads the WantView flags itself. Each one only stores its value and
        /// raises PropertyChanged when it changes.
        /// </summary>
        public bool WantViewLocations
        {
            get => _wantViewLocations;

            set
            {
                if (_wantViewLocations != value)
                {
                    _wantViewLocations = value;
                    RaisePropertyChanged(WantViewLocationsPropertyName);
                }
            }
        }

        public bool WantViewPaths
        {
            get => _wantViewPaths;

            set
            {
                if (_wantViewPaths != value)
                {
                    _wantViewPaths = value;
                    RaisePropertyChanged(WantViewPathsPropertyName);
                }
            }
        }

        public bool WantViewAreas
        {
            get => _wantViewAreas;

            set
            {
                if (_wantViewAreas != value)
                {
                    _wantViewAreas = value;
                    RaisePropertyChanged(WantViewAreasPropertyName);
                }
            }
        }

        public bool WantViewExtendedAttributes
        {
            get => _wantViewExtendedAttributes;

            set
            {
                if (_wantViewExtendedAttributes != value)
                {
                    _wantViewExtendedAttributes = value;
                    RaisePropertyChanged(WantViewExtendedAttributesPropertyName);
                }
            }
        }

        public bool WantViewAnnotatedOnly
        {
            get => _wantViewAnnotatedOnly;

            set
            {
                if (_wantViewAnnotatedOnly != value)
                {
                    _wantViewAnnotatedOnly = value;
                    RaisePropertyChanged(WantViewAnnotatedOnlyPropertyName);
                }
            }
        }

        public bool WantViewYouAreHere
        {
            get => _wantViewYouAreHere;

            set
            {
                if (_wantViewYouAreHere != value)
                {
                    _wantViewYouAreHere = value;
                    RaisePropertyChanged(WantViewYouAreHerePropertyName);
                }
            }
        }

        /// <summary>
        /// The editor colors follow the same pattern: the setter stores the value and notifies only
        /// when it differs. Their starting values come from field initializers or from
        /// LoadEditorSettings.
        /// </summary>
        public Color EditorSelectedLocationColor
        {
            get => _editorSelectedLocationColor;

            set
            {
                if (_editorSelectedLocationColor != value)
                {
                    _editorSelectedLocationColor = value;
                    RaisePropertyChanged(EditorSelectedLocationColorPropertyName);
                }
            }
        }

        public Color EditorLocationColor
        {
            get => _editorLocationColor;

            set
            {
                if (_editorLocationColor != value)
                {
                    _editorLocationColor = value;
                    RaisePropertyChanged(EditorLocationColorPropertyName);
                }
            }
        }

        /// <summary>
        /// Backed by _editorInactivePathColor, and announces changes under
        /// EditorInactivePathColorPropertyName.
        /// </summary>
        public Color EditorUnselectedPathColor
        {
            get => _editorInactivePathColor;

            set
            {
                if (_editorInactivePathColor != value)
                {
                    _editorInactivePathColor = value;
                    RaisePropertyChanged(EditorInactivePathColorPropertyName);
                }
            }
        }

        public Color EditorSelectedPathColor
        {
            get => _editorSelectedPathColor;

            set
            {
                if (_editorSelectedPathColor != value)
                {
                    _editorSelectedPathColor = value;
                    RaisePropertyChanged(EditorSelectedPathColorPropertyName);
                }
            }
        }

        public Color EditorIntersectionColor
        {
            get => _editorIntersectionColor;

            set
            {
                if (_editorIntersectionColor != value)
                {
                    _editorIntersectionColor = value;
                    RaisePropertyChanged(EditorIntersectionColorPropertyName);
                }
            }
        }

        public Color EditorAreaColor
        {
            get => _editorAreaColor;

            set
            {
                if (_editorAreaColor != value)
                {
                    _editorAreaColor = value;
                    RaisePropertyChanged(EditorAreaColorPropertyName);
                }
            }
        }

        public Color EditorWorkspaceColor
        {
            get => _editorWorkspaceColor;

            set
            {
                if (_editorWorkspaceColor != value)
                {
                    _editorWorkspaceColor = value;
                    RaisePropertyChanged(EditorWorkspaceColorPropertyName);
                }
            }
        }

        /// <summary>
        /// Assigns through the setters, so each color that differs from its current value raises
        /// its own PropertyChanged. WantViewExtendedAttributes is not read here; it is read only by
        /// its field initializer.
        /// </summary>
        public void LoadEditorSettings()
        {
            EditorLocationColor = Properties.Settings.Default.WayfindingEditorLocationColor;
            EditorSelectedLocationColor = Properties.Settings.Default.WayfindingEditorSelectedLocationColor;
            EditorUnselectedPathColor = Properties.Settings.Default.WayfindingEditorInactivePathColor;
            EditorSelectedPathColor = Properties.Settings.Default.WayfindingEditorSelectedPathColor;
            EditorIntersectionColor = Properties.Settings.Default.WayfindingEditorIntersectionColor;
            EditorAreaColor = Properties.Settings.Default.WayfindingEditorAreaColor;
            EditorWorkspaceColor = Properties.Settings.Default.WayfindingEditorWorkspaceColor;
        }

        /// <summary>
        /// Trims the coordinate system expressions stored in FloorData, then copies just the
        /// extended-attributes flag into settings. The editor colors read in LoadEditorSettings are
        /// not written back here.
        /// </summary>
        public void SaveSettings()
        {
            FloorData.TrimCoordinateSystemExprs();
            Properties.Settings.Default.WayfindingEditorShowExtendedAttributes = WantViewExtendedAttributes;
        }

        /// <summary>
        /// A new instance is created on every read. It serves both as the fallback result and as
        /// the value the setter compares against when deciding to store no expression.
        /// </summary>
        CoordinateSystemDefinition DefaultCoordinateSystemDefinition => new CoordinateSystemDefinition();

        /// <summary>
        /// Derived from the selected floor's stored expression text rather than from a field, so
        /// every read parses the text again.
        /// </summary>
        public CoordinateSystemDefinition SelectedFloorCoordinateSystemDefinition
        {
            get
            {
                CoordinateSystemDefinition nativeResult;

                if (HasSelectedFloor)
                {
                    try
                    {
                        string expr = FloorData.GetCoordinateSystemExpr(SelectedFloorIndex);
                        // Any failure to read or parse the expression, such as malformed text, is
                        // logged as a warning and replaced with the default definition instead of
                        // reaching the caller.
                        nativeResult = new Signage.Wayfinding.CoordinateSystemExpression(expr).CreateDefinition();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Wayfinding dialog: Error parsing coordinate system definition for floor index " + SelectedFloorIndex + ". Using default", ex);
                        nativeResult = DefaultCoordinateSystemDefinition;
                    }
                }
                else
                {
                    // With no selection, the default is returned without touching FloorData.
                    return DefaultCoordinateSystemDefinition;
                }

                return nativeResult;
            }
            set
            {
                // A value equal to the default is stored as a null expression, so floors on the
                // default keep no text. Any other value is turned into text with CreateText.
                string expr = DefaultCoordinateSystemDefinition.Equals(value) 
                    ? null : Signage.Wayfinding.CoordinateSystemExpression.CreateText(value);
                // Writes at the current SelectedFloorIndex and always raises the change, since the
                // new definition is not compared with the previous one.
                FloorData.SetCoordinateSystemExpr(SelectedFloorIndex, expr);
                RaisePropertyChanged(SelectedFloorCoordinateSystemDefinitionPropertyName);
            }
        }

        /// <summary>
        /// Collects zone names from paths and from asset locations, skipping null, empty and
        /// whitespace-only zones. Each name appears once under default string equality, so "Lobby"
        /// and "lobby" both remain. Example: path zones "A", " ", "B" plus asset zones "B" and null
        /// give "A", "B".
        /// </summary>
        internal static IEnumerable<string> UniqueZones(IEnumerable<Path> paths, IEnumerable<Asset> assets) => paths
            .Where(p => !string.IsNullOrWhiteSpace(p.Zone)).Select(p => p.Zone)
            .Union(assets.Where(a => !string.IsNullOrWhiteSpace(a.Location.Zone)).Select(a => a.Location.Zone)).Distinct();

        public Color PathColor
        {
            get => _pathColor;

            set
            {
                if (_pathColor != value)
                {
                    _pathColor = value;
                    RaisePropertyChanged(PathColorPropertyName);
                }
            }
        }

        public float PathThickness
        {
            get => _pathThickness;

            set
            {
                // The value is clamped before the comparison, so 0.5 becomes 1 and 250 becomes
                // 100. Setting 250 while the thickness is already 100 raises nothing.
                value = ZalvaTro.Base.MathUtil.Clamp(value, 1f, 100f);

                if (_pathThickness != value)
                {
                    _pathThickness = value;
                    RaisePropertyChanged(PathThicknessPropertyName);
                }
            }
        }

        public DashStyle PathStyle
        {
            get => _pathStyle;

            set
            {
                if (_pathStyle != value)
                {
                    _pathStyle = value;
                    RaisePropertyChanged(PathStylePropertyName);
                }
            }
        }

        public Color EgressColor
        {
            get => _egressColor;

            set
            {
                if (_egressColor != value)
                {
                    _egressColor = value;
                    RaisePropertyChanged(EgressColorPropertyName);
                }
            }
        }

        public float EgressThickness
        {
            get => _egressThickness;

            set
            {
                // Same 1 to 100 clamp as PathThickness, applied before the change check.
                value = ZalvaTro.Base.MathUtil.Clamp(value, 1f, 100f);

                if (_egressThickness != value)
                {
                    _egressThickness = value;
                    RaisePropertyChanged(EgressThicknessPropertyName);
                }
            }
        }

        public DashStyle EgressStyle
        {
            get => _egressStyle;

            set
            {
                if (_egressStyle != value)
                {
                    _egressStyle = value;
                    RaisePropertyChanged(EgressStylePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how paths on the current floor are drawn, when there is more than one path.
        /// </summary>
        public FloorData.MultiplePathDrawBehavior PathDrawBehavior
        {
            // Stored in FloorData rather than in a field here. Assigning a new FloorData changes
            // what this returns without raising PathDrawBehavior.
            get => FloorData.PathDrawBehavior;

            set
            {
                if (FloorData.PathDrawBehavior != value)
                {
                    FloorData.PathDrawBehavior = value;
                    RaisePropertyChanged(PathDrawBehaviorPropertyName);
                }
            }
        }

        public RouteOptimizationMethod OptimizationMethod
        {
            get => _optimizationMethod;

            set
            {
                if (_optimizationMethod != value)
                {
                    _optimizationMethod = value;
                    RaisePropertyChanged(OptimizationMethodPropertyName);
                }
            }
        }

        public MapLocation YouAreHereLocation
        {
            get => _youAreHereLocation;

            set
            {
                // Both null means no change. When the current value is non-null, its Equals
                // decides. When the current value is null and the new one is not, the new value is
                // always stored and raised.
                if (_youAreHereLocation == null && value == null) return;
                if (_youAreHereLocation != null && _youAreHereLocation.Equals(value)) return;
                _youAreHereLocation = value;
                RaisePropertyChanged(YouAreHereLocationPropertyName);
            }
        }

        public string YouAreHereVariableName
        {
            get => _youAreHereVariableName;

            set
            {
                // Empty and whitespace-only text are stored as null, so the getter returns either
                // null or text with at least one non-whitespace character.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                // StringsMatch with the current culture decides whether the normalized name
                // differs from the stored one.
                if (!ZalvaTro.Base.Text.StringsMatch(_youAreHereVariableName, value, StringComparison.CurrentCulture))
                {
                    _youAreHereVariableName = value;
                    RaisePropertyChanged(YouAreHereVariableNamePropertyName);
                }
            }
        }

        /// <summary>
        /// The X, Y, floor and marker field names use the same blank-to-null normalization and
        /// current-culture comparison as YouAreHereVariableName.
        /// </summary>
        public string XFieldName
        {
            get => _xFieldName;

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                if (!ZalvaTro.Base.Text.StringsMatch(_xFieldName, value, StringComparison.CurrentCulture))
                {
                    _xFieldName = value;
                    RaisePropertyChanged(XFieldNamePropertyName);
                }
            }
        }

        public string YFieldName
        {
            get => _yFieldName;

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                if (!ZalvaTro.Base.Text.StringsMatch(_yFieldName, value, StringComparison.CurrentCulture))
                {
                    _yFieldName = value;
                    RaisePropertyChanged(YFieldNamePropertyName);
                }
            }
        }

        public string FloorFieldName
        {
            get => _floorFieldName;

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                if (!ZalvaTro.Base.Text.StringsMatch(_floorFieldName, value, StringComparison.CurrentCulture))
                {
                    _floorFieldName = value;
                    RaisePropertyChanged(FloorFieldNamePropertyName);
                }
            }
        }

        public string MarkerFieldName
        {
            get => _markerFieldName;

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                if (!ZalvaTro.Base.Text.StringsMatch(_markerFieldName, value, StringComparison.CurrentCulture))
                {
                    _markerFieldName = value;
                    RaisePropertyChanged(MarkerFieldNamePropertyName);
                }
            }
        }

        public bool IsMarkerFieldImage
        {
            get => _isMarkerFieldImage;

            set
            {
                if (_isMarkerFieldImage != value)
                {
                    _isMarkerFieldImage = value;
                    RaisePropertyChanged(IsMarkerFieldImagePropertyName);
                }
            }
        }

        public bool CanUserZoom
        {
            get => _canUserZoom;

            set
            {
                if (_canUserZoom != value)
                {
                    _canUserZoom = value;
                    RaisePropertyChanged(CanUserZoomPropertyName);
                }
            }
        }

        /// <summary>
        /// Point is a value type, so the comparison checks X and Y. Assigning (4, 4) when the value
        /// is already (4, 4) raises nothing.
        /// </summary>
        public Point ZoomControlLocation
        {
            get => _zoomControlLocation;

            set
            {
                if (_zoomControlLocation != value)
                {
                    _zoomControlLocation = value;
                    RaisePropertyChanged(ZoomControlLocationPropertyName);
                }
            }
        }

        public bool CanUserClose
        {
            get => _canUserClose;

            set
            {
                if (_canUserClose != value)
                {
                    _canUserClose = value;
                    RaisePropertyChanged(CanUserClosePropertyName);
                }
            }
        }

        public Point CloseControlLocation
        {
            get => _closeControlLocation;

            set
            {
                if (_closeControlLocation != value)
                {
                    _closeControlLocation = value;
                    RaisePropertyChanged(CloseControlLocationPropertyName);
                }
            }
        }

        /// <summary>
        /// Uses the same blank-to-null normalization and current-culture comparison as the other
        /// name properties.
        /// </summary>
        public string CoordinateSystemVariableName
        {
            get => _coordinateSystemVariableName;

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                if (!ZalvaTro.Base.Text.StringsMatch(_coordinateSystemVariableName, value, StringComparison.CurrentCulture))
                {
                    _coordinateSystemVariableName = value;
                    RaisePropertyChanged(CoordinateSystemVariableNamePropertyName);
                }
            }
        }

        public PointAppearance PathPointAppearance
        {
            get => _pathPointAppearance;

            set
            {
                if (_pathPointAppearance != value)
                {
                    _pathPointAppearance = value;
                    RaisePropertyChanged(PathPointAppearancePropertyName);
                }
            }
        }

        /// <summary>
        /// Starts true from its field initializer, unlike WantViewAnnotatedOnly, which starts
        /// false.
        /// </summary>
        public bool DrawAnnotatedPathPointsOnly
        {
            get => _drawAnnotatedPathPointsOnly;

            set
            {
                if (_drawAnnotatedPathPointsOnly != value)
                {
                    _drawAnnotatedPathPointsOnly = value;
                    RaisePropertyChanged(DrawAnnotatedPathPointsOnlyPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets marker image properties.
        /// </summary>
        public MarkerImage YouAreHereMarkerImage
        {
            get => _youAreHereMarkerImage;

            set
            {
                if (_youAreHereMarkerImage != value)
                {
                    _youAreHereMarkerImage = value;
                    RaisePropertyChanged(YouAreHereMarkerImagePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets on-line marker properties.
        /// </summary>
        public YouAreHereMarkerProperties YouAreHereMarkerProperties
        {
            get { return _youAreHereMarkerProperties; }
            set
            {
                if (_youAreHereMarkerProperties != value)
                {
                    _youAreHereMarkerProperties = value;
                    RaisePropertyChanged(YouAreHereMarkerPropertiesPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets destination marker properties.
        /// </summary>
        public YouAreHereMarkerProperties DestinationMarkerProperties
        {
            get { return _destinationMarkerProperties; }
            set
            {
                if (_destinationMarkerProperties != value)
                {
                    _destinationMarkerProperties = value;
                    RaisePropertyChanged(DestinationMarkerPropertiesPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets floor transition properties.
        /// </summary>
        public TransitionData FloorTransition
        {
            get { return _floorTransition; }
            set
            {
                if (_floorTransition != value)
                {
                    _floorTransition = value;
                    RaisePropertyChanged(FloorTransitionPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the duration of each floor route fragment.
        /// </summary>
        public TimeSpan FloorDuration
        {
            // TimeSpan is compared by value, so assigning another five-second span over the
            // default raises nothing.
            get => _floorDuration;

            set
            {
                if (_floorDuration != value)
                {
                    _floorDuration = value;
                    RaisePropertyChanged(FloorDurationPropertyName);
                }
            }
        }

        public RouteAnimation RouteAnimation
        {
            get => _routeAnimation;

            set
            {
                if (_routeAnimation != value)
                {
                    _routeAnimation = value;
                    RaisePropertyChanged(RouteAnimationPropertyName);
                }
            }
        }
    }
}
