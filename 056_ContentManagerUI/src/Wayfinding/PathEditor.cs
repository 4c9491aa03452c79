using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ZalvaTro.Base;
using ContentManager.UI.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Wayfinding editor for creating and editing paths and their vertices.
    /// </summary>
    class PathEditor : FeatureEditor
    {
        /// <summary>
        /// Exposed so the editor can raise a change notification under the name of CanCreatePath
        /// whenever path validity may have changed.
        /// </summary>
        public const string CanCreatePathPropertyName = nameof(CanCreatePath);

        /// <summary>
        /// Index of the path that was selected when the last selection change was seen; compared
        /// against the new selection so the path being left can be checked and deleted if it has
        /// fewer than two points.
        /// </summary>
        private int _currentPathIndex;

        /// <summary>
        /// For hit-testing existing path vertices.
        /// </summary>
        public int PathPointSearchRadius { get; set; } = 6;
        
        /// <summary>
        /// For drawing small circles around each path vertex (regardless if they're at the mouse position or not).
        /// </summary>
        public int SelectedPointDrawRadius { get; set; } = 5;

        /// <summary>
        /// For drawing a larger circle around the currently selected path vertex.
        /// </summary>
        public int CapturedPointDrawRadius { get; set; } = 6;

        /// <summary>
        /// Index of current vertex in the current path, or -1 if there isn't one.
        /// </summary>
        private int _capturedPointIndex = -1;

        public PathEditor(
            LocationManager locationManager,
            PathManager pathManager,
            AreaManager areaManager,
            WayfindingDialogViewModel dialogViewModel,
            FloorPlanViewer floorPlanViewer)
            : base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            // Starts with no selection so the editor never begins on a path chosen before it
            // existed, then records that state (-1) as the current index.
            this.PathManager.ClearSelectedPath();
            this.UpdateCurrentPathIndex();
            
            // Subscribed here and unsubscribed in Dispose; without the removal the manager would
            // keep this editor alive and keep calling it.
            this.PathManager.SelectionChanged += this.PathManager_SelectionChanged;
        }

        private void UpdateCurrentPathIndex()
        {
            _currentPathIndex = this.PathManager.SelectedPathIndex;
        }

        private bool HasCapturedPoint => _capturedPointIndex >= 0;

        /// <summary>
        /// Runs on every grid selection change, including the one caused by deleting the previous
        /// path, so the index comparison stops it from acting twice on the same switch.
        /// </summary>
        private void PathManager_SelectionChanged(object sender, EventArgs e)
        {
            if (this.PathManager.SelectedPathIndex != _currentPathIndex)
            {
                // A negative index means nothing was selected before, so there is no previous path
                // to check.
                if (_currentPathIndex >= 0)
                {
                    /// Delete the previous path if it isn't valid.
                    this.DeletePathIfNotValid(_currentPathIndex);
                }
                // Recorded after the deletion, because removing a row can itself change the
                // selection and raise this handler again.
                this.UpdateCurrentPathIndex();
            }
            /// We delete the _previous_ selected path in the above, so we need to re-evaluate
            /// the can-create-path status now.
            this.RaisePropertyChanged(CanCreatePathPropertyName);
        }

        /// <summary>
        /// Is it okay to create a new path at this time (i.e. the current path has at least two points)?
        /// 
        /// We aren't allowed to create a new path with fewer than two points, because then the old path
        /// will be deleted, which is probably not what the user intends, and would not be obvious.
        /// </summary>
        public bool CanCreatePath
        {
            get
            {
                var currentPath = this.CurrentPath;
                // No current path also allows creation; otherwise the path needs at least two
                // points, so an unfinished one is never silently dropped when the selection moves
                // away.
                return currentPath == null || this.IsPathValid(currentPath);
            }
        }

        /// <summary>
        /// Create a new empty path and make it current.
        /// </summary>
        /// <remarks>
        /// Does nothing if the current path is not valid.
        /// </remarks>
        public void CreatePath()
        {
            if (this.CanCreatePath)
            {
                // Selecting the new row raises SelectionChanged, which refreshes the current index
                // and the can-create state.
                this.PathManager.SelectedPathIndex = this.PathManager.CreatePath();
            }
        }

        /// <summary>
        /// If the currently selected path has valid vertices, prompt to confirm that the user wants to
        /// delete that path, and then delete it.
        /// 
        /// If the path has no valid vertices, just delete it without prompting.
        /// 
        /// Does nothing if nothing is currently selected.
        /// </summary>
        public void ConfirmAndDeleteSelectedPath()
        {
            var currentPathIndex = this.PathManager.SelectedPathIndex;

            if (currentPathIndex >= 0)
            {
                // The selected index can point past the rows while the grid is changing, so PathAt
                // is used to get null instead of an exception.
                var currentPath = this.PathAt(currentPathIndex);
                if (currentPath != null)
                {
                    bool confirmed;

                    if (this.IsPathValid(currentPath))
                    {
                        /// Ask if the user really wants to delete the path.
                        string message = $"Delete path \"{this.PathManager.PathByIndex(currentPathIndex).Name}\"?";
                        confirmed = (DialogResult.Yes == MessageBox.Show(
                            message, "Confirm Delete",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning));
                    }
                    else
                    {
                        /// Don't prompt to delete a path that has no valid vertices.
                        confirmed = true;
                    }
                
                    if (confirmed)
                    {
                        // Removing the row triggers the grid's RowsRemoved handler, which
                        // invalidates the graph and redraws.
                        this.PathManager.DeletePathAt(currentPathIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The currently selected path, or null if there isn't one.
        /// </summary>
        private ContentManager.DataModel.Wayfinding.Path CurrentPath =>
            this.PathAt(this.PathManager.SelectedPathIndex);

        /// <summary>
        /// The Path at the specified pathIndex, or null if the index is out of range.
        /// </summary>
        private ContentManager.DataModel.Wayfinding.Path PathAt(int pathIndex) =>
            (0 > pathIndex || pathIndex >= this.PathManager.CurrentPathCount)
                ? null
                : this.PathManager.PathByIndex(pathIndex);

        /// <summary>
        /// Sets the current path vertex to null.
        /// </summary>
        private void ClearCapturedPoint()
        {
            if (this.HasCapturedPoint)
            {
                _capturedPointIndex = -1;
                // Redraws only when something changed, so the highlight around the captured point
                // disappears.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Handles a mouse down event.
        /// </summary>
        protected override bool HandleMouseDown(MouseEventArgs e)
        {
            /// Delegate to base class if the mouse is over a route attribute.
            if (this.IsMouseEventForRouteAttribute(e))
            {
                // Route attribute hits go to the base class first, so Ctrl-click on an attribute
                // marker never selects a path or deletes a point.
                return base.HandleMouseDown(e);
            }

            if (this.IsControlKeyPressed)
            {
                /// Ctrl key pressed - select nearest path if it isn't already selected.
                var actualLocation = this.DeviceToActual(e.Location);
                // Searches every path on the floor, not just the current one, so Ctrl-click can
                // switch to another path.
                this.PathManager.FindNearestSegment(actualLocation, out var path, out int segmentIndex);
                if (path != null)
                {
                    int pathIndex = this.PathManager.IndexOfPath(path);
                    if (pathIndex != this.PathManager.SelectedPathIndex)
                    {
                        this.PathManager.SelectedPathIndex = pathIndex;
                        // Handled here so the same click does not also delete a point on the newly
                        // selected path.
                        return true;   /// Event handled.
                    }
                }
            }

            {
                var currentPath = this.CurrentPath;
                // Without a selected path a plain click adds nothing; the caller decides what to
                // do with it.
                if (currentPath == null)
                {
                    /// Nothing selected - tell caller mouse event was unhandled.
                    return false;
                }

                /// A new point is being added now.
                this.ClearCapturedPoint();

                // Hit-testing is done in device units, so the pick radius stays the same size on
                // screen at any zoom level.
                int hitPathPointIndex = this.HitTestCurrentPath(e.Location);
                if (this.IsControlKeyPressed)
                {
                    // Ctrl-click away from any vertex of an already selected path does nothing,
                    // but still counts as handled.
                    if (hitPathPointIndex >= 0)
                    {
                        /// Ctrl key pressed - delete path point under cursor.
                        this.PathManager.RemovePathPoint(currentPath, hitPathPointIndex);
                    }
                }
                else
                {
                    // A click on empty map adds a vertex and captures it, so holding the button
                    // and moving drags the new point right away.
                    if (hitPathPointIndex < 0)
                    {
                        /// Not over path point - add point to current path.
                        _capturedPointIndex = this.AddPointToCurrentPath(e.Location);
                    }
                    else
                    {
                        /// Mouse over a path point - select it.
                        _capturedPointIndex = hitPathPointIndex;
                    }
                }

                this.Invalidate();

                return true;   /// Event handled.
            }
        }

        /// <summary>
        /// Index of the current path vertex closest to the specified point, or -1 if there isn't one.
        /// </summary>
        private int HitTestCurrentPath(Point devicePoint)
        {
            // Only the index is used; the squared distance is ignored.
            return this.PathManager.HitTestPath(this.CurrentPath, devicePoint, out double distance2);
        }

        /// <summary>
        /// Adds a point to the current path, inserting it between existing points if it is
        /// sufficiently close to one.
        /// Returns the index of the new point in the path.
        /// </summary>
        /// <param name="location">specified in device coordinates</param>
        private int AddPointToCurrentPath(Point location)
        {
            var currentPath = this.CurrentPath;
            if (currentPath == null)
            {
                // Callers check CurrentPath first, so reaching this means the selection changed
                // unexpectedly.
                throw new InvalidOperationException("PathEditor.AddPointToCurrentPath: CurrentPath is null.");
            }

            // Validity is taken before the insert so the editor can tell when this point takes the
            // path from one point to two.
            bool initiallyValid = this.IsPathValid(currentPath);

            var actualLocation = this.DeviceToActual(location);
            // The nearest segment is searched in actual coordinates, but its distance is converted
            // back to device units before comparing it with the pick radius.
            this.PathManager.FindNearestSegment(actualLocation, currentPath, out int segIndex, out double distance);

            /// We know the path may have new points, so make sure the graph isn't cached anymore.
            this.PathManager.InvalidateGraph();

            /// Insert or add point.
            int appendedLocationIndex;
            // Within the pick radius of a segment the point is inserted after that segment's start
            // vertex, splitting the segment; otherwise it is appended. For example, a click 3
            // device pixels from segment 2 with radius 6 inserts at index 3.
            if (segIndex >= 0 && this.ActualToDevice(distance) < this.PathPointSearchRadius)
            {
                appendedLocationIndex = currentPath.InsertPoint(segIndex + 1, actualLocation);
            }
            else
            {
                appendedLocationIndex = currentPath.AddPoint(actualLocation);
            }

            /// If adding this point made the path valid, notify any listeners so that CanCreatePath can be re-evaluated.
            if (!initiallyValid && this.IsPathValid(currentPath))
            {
                // Raised only on the change from invalid to valid, so listeners are not notified
                // for every added point.
                this.RaisePropertyChanged(CanCreatePathPropertyName);
            }

            return appendedLocationIndex;
        }

        /// <summary>
        /// Handles a mouse move event.
        /// </summary>
        protected override bool HandleMouseMove(MouseEventArgs e)
        {
            var currentPath = this.CurrentPath;
            if (currentPath == null)
            {
                /// Nothing selected - tell caller mouse event was unhandled.
                return false;
            }

            if (this.HasCapturedPoint)
            {
                /// Update the position of the point the mouse is dragging now.
                var actualLocation = this.DeviceToActual(e.Location);
                // The graph is dropped before moving the point so intersections are recomputed
                // from the new positions, and their saved annotations are matched again.
                this.PathManager.InvalidateGraph();
                currentPath.SetPoint(_capturedPointIndex, actualLocation);

                this.Invalidate();
                return true;   /// Event handled.
            }
            else
            {
                return false;  /// Tell caller mouse event was unhandled.
            }
        }

        /// <summary>
        /// Handles a mouse up event.
        /// </summary>
        protected override bool HandleMouseUp(MouseEventArgs e)
        {
            // Any button release ends a drag; clearing the captured point stops later mouse moves
            // from moving a vertex.
            this.ClearCapturedPoint();
            return true;  /// Event handled.
        }

        /// <summary>
        /// Configures our path renderer.
        /// </summary>
        protected override void InitializePathRenderer(PathRenderer renderer)
        {
            base.InitializePathRenderer(renderer);

            renderer.SelectedPathIndex = this.PathManager.SelectedPathIndex;
            renderer.SelectedPathPointRadius = this.SelectedPointDrawRadius;
            renderer.CapturedPointRadius = this.CapturedPointDrawRadius;
            // -1 when nothing is captured, so the renderer draws no larger circle.
            renderer.CapturedPathPointIndex = _capturedPointIndex;
        }

        /// <summary>
        /// Configures our intersection renderer.
        /// </summary>
        /// <param name="renderer">The IntersectionRenderer to initialize.</param>
        protected override void InitializeIntersectionRenderer(IntersectionRenderer renderer)
        {
            base.InitializeIntersectionRenderer(renderer);
            renderer.SelectedPath = this.CurrentPath;
            // Shares the captured index so the intersection renderer can tell which vertex is
            // being edited.
            renderer.SelectedPathPointIndex = _capturedPointIndex;
        }

        /// <summary>
        /// Completes any actions that are in progress.
        /// </summary>
        public override void CompleteCurrentOperation()
        {
            if (this.PathManager.SelectedPathIndex >= 0)
            {
                // Called when leaving the editing mode, so a path left with fewer than two points
                // is not kept.
                this.DeletePathIfNotValid(this.PathManager.SelectedPathIndex);
            }
        }

        /// <summary>
        /// Deletes the path at the specified index if it is not valid.
        /// </summary>
        private void DeletePathIfNotValid(int pathIndex)
        {
            var path = this.PathAt(pathIndex);
            if (path != null && !this.IsPathValid(path))
            {
                // Deleting the selected row also raises the grid's selection and RowsRemoved
                // handlers.
                this.PathManager.DeletePathAt(pathIndex);
            }
        }

        /// <summary>
        /// Is a path valid?  A path is valid if it has at least two points.
        /// </summary>
        private bool IsPathValid(ContentManager.DataModel.Wayfinding.Path path)
        {
            // Counting the points is enough: a path needs at least one segment, so zero or one
            // point is invalid.
            return path.Locations.Count() > 1;
        }

        /// <summary>
        /// Gets a multiline string that tells the user what to do in the current editing mode.
        /// </summary>
        public override string InstructionsBody
        {
            get
            {
                return
                    "* Ctrl-click to select a path, or select path using grid.\r\n" +
                    "* Click on the map to add points to the path.\r\n" +
                    "* Click and drag existing points to adjust their location.\r\n" +
                    "* Ctrl-click existing points on a selected path to delete points.\r\n" +
                    "* Hold Ctrl and Shift while dragging to pan map.";
            }
        }

        /// <summary>
        /// Gets a string that tells the user what the current editing mode does.
        /// </summary>
        public override string InstructionsTitle
        {
            get
            {
                return "Edit Path";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the subscription added in the constructor before the base class releases
                // its resources.
                this.PathManager.SelectionChanged -= this.PathManager_SelectionChanged;
            }
            base.Dispose(disposing);
        }
    }
}
