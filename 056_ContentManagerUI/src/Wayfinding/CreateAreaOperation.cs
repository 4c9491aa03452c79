/*
 * Builds a new area outline from mouse input and keeps its points in real-world coordinates. A
 * plain click either captures the existing point it hits or adds one, a control-click removes a
 * hit point, and dragging moves the captured point. On release the move is kept only if it creates
 * no self-intersection and no overlap with existing areas; otherwise the point is reverted or
 * dropped. After each change the completion check updates Status and CanComplete, and Complete
 * either commits the points under the reserved area index or cancels it.
 */
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using ZalvaTro.ManagerContracts;
using ZalvaTro.Wayfinding;
using static Logging;
using System.Collections.Generic;
using Point = System.Drawing.Point;

namespace ContentManager.UI.Wayfinding
{
    internal class CreateAreaOperation : AreaEditorOperation
    {
        public CreateAreaOperation(AreaEditor editor, int newAreaIndex) : base(editor)
        {
            _newAreaIndex = newAreaIndex;
            ComputeCanComplete();
        }

        /// <summary>
        /// PointSearchRadius is handed to the point hit test together with a device location, and
        /// ArcSearchRadius is compared with a distance converted to device units, so both are
        /// screen distances.
        /// </summary>
        public int PointSearchRadius { get; set; } = 6;
        public int ArcSearchRadius { get; set; } = 6;

        public bool CanComplete
        {
            get
            {
                return _canComplete;
            }
            private set
            {
                if (_canComplete != value)
                {
                    _canComplete = value;
                    RaisePropertyChanged(CanCompletePropertyName);
                }
            }
        }

        public const string CanCompletePropertyName = "CanComplete";
        private bool _canComplete;
        private readonly int _newAreaIndex;

        bool HasCapturedPoint
        {
            get { return _capturedPointIndex >= 0; }
        }

        /// <summary>
        /// Index -1 means nothing is captured; validity is reset to true so that no point is shown
        /// as invalid while idle.
        /// </summary>
        void ClearCapturedPoint()
        {
            _capturedPointIndex = -1;
            _isCapturedPointValid = true;
        }

        readonly List<PointD> _points = new List<PointD>();
        int _capturedPointIndex = -1;
        bool _isCapturedPointValid = false;
        /// <summary>
        /// The mouse-down position in real-world coordinates, set before a point is captured or
        /// added; mouse-up moves the captured point back here if its dragged position is invalid.
        /// </summary>
        PointD _originalCaptureLocation;

        public override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            ClearCapturedPoint();
            int pointHit = IndexOfPointOnNewAreaPath(e.Location);
            if (IsControlKeyPressed)
            {
                // If ctrl is down - this will remove a point
                if (pointHit >= 0)
                {
                    _points.RemoveAt(pointHit);
                    ComputeCanComplete();
                }
            }
            else
            {
                _originalCaptureLocation = DeviceToActual(e.Location);
                // If ctrl is up this will add a point to the new area path or capture the point that was hit
                _capturedPointIndex = pointHit < 0 ? AddPointToNewAreaPath(e.Location) : pointHit;
                ComputeCapturedPointValidity();
            }
            Invalidate();
            return true;
        }

        Arc CreateArcIfEnoughPoints()
        {
            if (_points.Count < 2)
                return null;
            return new Arc(_points);
        }

        /// <summary>
        /// Fewer than two points form no arc, so a capture is then always valid; otherwise the
        /// captured point must neither cross its own arc nor meet any existing area.
        /// </summary>
        void ComputeCapturedPointValidity()
        {
            if (_capturedPointIndex < 0)
            {
                _isCapturedPointValid = true;
                return;
            }
            Arc arc = CreateArcIfEnoughPoints();
            if (arc == null)
            {
                _isCapturedPointValid = true;
                return;
            }
            _isCapturedPointValid = (!arc.IsSelfIntersectingAt(_capturedPointIndex)) && (AreaManager.FindIntersectionWith(arc, _capturedPointIndex) == null);
        }

