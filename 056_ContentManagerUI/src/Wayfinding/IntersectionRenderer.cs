// The wayfinding editor works on the data model's map locations, paths and assets (009 holds others of the same names).
using MapLocation = ContentManager.DataModel.MapLocation;
using Path = ContentManager.DataModel.Wayfinding.Path;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Draws every current intersection vertex as a filled dot. When a path point is selected, it
    /// also draws dashed lines along the other paths' segments that cross the segments next to that
    /// point.
    /// </summary>
    internal class IntersectionRenderer : FeatureEditorRenderer
    {
        private readonly PathManager _pathManager;
        private Pen _pen;
        private Brush _brush;

        public int IntersectionPointRadius { get; set; } = 3;

        public Color IntersectionColor { get; set; }

        public Path SelectedPath { get; set; }

        /// <summary>
        /// -1 means no point is selected, and DrawIntersectionSegments then draws nothing.
        /// </summary>
        public int SelectedPathPointIndex { get; set; } = -1;

        public IntersectionRenderer(PathManager pathManager, FloorPlanViewer floorPlanViewer, Graphics graphics) : base(floorPlanViewer, graphics)
        {
            _pathManager = pathManager;
        }

        public override void Draw()
        {
            // _brush and _pen exist only for one Draw call. The helper methods read these fields,
            // so they must run inside these using blocks. The fields are set to null afterwards so
            // a disposed object is never reused.
            using (_brush = new SolidBrush(IntersectionColor))
            using (_pen = new Pen(IntersectionColor))
            {
                DrawIntersectionPoints();
                // The dash is set after the dots are drawn with the brush, so it affects only the
                // segment lines.
                _pen.DashStyle = DashStyle.Dash;
                DrawIntersectionSegments();
            }

            _brush = null;
            _pen = null;
        }

        private void DrawIntersectionPoints()
        {
            var intersections = _pathManager.CurrentIntersections.Select(x => x.Vertex);
            foreach (var intersection in intersections)
            {
                // When WantAnnotatedOnly is set, only intersections that carry variables are
                // drawn.
                if (!WantAnnotatedOnly || intersection.HasVariables)
                    DrawIntersectionPoint(intersection);
            }
        }

        private void DrawIntersectionPoint(MapLocation intersection)
        {
            DrawMapLocation(intersection, _brush, IntersectionPointRadius);
        }

        private void DrawIntersectionSegments()
        {
            if (SelectedPath != null && SelectedPathPointIndex >= 0)
            {
                var neighbors = FindNeighboringIntersections();
                DrawIntersectingSegments(neighbors);
            }
        }

        private IEnumerable<Segment> FindNeighboringIntersections()
        {
            var result = new HashSet<Segment>();
            var indexesToCheck = new List<int>();
            // The selected point touches segment idx-1 before it and segment idx after it, as this
            // indexing implies, and an end point touches only one. For example, with 4 points and
            // point 3 selected, only segment 2 is checked.
            if(SelectedPathPointIndex > 0)
                indexesToCheck.Add(SelectedPathPointIndex-1);
            if(SelectedPathPointIndex < SelectedPath.Locations.Count()-1)
                indexesToCheck.Add(SelectedPathPointIndex);
            foreach (var idx in indexesToCheck)
            {
                foreach (var i in _pathManager.CurrentIntersections)
                {
                    // Each intersection lying on a checked segment contributes the other path's
                    // crossing segment. The HashSet drops segments that compare equal.
                    if (i.Path1 == SelectedPath && i.Segment1Index == idx)
                    {
                        var other = i.Path2.ToImpl().Segments[i.Segment2Index];
                        result.Add(other);
                    }

                    else if (i.Path2 == SelectedPath && i.Segment2Index == idx)
                    {
                        var other = i.Path1.ToImpl().Segments[i.Segment1Index];
                        result.Add(other);
                    }
                }
            }

            return result;
        }

        private void DrawIntersectingSegments(IEnumerable<Segment> intersections)
        {
            foreach (var isect in intersections)
            {
                // Segment end points are in actual map coordinates and are converted to device
                // pixels before the line is drawn.
                var startPoint = ActualToDevice(isect.P1.Position);
                var endPoint = ActualToDevice(isect.P2.Position);
                Graphics.DrawLine(_pen, startPoint, endPoint);
            }
        }
    }
}
