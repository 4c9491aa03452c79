using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Path = ContentManager.DataModel.Wayfinding.Path;
using PathImpl = ZalvaTro.Wayfinding.Path;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Manages path-related functionality for the wayfinding editor, coordinating between the
    /// PathGridView and FloorPlanViewer.  Also manages paths edited with this class.
    /// </summary>
    class PathManager : FeatureManager
    {
        /// <summary>
        /// Column positions must match the order of values passed to Rows.Add in AddPathGridRow:
        /// name, then zone.
        /// </summary>
        private const int PathGridNameColumnIndex = 0;
        private const int PathGridZoneColumnIndex = 1;

        private readonly DataGridView _pathGrid;

        /// <summary>
        /// The cached graph built from the current paths, or null if it has to be rebuilt.
        /// </summary>
        private ZalvaTro.Wayfinding.Graph? _graph;

        /// <summary>
        /// The current set of wayfinding intersections.
        /// </summary>
        public IEnumerable<PathSystemIntersection> CurrentIntersections => _currentIntersections;

        /// <summary>
        /// The current intersections that carry annotations.
        /// </summary>
        private IEnumerable<PathSystemIntersection> CurrentAnnotatedIntersections =>
            _currentIntersections.Where(intersection => intersection.Vertex.HasVariables);

        /// <summary>
        /// Proximity search radius in device units, used for hit-testing path points.
        /// </summary>
        public int PointSearchRadius { get; set; } = 6;

        /// <summary>
        /// The cost calculator to use when creating new Graphs.
        /// </summary>
        private readonly ZalvaTro.Wayfinding.ICostCalculator _costCalculator = ZalvaTro.Wayfinding.DefaultCostCalculator.Instance;

        /// <summary>
        /// The current set of wayfinding intersections.
        /// </summary>
        private readonly List<PathSystemIntersection> _currentIntersections = new List<PathSystemIntersection>();

        /// <summary>
        /// Stores the annotated intersections saved when the graph is invalidated, so that their annotations
        /// can be applied again to the recomputed intersections.
        /// </summary>
        private readonly List<IntersectionRef> _lastAnnotatedIntersections = new List<IntersectionRef>();

        /// <summary>
        /// Construct a new instance with the given entities.
        /// </summary>
        public PathManager(DataGridView pathGrid, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer)
            : base(dialogViewModel, floorPlanViewer)
        {
            // The grid is the only store of the paths being edited; each row's Tag holds its Path,
            // and row order is the path index used everywhere.
            _pathGrid = pathGrid;

            this.LoadPathData();

            // Editing a name or zone, or removing a row, changes the path set the graph was built
            // from, so both events drop the cached graph.
            pathGrid.CellEndEdit += this.PathGrid_CellEndEdit;
            pathGrid.RowsRemoved += this.PathGrid_RowsRemoved;
            pathGrid.SelectionChanged += this.PathGrid_SelectionChanged;
        }
        
        private void PathGrid_CellEndEdit(object? sender, DataGridViewCellEventArgs e)
        {
            static void InvalidateGraphAndIntersections(PathManager pathManager)
            {
                pathManager.InvalidateGraph();
                pathManager.Invalidate();
            }

            // Invalidate the graph and redraw.
            InvalidateGraphAndIntersections(this);
        }

        private void PathGrid_RowsRemoved(object? sender, DataGridViewRowsRemovedEventArgs e)
        {
            static void InvalidateGraphAndIntersections(PathManager pathManager)
            {
                pathManager.InvalidateGraph();
                pathManager.Invalidate();
            }

            // Invalidate the graph and redraw.
            InvalidateGraphAndIntersections(this);
        }
        
        /// <summary>
        /// Passed on so listeners such as the path editor can check the path they are leaving.
        /// </summary>
        private void PathGrid_SelectionChanged(object? sender, EventArgs e)
        {
            this.OnSelectionChanged(e);
        }

        protected override void HandleSelectedFloorIndexChanged()
        {
            this.LoadPathData();
        }

        private void LoadPathData()
        {
            // Intersections are cleared with the rows so nothing from the previous floor is kept.
            _pathGrid.Rows.Clear();
            _currentIntersections.Clear();
            _lastAnnotatedIntersections.Clear();

            if (this.SelectedFloorIndex >= 0)
            {
                // Get the path system on the selected floor.
                PathSystem optPathSystemOnFloor = this.FloorData.GetPathsOnFloor(this.SelectedFloorIndex);

                void AddRowWithColumns(Path schedulePath)
                {
                    this.AddPathGridRow(schedulePath);
                }

                // Add a grid row for each path on the floor.
                foreach (var schedulePath in optPathSystemOnFloor.Paths)
                {
                    AddRowWithColumns(schedulePath);
                }

                // Keep the intersections that carry annotations.
                _currentIntersections.AddRange(optPathSystemOnFloor.Intersections
                                                                   .Where(intersection =>
                                                                              intersection.Vertex.HasVariables));
            }

            // Invalidate the graph so that it is rebuilt from the loaded paths.
            this.InvalidateGraph();
        }

        /// <summary>
        /// Adds a path to the bottom of our local <see cref="_pathGrid"/>.
        /// </summary>
        /// <returns>The Row index of the added row.</returns>
        public int AddPathGridRow(Path path)
        {
            int index = _pathGrid.Rows.Add(path.Name, path.Zone);
            // The Path object is kept on the row; all later lookups read it back from Tag.
            _pathGrid.Rows[index].Tag = path;

            return index;
        }

        /// <summary>
        /// Deletes the path at the specified row index from our local collection.
        /// </summary>
        public void DeletePathAt(int index)
        {
            _pathGrid.Rows.RemoveAt(index);
        }

        /// <summary>
        /// Clears the path selection in our local collection.
        /// </summary>
        public void ClearSelectedPath()
        {
            _pathGrid.ClearSelection();
        }

        /// <summary>
        /// The index of the selected path, or -1 if there isn't one.
        /// </summary>
        public int SelectedPathIndex
        {
            get
            {
                // The row of the first selected cell counts as the selected path, so selecting any
                // cell in a row selects that path.
                return (_pathGrid.SelectedCells.Count > 0)
                    ? _pathGrid.SelectedCells[0].RowIndex
                    : -1;
            }
            set
            {
                // Setting a cell's Selected does not clear other selections, so the check avoids
                // raising selection events when the value has not changed.
                if (this.SelectedPathIndex != value)
                {
                    _pathGrid[PathGridNameColumnIndex, value].Selected = true;
                }
            }
        }

        /// <summary>
        /// Deletes the point at the sepcified index in the given path.
        /// </summary>
        public void RemovePathPoint(Path path, int pointIndex)
        {
            // Invalidated before the removal so the saved intersection references are taken
            // against the path's segments before they change.
            this.InvalidateGraph();
            path.RemovePointAt(pointIndex);
        }

        /// <summary>
        /// The number of paths on the current floor.
        /// </summary>
        public int CurrentPathCount => _pathGrid.RowCount;

        /// <summary>
        /// The paths that are defined for the current floor.
        /// </summary>
        public IEnumerable<Path> CurrentPaths
        {
            get
            {
                if (this.SelectedFloorIndex >= 0)
                {
                    var rows = _pathGrid.Rows;
                    foreach (DataGridViewRow row in rows)
                    {
                        // Reading a path copies the row's current name and zone into it, so
                        // enumerating these paths also applies any grid edits.
                        yield return PathFromPathGridRow(row);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the <see cref="Path"/> stored in the specified row,
        /// after updating it with the Name and Zone found in any non-empty
        /// cells of the row.
        /// </summary>
        private Path PathFromPathGridRow(DataGridViewRow row)
        {
            static Path CreatePathFrom(DataGridViewRow row)
            {
                return (Path)row.Tag;
            }

            static string? CreateNameFrom(DataGridViewRow row)
            {
                string? name = row.Cells[PathGridNameColumnIndex].Value as string;

                // Blank or whitespace-only cells become null rather than empty names.
                return string.IsNullOrWhiteSpace(name) ? null : name;
            }

            Path path = CreatePathFrom(row);

            // Get the current name
            path.Name = CreateNameFrom(row);

            static string? CreateZoneNameFrom(DataGridViewRow row)
            {
                string? zone = row.Cells[PathGridZoneColumnIndex].Value as string;

                return string.IsNullOrWhiteSpace(zone) ? null : zone;
            }

            // Get the current zone.
            path.Zone = CreateZoneNameFrom(row);

            return path;
        }

        /// <summary>
        /// Returns the path at the specified index.
        /// </summary>
        /// <param name="index">A valid row index.</param>
        public Path PathByIndex(int index)
        {
            static Path CreatePathFrom(DataGridViewRow row)
            {
                return (Path)row.Tag;
            }

            // Get the path stored in the tag of the row at the given index.
            return CreatePathFrom(_pathGrid.Rows[index]);
        }

        /// <summary>
        /// Returns the path with the specified name or null if there wasn't one.
        /// </summary>
        public Path? PathByName(string name)
        {
            static string? CreateNameFrom(DataGridViewRow row)
            {
                return row.Cells[PathGridNameColumnIndex].Value as string;
            }

            static Path CreatePathFrom(DataGridViewRow row)
            {
                return (Path)row.Tag;
            }

            // Search the rows of our local path grid for a matching name.
            foreach (DataGridViewRow row in _pathGrid.Rows)
            {
                // Matching ignores case in the current culture, the same rule PathNameExists uses
                // for stored names.
                if (string.Equals(name, CreateNameFrom(row), StringComparison.CurrentCultureIgnoreCase))
                {
                    return CreatePathFrom(row);
                }
            }

            // Nothing found - return null.
            return null;
        }

        /// <summary>
        /// Returns the index of the row containing the specified path, or -1 if the path wasn't found.
        /// </summary>
        public int IndexOfPath(Path path)
        {
            // Search the rows of our local path grid for the row holding the path.
            foreach (DataGridViewRow row in _pathGrid.Rows)
            {
                if (row.Tag == path)
                {
                    return row.Index;
                }
            }

            // Nothing found - return -1.
            return -1;
        }

        /// <summary>
        /// Invalidate the cached graph, if there is one.
        /// </summary>
        /// <remarks>
        /// This must be done as soon as any path point is changed because the graph contents depends on the paths.
        /// </remarks>
        public void InvalidateGraph()
        {
            // The cached graph is dropped first; UpdateGraph rebuilds it on its next call.
            this._graph = null;

            // Save the annotations of the current intersections, if there are any.
            if (this._currentIntersections.Any())
            {
                this._lastAnnotatedIntersections.Clear();

                var currentPaths = this.CurrentPaths.ToList();

                // Annotations are stored as references tied to path positions, because the
                // intersection objects are replaced once the graph is rebuilt.
                this._lastAnnotatedIntersections
                    .AddRange(this.CurrentAnnotatedIntersections.Select(intersection => intersection.ToRef(currentPaths)));

                this._currentIntersections.Clear();
            }
        }

        /// <summary>
        /// Builds the graph from the paths on the current floor, if it isn't cached.
        /// </summary>
        public void UpdateGraph()
        {
            if (this._graph == null)
            {
                // Path order here must match CurrentPaths, because graph intersection references
                // use these list positions as path indexes.
                List<PathImpl> paths = this.CurrentPaths.Select(path => path.ToImpl()).ToList();

                this._graph = new ZalvaTro.Wayfinding.Graph(paths, this._costCalculator, null, null);
            }
        }

        /// <summary>
        /// Updates the current floor wayfinding intersections from our local graph.
        /// </summary>
        public void ComputeGraphIntersections()
        {
            // Apply the saved annotations to the graph intersections,
            this.UpdateGraphIntersectionAnnotations();

            // and compute the current intersections from the graph.
            this.ComputeCurrentIntersections();
        }

        // Matches the annotations saved in _lastAnnotatedIntersections onto the closest
        // intersections of the current graph.
        private void UpdateGraphIntersectionAnnotations()
        {
            // Assumes UpdateGraph has run; a null graph would fail here.
            List<ZalvaTro.Wayfinding.IntersectionRef> graphIntersections = this._graph.IntersectionRefs.ToList();

            foreach (IntersectionRef annotatedIntersection in this._lastAnnotatedIntersections)
            {
                var closestIntersection = ClosestIntersection(annotatedIntersection.ToImpl(), graphIntersections);

                if (closestIntersection != null)
                {
                    // Each saved annotation goes to the nearest remaining graph intersection; an
                    // annotation with no candidates left is dropped.
                    closestIntersection.Vertex.Variables = annotatedIntersection.Vertex.Variables;

                    // Remove the matched intersection so that it's not annotated twice.
                    graphIntersections.Remove(closestIntersection);
                }
            }

            // The saved annotations have been applied.
            this._lastAnnotatedIntersections.Clear();
        }

        private ZalvaTro.Wayfinding.IntersectionRef? ClosestIntersection(ZalvaTro.Wayfinding.IntersectionRef testIntersection,
                                                    IEnumerable<ZalvaTro.Wayfinding.IntersectionRef> graphIntersections)
        {
            static ZalvaTro.Wayfinding.IntersectionRefDistance CreateIntersectionRefDistanceFrom(ZalvaTro.Wayfinding.IntersectionRef graphIntersection, ZalvaTro.Wayfinding.IntersectionRef testIntersection)
            {
                return ZalvaTro.Wayfinding.IntersectionRefDistance.Create(graphIntersection, testIntersection);
            }

            ZalvaTro.Wayfinding.IntersectionRef? closestIntersection = null;
            // Starting at Infinity means any candidate is closer, so the result is null only when
            // the list is empty.
            var closestIntersectionRefDistance = ZalvaTro.Wayfinding.IntersectionRefDistance.Infinity;

            foreach (var graphIntersection in graphIntersections)
            {
                var newIntersectionRefDistance = CreateIntersectionRefDistanceFrom(graphIntersection, testIntersection);

                // Is this intersection closer than the closest one so far?
                if (newIntersectionRefDistance.CompareTo(closestIntersectionRefDistance) < 0)
                {
                    closestIntersection = graphIntersection;
                    closestIntersectionRefDistance = newIntersectionRefDistance;
                }
            }

            return closestIntersection;
        }

        private void ComputeCurrentIntersections()
        {
            this._currentIntersections.Clear();

            var paths = this.CurrentPaths.ToList();

            this._currentIntersections
                                .AddRange(this._graph.IntersectionRefs.Select(x => Deref(x, paths)));
        }

        private PathSystemIntersection Deref(ZalvaTro.Wayfinding.IntersectionRef x, IEnumerable<Path> paths)
        {
            if (!x.IsValid)
            {
                throw new InvalidOperationException("Attempted to dereference an invalid intersection ref.");
            }
            
            // The path indexes point into the list the graph was built from; ElementAt throws if
            // the grid rows changed since then.
            Path path1 = paths.ElementAt(x.Path1Index);
            Path path2 = paths.ElementAt(x.Path2Index);

            return new PathSystemIntersection(MapLocation.FromImpl(x.Vertex), path1,
                                                                              x.Segment1Index,
                                                                              path2,
                                                                              x.Segment2Index);
        }

        /// <summary>
        /// Can the current floor data be stored, i.e. have all saved intersection annotations been applied?
        /// </summary>
        public bool CanStoreCurrentFloorData
        {
            get
            {
                // Saving is blocked while annotations wait to be applied to a rebuilt graph, so
                // routing attributes are not lost.
                return !this._lastAnnotatedIntersections.Any();
            }
        }

        /// <summary>
        /// Stores the changes made to our floor.
        /// </summary>
        public void StoreCurrentFloorData()
        {
            if (this.CanStoreCurrentFloorData && this.SelectedFloorIndex >= 0)
            {
                // Stores only the annotated intersections; the others can be recomputed from the
                // paths.
                this.FloorData.SetPathsOnFloor(this.SelectedFloorIndex, new PathSystem(this.CurrentPaths,
                                                                                 this.CurrentAnnotatedIntersections));
            }
        }

        /// <summary>
        /// Determines the path on the current floor with a segment closest to the specified point.
        /// </summary>
        /// <param name="p">specified in actual coordinates</param>
        public void FindNearestSegment(PointD p, out Path? path, out int segmentIndex)
        {
            path = null;
            segmentIndex = -1;

            double thisDistance = double.MaxValue;

            foreach (Path currentPath in this.CurrentPaths)
            {
                this.FindNearestSegment(p, currentPath, out int currentSegmentIndex, out double currentDistance);

                // Did we find a closer segment?
                if (currentDistance < thisDistance)
                {
                    path = currentPath;
                    segmentIndex = currentSegmentIndex;

                    thisDistance = currentDistance;
                }
            }
        }

        /// <summary>
        /// Determines the segment of the provided path with segmentIndex closest to the specified point.
        /// </summary>
        public void FindNearestSegment(PointD p, Path path,
                                                            out int segmentIndex, out double distance)
        {
            this.FindNearestSegment(p, path.ToImpl(), out segmentIndex, out distance);
        }

        /// <summary>
        /// Determines the segment of the provided path with segmentIndex closest to the specified point.
        /// </summary>
        public void FindNearestSegment(PointD p, PathImpl path,
                                                           out int segmentIndex, out double distance)
        {
            var segments = path.Segments;

            distance = double.MaxValue;
            segmentIndex = -1;

            ZalvaTro.Wayfinding.MapLocation closestPoint = default;
            ZalvaTro.Wayfinding.SegmentPointType pointType = default;
            for (int i = 0; i < segments.Length; i++)
            {
                var currentDistance = segments[i].Distance(p, out closestPoint, out pointType);
                // A path with fewer than two points has no segments, so the index stays -1 and the
                // distance stays MaxValue.
                if (currentDistance < distance)
                {
                    segmentIndex = i;
                    distance = currentDistance;
                }
            }
        }

        /// <summary>
        /// Creates a new empty path on the current floor and returns its Row index in our local <see cref="_pathGrid"/>.
        /// </summary>
        public int CreatePath()
        {
            // The floor comes from the dialog view model, not from SelectedFloorIndex on this
            // manager.
            var selectedFloorIndex = this.DialogViewModel.SelectedFloorIndex;

            var createdPath = new Path()
            {
                FloorIndex = selectedFloorIndex,
                Name = NewPathName
            };

            // Add the created path to our local path grid and keep its row index.
            int index = this.AddPathGridRow(createdPath);

            // Invalidate the graph so that it is rebuilt with the new path.
            this.InvalidateGraph();

            return index;
        }

        /// <summary>
        /// A new, unique name for a new path.
        /// </summary>
        private string NewPathName
        {
            get
            {
                // Numbering starts at the number of stored paths, at least 1, and counts up until
                // the name is free. For example, with 3 stored paths whose prefix-3 name is taken,
                // it tries prefix-4 next.
                int maxCount = Math.Max(this.DialogViewModel.FloorData.Paths.Count(), 1);
                string name = string.Empty;

                // Search for a path name that isn't in use yet.
                while (true)
                {
                    name = ZalvaTro.Wayfinding.Breadcrumb.DefaultPathNamePrefix + maxCount.ToString();

                    // Stop at the first name that isn't in use.
                    if (!this.PathNameExists(name))
                    {
                        break;
                    }
                    maxCount++;
                }

                return name;
            }
        }

        /// <summary>
        /// Returns true if the specified path name is used by a stored path or by a path in the grid.
        /// </summary>
        private bool PathNameExists(string name)
        {
            // Names are checked both in stored floor data and in the grid, because new grid rows
            // are not stored yet.
            bool nameExists = false;

            // Search the stored paths for the name.
            foreach (var floorPath in this.DialogViewModel.FloorData.Paths)
            {
                if (string.Equals(floorPath.Name, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    nameExists = true;
                    break;
                }
            }

            // If not found, search the paths in the grid.
            if (!nameExists)
            {
                nameExists = this.PathByName(name) != null;
            }

            return nameExists;
        }

        /// <summary>
        /// Returns the index of the point in the specified path that is closest to the specified point, and a
        /// out parameter (distance2) indicating the square of the distance from the test point to that point;
        /// or -1 if the hit-test failed.
        /// </summary>
        public int HitTestPath(Path path, System.Drawing.Point devicePoint, out double distance2)
        {
            return this.HitTestPathPoints(path.Locations, devicePoint, out distance2);
        }

        /// <summary>
        /// Returns the index of the point in the specified path that is closest to the specified point, and a
        /// out parameter (distance2) indicating the square of the distance from the test point to the segment; 
        /// or -1 if the hit-test failed (distance2 not set by callee).
        /// </summary>
        public int HitTestPathPoints(IEnumerable<MapLocation> pathPoints, Point devicePoint,
                                                                            out double distance2)
        {
            static PointD PositionOf(MapLocation pathPoint)
            {
                return pathPoint.Position;
            }

            // The search radius is given in device units, matching the screen position passed in.
            return this.HitTestPoints(pathPoints.Select(PositionOf), devicePoint,
                                                                            this.PointSearchRadius, out distance2);
        }

        /// <summary>
        /// Updates the path vertices and any other location-dependent entities by applying a scale and translation.
        /// </summary>
        /// <param name="scale">composed with the vertices first</param>
        /// <param name="translation">composed with the vertices second</param>
        public void TransformCoordinates(PointD scale, PointD translation)
        {
            foreach (var currentPath in this.CurrentPaths)
            {
                foreach (var currentLocation in currentPath.Locations)
                {
                    PointD currentPosition = currentLocation.Position;

                    // Apply the scale and translation.
                    currentPosition.X = translation.X + (scale.X * currentPosition.X);
                    currentPosition.Y = translation.Y + (scale.Y * currentPosition.Y);

                    // Round to whole coordinates.
                    PointI newPosition = PointI.Round(currentPosition);

                    currentLocation.Position = (ZalvaTro.Base.PointD)newPosition;
                }
            }

            // Invalidated after the points move, so saved intersection references use the indexes,
            // which are unchanged by a transform.
            this.InvalidateGraph();
        }
    }
}