        /// <summary>
        /// Tests the outline as if it were closed into a polygon. An empty reason is the only case
        /// that allows completion, and the reason also becomes the status text.
        /// </summary>
        void ComputeCanComplete()
        {
            string reason;

            if (_points.Count < 3)
                reason = "Need at least three points to add area";
            else
            {
                Arc closedArc = Arc.CreatePolygon(_points, new Area());
                if (closedArc.IsSelfIntersectingAt(0))
                    reason = "Closing new area would create a self-intersection";
                else if (AreaManager.FindIntersectionWith(closedArc, 0) != null)
                    reason = "Closing new area would create an intersection with an existing area";
                else
                    reason = string.Empty;
            }

            Status = reason;
            CanComplete = string.IsNullOrEmpty(reason);
        }

        int IndexOfPointOnNewAreaPath(System.Drawing.Point deviceLocation)
        {
            double distance;
            return AreaManager.HitTestPoints(_points, deviceLocation, PointSearchRadius, out distance);
        }

        /// <summary>
        /// With fewer than two points the new point is appended. Otherwise a click within
        /// ArcSearchRadius of the nearest segment inserts the point after that segment's first
        /// point: with A, B, C and segment 1 (B to C) it lands at index 2, giving A, B, new, C.
        /// Returns the index to capture.
        /// </summary>
        int AddPointToNewAreaPath(System.Drawing.Point deviceLocation)
        {
            PointD actual = DeviceToActual(deviceLocation);
            Arc arc = CreateArcIfEnoughPoints();
            if (arc == null)
            {
                _points.Add(actual);
                return (_points.Count - 1);
            }
            // Now that we have an arc, determine whether we want to add this new point
            // in the middle of the arc (added "nearly" on the existing arc) or at the
            // end of the arc.
            double projectedDistance;
            int segment = arc.FindNearestSegment(actual, out projectedDistance);
            if ((segment >= 0) && (ActualToDevice(projectedDistance) < ArcSearchRadius))
            {
                int insertionPointIndex = (segment + 1);
                _points.Insert(insertionPointIndex, actual);
                return insertionPointIndex;
            }
            _points.Add(actual);
            return (_points.Count - 1);
        }

        /// <summary>
        /// Returns false when nothing is captured, so the move is left to other handlers.
        /// </summary>
        public override bool HandleMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (HasCapturedPoint)
            {
                _points[_capturedPointIndex] = DeviceToActual(e.Location);
                ComputeCapturedPointValidity();
                Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the original spot is also invalid, the point is removed; one case is a newly added
        /// point whose own position meets an area. Returns true even when nothing was captured.
        /// </summary>
        public override bool HandleMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (HasCapturedPoint)
            {
                ComputeCapturedPointValidity();
                if (!_isCapturedPointValid)
                {
                    _points[_capturedPointIndex] = _originalCaptureLocation;
                    ComputeCapturedPointValidity();
                    if (!_isCapturedPointValid)
                        _points.RemoveAt(_capturedPointIndex);
                }
                ClearCapturedPoint();
                ComputeCanComplete();
                Invalidate();
            }
            return true;
        }

        /// <summary>
        /// A lone point is drawn as a point, and two or more points are drawn as an arc with the
        /// captured index and its validity.
        /// </summary>
        public override void InitializeAreaRenderer(AreaRenderer renderer)
        {
            base.InitializeAreaRenderer(renderer);
            if (_points.Count == 1)
                renderer.SetNewAreaPoint(_points[0]);
            else
            {
                Arc arc = CreateArcIfEnoughPoints();
                if (arc != null)
                    renderer.SetSelectedArc(arc, _capturedPointIndex, _isCapturedPointValid);
            }
        }

        /// <summary>
        /// An outline that cannot complete is not committed; its reserved index goes to CancelArea
        /// instead.
        /// </summary>
        public void Complete()
        {
            if (CanComplete)
            {
                AreaManager.CommitArea(_newAreaIndex, _points);
                Invalidate();
            }
            else
                Cancel();
        }

        public void Cancel()
        {
            AreaManager.CancelArea(_newAreaIndex);
            Invalidate();
        }
    }
}
