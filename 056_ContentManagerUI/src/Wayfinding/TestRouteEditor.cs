// The wayfinding editor works on the data model's map locations, paths and assets (009 holds others of the same names).
using MapLocation = ZalvaTro.Wayfinding.MapLocation;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Asset = ContentManager.DataModel.Wayfinding.Asset;
using Path = ContentManager.DataModel.Wayfinding.Path;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Interactive tool for selecting two points on the map and seeing the best route animated between the points.
    /// </summary>
    internal class TestRouteEditor : FeatureEditor
    {
        /// <summary>
        /// One shared calculator is used both to build the graph and to describe the route, so the
        /// costs and the directions agree.
        /// </summary>
        private readonly ICostCalculator _costCalculator = DefaultCostCalculator.Instance;
        /// <summary>
        /// Holds zero, one or two clicked points in device coordinates. It is cleared once a second
        /// point is handled.
        /// </summary>
        private readonly List<Point> _userDevicePoints = new List<Point>();
        private List<Path> _paths;
        private List<Asset> _assets;
        /// <summary>
        /// FromTo is used here as a value type, so From and To are set in place. Both stay null
        /// until a route is attempted.
        /// </summary>
        private FromTo<MapLocation> _mapLocations;
        private RoutePointEnumerator _routePointEnumerator;
        private RouteLegAnimator _testRouteAnimator;
        private IEnumerable<RouteLegFeatureSet> _routeLegs; // used to let user know what direction to go.

        public int TestRoutePointRadius { get; set; } = 6;

        public RouteOptimizationMethod OptimizationMethod { get; set; }

        public bool HasTestRoute
        {
            get { return _testRouteAnimator != null; }
        }

        /// <summary>
        /// The status text is set straight away so the first instruction shows before any click.
        /// </summary>
        public TestRouteEditor(LocationManager locationManager, PathManager pathManager, AreaManager areaManager, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer)
            : base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            Status = _userDevicePoints.Count == 1 ? "Click on second point of test route" : "Click on first point of test route";
        }

        public event EventHandler Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        protected override bool HandleContextMenu(Point clientLocation, Control clientControl, FeatureHitTestInfo hitTestInfo)
        {
            return false; // No context menu
        }

        protected override bool HandleMouseDown(MouseEventArgs e)
        {
            // Every click is recorded, including the first. The route is only attempted once two
            // points exist.
            _userDevicePoints.Add(e.Location);
            if (_userDevicePoints.Count >= 2)
            {
                ComputeAssetsAndPaths();
                ComputeFromAndToLocations();
                // If either end cannot be resolved, for example because the zone dialog was
                // cancelled, the previous route is kept and only the clicks are reset.
                if (_mapLocations.From != null && _mapLocations.To != null)
                {
                    // The old animator is disposed before routing. If no route is found, the
                    // display then shows no route and an empty description.
                    SetTestRouteAnimator(null, null);
                    ComputeRoute();
                    if (_routePointEnumerator != null)
                    {
                        // The animator is only created when a route exists, so HasTestRoute means
                        // a route was found.
                        SetTestRouteAnimator(new RouteLegAnimator(_routePointEnumerator.CurrentPoints), _routeLegs);
                    }
                }
                // Completed is raised after every second click, whether or not a route was found.
                _userDevicePoints.Clear(); // Start over with two new points.
                OnCompleted(EventArgs.Empty);
            }
            UpdateStatus();
            Invalidate();
            return true;
        }

        protected override bool HandleMouseMove(MouseEventArgs e)
        {
            return false;
        }

        protected override bool HandleMouseUp(MouseEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Popuates the Assets and Paths instance variables for the current floor.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The Paths and Assets instance variables are used for computing from (starting point) and to (ending point)
        /// locations for calculating fastest route for test route animation.
        /// </para>
        /// </remarks>
        private void ComputeAssetsAndPaths()
        {
            // Snapshots are taken so that hit-testing and graph building use the same lists, even
            // if the managers change afterwards.
            _paths = PathManager.CurrentPaths.ToList();
            _assets = LocationManager.CurrentAssets.ToList();
        }

        /// <summary>
        /// Computes From (starting point) and To (ending point) locations.
        /// </summary>
        /// <remarks>
        /// <para>
        /// First, attempts to compute locations by matching user-selected test route points to
        /// the Assets and Paths on current floor.  This is done by matching <see cref="_userDevicePoints"/> with <see cref="_mapLocations"/>.
        /// <see cref="ComputeAssetsAndPaths"/> is used to populate <see cref="_assets"/> and <see cref="_paths"/> prior to calling this method.
        /// </para>
        /// <para>
        /// Second, if the user has selected points that did not conicide with an existing Asset or Point, a <see cref="MapLocation"/> is created for each point.
        /// </para>
        /// </remarks>
        private void ComputeFromAndToLocations()
        {
            AssertAssetsAndPathsComputed();
            MatchFromAndToLocations();
            // A point that hits an asset keeps that asset's location. Only the unmatched end is
            // created from raw coordinates.
            if (_mapLocations.From == null || _mapLocations.To == null)
            {
                CreateFromToLocations();
            }
        }

        private void AssertAssetsAndPathsComputed()
        {
            if (_paths == null)
            {
                throw new InvalidOperationException("TestRouteEditor: paths not computed.");
            }
            if (_assets == null)
            {
                throw new InvalidOperationException("TestRouteEditor: assets not computed.");
            }
        }

        private void MatchFromAndToLocations()
        {
            _mapLocations.From = MapLocationFromUserDevicePoint(_userDevicePoints[0]);
            _mapLocations.To = MapLocationFromUserDevicePoint(_userDevicePoints[1]);
        }

        private MapLocation MapLocationFromUserDevicePoint(Point userDevicePoint)
        {
            AssertAssetsAndPathsComputed();
            double distance;
            // The index is assumed to match the order of CurrentAssets copied into _assets. A
            // negative index means no asset was hit.
            int nearestAssetIndex = LocationManager.HitTestLocations(userDevicePoint, out distance);
            return nearestAssetIndex < 0 ? null : _assets[nearestAssetIndex].Location.ToImpl();
        }

        private void CreateFromToLocations()
        {
            AssertAssetsAndPathsComputed();
            // Both points are converted, but only the ones still null are replaced further down.
            var actualPoints = new FromTo<PointD>(DeviceToActual(_userDevicePoints[0]), DeviceToActual(_userDevicePoints[1]));
            var zones = TryGetZones(actualPoints);
            // A null result means the user cancelled the zone dialog, so neither location is
            // created.
            if (zones.HasValue)
            {
                if (_mapLocations.From == null)
                {
                    _mapLocations.From = new MapLocation(actualPoints.From.X, actualPoints.From.Y, DialogViewModel.SelectedFloorIndex, zones.Value.From);
                }
                if (_mapLocations.To == null)
                {
                    _mapLocations.To = new MapLocation(actualPoints.To.X, actualPoints.To.Y, DialogViewModel.SelectedFloorIndex, zones.Value.To);
                }
            }
        }

        /// <summary>
        /// Automatically assigns paths zones to the from and to location or interacts with the user for a from and path location.
        /// </summary>
        private FromTo<string>? TryGetZones(FromTo<PointD> actualPoints)
        {
            AssertAssetsAndPathsComputed();
            // Zones come from both paths and assets, sorted case-insensitively for the dialog.
            IEnumerable<string> allZones = WayfindingDialogViewModel.UniqueZones(_paths, _assets).OrderBy(z => z, StringComparer.CurrentCultureIgnoreCase);
            // With zero or one zone no dialog is shown. With zero zones both ends get a null zone.
            return allZones.Count() > 1? RequestZonesFromUser(allZones, actualPoints): new FromTo<string>(allZones.FirstOrDefault(), allZones.FirstOrDefault());
        }

        /// <summary>
        /// Displays WayfindingZoneDialog and configures it to select from and to zones.
        /// </summary>
        private FromTo<string>? RequestZonesFromUser(IEnumerable<string> allZones, FromTo<PointD> actualPoints)
        {
            using (var zoneDialog = new WayfindingZoneDialog())
            {
                // An end already matched to an asset offers only that asset's zone, so it cannot
                // be changed.
                if (_mapLocations.From != null)
                {
                    zoneDialog.AvailableFromZones = new[] { _mapLocations.From.Zone };
                }
                else
                {
                    zoneDialog.AvailableFromZones = allZones;
                    // The nearest path's zone is preselected as a default. The user can still pick
                    // any zone.
                    Path path = FindNearestPath(actualPoints.From);
                    if (path != null)
                    {
                        zoneDialog.SelectedFromZone = path.Zone;
                    }
                }
                if (_mapLocations.To != null)
                {
                    zoneDialog.AvailableToZones = new[] { _mapLocations.To.Zone };
                }
                else
                {
                    zoneDialog.AvailableToZones = allZones;
                    Path path = FindNearestPath(actualPoints.To);
                    if (path != null)
                    {
                        zoneDialog.SelectedToZone = path.Zone;
                    }
                }
                return zoneDialog.ShowDialog() == DialogResult.OK ? new FromTo<string>(zoneDialog.SelectedFromZone, zoneDialog.SelectedToZone) : (FromTo<string>?)null;
            }
        }

        /// <summary>
        /// Locates <see cref="Path"/> closest to <paramref name="actualPoint"/>.
        /// </summary>
        private Path FindNearestPath(PointD actualPoint)
        {
            Path path;
            int segment;
            // The segment index is not needed and is discarded. The path is null when nothing is
            // nearby.
            PathManager.FindNearestSegment(actualPoint, out path, out segment);
            return path;
        }

        /// <summary>
        /// Calculates best route between the locations in <see cref="_mapLocations"/> using the <see cref="FloorData"/> and <see cref="RouteOptimizationMethod"/> information.
        /// Assigns the calculated route to <see cref="_routePointEnumerator"/> and <see cref="_routeLegs"/>.
        /// </summary>
        private void ComputeRoute()
        {
            AssertFromAndToLocationsComputed();
            // A clone is taken because ComputeGraph writes the current floor's assets and paths
            // into it. Routing on the shared FloorData would change the document.
            var modifiedFloorData = (FloorData)DialogViewModel.FloorData.Clone();
            var wayfinder = new Wayfinder(ComputeGraph(modifiedFloorData));
            Route route = wayfinder.BestRoute(_mapLocations.From, _mapLocations.To, new DefaultCostComparer(OptimizationMethod));
            if (route != null)
            {
                _routePointEnumerator = new RoutePointEnumerator(route);
                RouteFeatureSetBuilder routeFeatureSetBuilder = new RouteFeatureSetBuilder(_routePointEnumerator, _costCalculator, DialogViewModel.Context);
                RouteFeatureSet routeFeatureSet = routeFeatureSetBuilder.CreateRouteFeatureSet();
                _routeLegs = routeFeatureSet.Legs;
                // Building the feature set moves the enumerator, so it is rewound before the
                // animator reads CurrentPoints.
                _routePointEnumerator.Reset();
            }
            else
            {
                _routePointEnumerator = null;
                _routeLegs = null;
            }
        }

        private Graph ComputeGraph(FloorData floorData)
        {
            AssertAssetsAndPathsComputed();
            // The current floor is overwritten with the snapshots, so edits not yet saved to
            // FloorData are included in the route.
            floorData.SetAssetsOnFloor(DialogViewModel.SelectedFloorIndex, _assets);
            floorData.SetPathsOnFloor(DialogViewModel.SelectedFloorIndex, new PathSystem(_paths, PathManager.CurrentIntersections));
            var paths = floorData.Paths.Select(p => p.ToImpl()).ToList();
            var intersections = floorData.Intersections.Select(x => x.ToImpl()).ToList();
            var egresses = floorData.AllEgresses().Select(e => e.ToImpl()).ToList();
            return new Graph(paths, _costCalculator, intersections, egresses);
        }

        private void AssertFromAndToLocationsComputed()
        {
            if (_mapLocations.From == null)
            {
                throw new InvalidOperationException("TestRouteEditor: from location not computed.");
            }
            if (_mapLocations.To == null)
            {
                throw new InvalidOperationException("TestRouteEditor: to location not computed.");
            }
        }

        private void AssertRoutePointEnumeratorComputed()
        {
            if (_routePointEnumerator == null)
            {
                throw new InvalidOperationException("TestRouteEditor: route point enumerator not computed.");
            }
        }

        public IEnumerable<string> RouteDescription { get; private set; }

        private void SetTestRouteAnimator(RouteLegAnimator animator, IEnumerable<RouteLegFeatureSet> routeLegs)
        {
            DisposeTestRouteAnimator();
            _testRouteAnimator = animator;
            if (_testRouteAnimator == null)
            {
                RouteDescription = Enumerable.Empty<string>();
            }
            else
            {
                // Output has one header per leg, such as "Floor 2, Zone A:", then the fields of
                // each point. A bullet marks only the first field of each point, and later fields
                // line up under it.
                List<string> descriptions = [];
                foreach (RouteLegFeatureSet leg in routeLegs)
                {
                    var description = $"Floor {leg.Floor}";
                    if(!string.IsNullOrEmpty(leg.Zone))
                    {
                        description += $", Zone {leg.Zone}";
                    }
                    description += ':';
                    descriptions.Add(description);
                    foreach (RoutePointFeatureSet point in leg.Points)
                    {
                        var bullet = "* ";
                        foreach (string name in point.FieldNames)
                        {
                            var value = point.ValueI18n(name);
                            descriptions.Add("   " + bullet + name + ": " + value);
                            bullet = "  ";
                        }
                    }
                }
                RouteDescription = descriptions;
            }

        }

        protected override void HandleDraw(Graphics g)
        {
            // The base draws first so the clicked markers and route sit on top of the floor plan.
            base.HandleDraw(g); // Draws floor plan, locations, regions, paths.
            foreach (Point point in _userDevicePoints)
            {
                UiUtil.FillCircle(g, Brushes.Red, point, TestRoutePointRadius);
            }
            if (_testRouteAnimator != null)
            {
                FloorPlanViewer.DrawRoute(g, new[] { _testRouteAnimator });
            }
        }

        public override string InstructionsTitle
        {
            get { return "Test Route"; }
        }

        public override string InstructionsBody
        {
            get { return "* Click two points on the map to calculate best route."; }
        }

        /// <summary>
        /// Disposes all managed resources.
        /// </summary>
        /// <param name="disposing">true to dispose managed resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeTestRouteAnimator();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The reference is nulled after disposal so that repeated calls and Dispose are harmless.
        /// </summary>
        private void DisposeTestRouteAnimator()
        {
            if (_testRouteAnimator != null)
            {
                _testRouteAnimator.Dispose();
                _testRouteAnimator = null;
            }
        }
    }
}
