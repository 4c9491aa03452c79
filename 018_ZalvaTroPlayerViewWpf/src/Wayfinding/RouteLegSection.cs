/*
 * Draws one section of a route leg as a polyline through its points, in device coordinates under
 * the container's content transform, plus markers for the points that count as breadcrumbs.
 * EndIndex limits how many points are shown. It starts at int.MaxValue, so every point is shown,
 * and HandlePointEvent sets it as the section animation reaches points. Each change rebuilds the
 * polyline, and breadcrumb points are passed to the leg. StartAnimation adds a second line segment
 * to the figure and hands it to a new section animation. When that animation reports Stopped or
 * Completed, the segment is removed and AnimationCompleted is raised, which RouteLegAnimation uses
 * to move on to the next section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class RouteLegSection
    {
        public RouteLegSection(RouteLeg leg, IEnumerable<RoutePointFeatureSet> points, Color lineColor, Pen linePen)
        {
            _leg = leg;

            var polyLine = new PolyLineSegment();
            // One open figure holding one polyline segment. Its default start point is replaced in
            // InitializePoints.
            _lineGeometry = new PathGeometry(Enumerable.Repeat(new PathFigure(default(Point), new PathSegment[] { polyLine }, false), 1));
            // Binding the geometry's transform to the container's content transform moves the line
            // with the container, without rebuilding its device-coordinate points.
            BindingOperations.SetBinding(_lineGeometry, Geometry.TransformProperty, new Binding
            {
                Source = Container,
                Path = new PropertyPath(RouteContainer.ContentTransformProperty)
            });

            // This must follow creation of the geometry, because it writes the figure's start
            // point and the polyline points.
            InitializePoints(points);
            LinePen = linePen;

            // Without an appearance there is no point renderer, and RenderPathPoints then draws no
            // markers.
            if (Container.PathPointAppearance != null)
                _pointRenderer = new PointRenderer(Container.PathPointAppearance, lineColor);
        }

        /// <summary>
        /// When false, ShouldDrawPathPoint rejects every point. The section then draws no markers,
        /// raises no breadcrumb events and contributes no breadcrumbs to the leg.
        /// </summary>
        public bool WantBreadcrumbEvents { get; set; } = true;

        #region VISIBILITY
        /// <summary>
        /// Index into AllPoints of the last point shown. 0 shows only the start point, and a
        /// negative value shows none.
        /// </summary>
        public int EndIndex { get; private set; } = int.MaxValue;
        #endregion

        #region POINTS
        public RoutePointFeatureSet StartPoint { get; private set; }
        public IEnumerable<RoutePointFeatureSet> SubsequentPoints { get; private set; }

        internal System.Windows.Point DeviceLocation(RoutePointFeatureSet routePoint)
        {
            return _leg.DeviceLocation(routePoint);
        }

        public int IndexOfPoint(RoutePointFeatureSet breadcrumb)
        {
            int j = 0;
            foreach (RoutePointFeatureSet p in AllPoints)
            {
                if (ReferenceEquals(p, breadcrumb))
                    return j;
                j++;
            }

            return -1;
        }

        /// <summary>
        /// Index 0 is StartPoint, and index n is SubsequentPoints[n-1]. With 4 points, index 2
        /// gives the third point, and index 4 or a negative index gives null.
        /// </summary>
        public RoutePointFeatureSet PointAt(int index)
        {
            if (index < 0)
                return null;
            if (index == 0)
                return StartPoint;

            int indexM1 = index - 1;
            if (indexM1 < SubsequentPoints.Count())
                return SubsequentPoints.ElementAt(indexM1);

            return null;
        }

        private void InitializePoints(IEnumerable<RoutePointFeatureSet> routePoints)
        {
            if (routePoints == null)
                throw new ArgumentNullException("routePoints");
            // Two points are the fewest that make a line, and the start point is split from the
            // rest below.
            if (routePoints.Count() < 2)
                throw new ArgumentException("Points must have at least two values.");

            StartPoint = routePoints.First();
            LinePathFigure.StartPoint = DeviceLocation(StartPoint);
            SubsequentPoints = routePoints.Skip(1).ToArray();
            // Length is computed here only, from the device locations of the points at
            // construction.
            ComputeLength();
            UpdatePolyLinePoints();
        }
        #endregion

        #region LENGTH
        private void ComputeLength()
        {
            var lastPoint = StartPoint;
            double sum = 0.0;
            foreach (var point in SubsequentPoints)
            {
                // For example, the points (0,0), (3,4) and (3,10) give 5 + 6 = 11.
                sum += DeviceDistance(lastPoint, point);
                lastPoint = point;
            }

            Length = sum;
        }

        public double DeviceDistance(RoutePointFeatureSet p1, RoutePointFeatureSet p2)
        {
            var delta = (DeviceLocation(p1) - DeviceLocation(p2));
            return delta.Length;
        }

        public double Length { get; private set; }
        #endregion

        #region DRAWING
        private PathFigure LinePathFigure => _lineGeometry.Figures[0];
        private PolyLineSegment PolyLine => (PolyLineSegment)LinePathFigure.Segments[0];
        public Pen LinePen { get; }

        public bool ShouldDrawPathPoint(RoutePointFeatureSet p)
        {
            // A point counts as a breadcrumb only if breadcrumb events are wanted and, when the
            // container draws annotated points only, the point has breadcrumbs.
            return WantBreadcrumbEvents && (!Container.DrawAnnotatedPathPointsOnly || p.HasBreadcrumbs);
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(null, LinePen, _lineGeometry);
            RenderPathPoints(dc);
        }

        private void RenderPathPoints(DrawingContext dc)
        {
            var pr = _pointRenderer;
            if (pr != null)
            {
                foreach (var p in VisiblePoints)
                {
                    if (!ShouldDrawPathPoint(p))
                        continue;

                    var zalvatroLocation = p.Point.Location;
                    // Each marker is drawn at the origin and moved by a translate transform built
                    // from the point's own location.
                    var transformToActualLocation = Container.CreateActualToViewportTranslateTransform(zalvatroLocation);

                    dc.PushTransform(transformToActualLocation);
                    // Each pushed transform is popped straight after the marker is drawn, so it
                    // does not apply to the next marker.
                    pr.Render(new Point(0, 0), dc);
                    dc.Pop();
                }
            }
        }

        public IEnumerable<RoutePointFeatureSet> AllPoints => Enumerable.Repeat(StartPoint, 1).Concat(SubsequentPoints);

        public IEnumerable<RoutePointFeatureSet> VisiblePoints
        {
            get
            {
                // For example, EndIndex 2 gives the start point plus two subsequent points, which
                // is AllPoints[0..2], and int.MaxValue gives every point.
                if (EndIndex >= 0)
                    return Enumerable.Repeat(StartPoint, 1).Concat(VisibleSubsequentPoints);

                return Enumerable.Empty<RoutePointFeatureSet>();
            }
        }

        private IEnumerable<RoutePointFeatureSet> VisibleSubsequentPoints
        {
            get
            {
                if (EndIndex >= 1)
                    return SubsequentPoints.Take(EndIndex);

                return Enumerable.Empty<RoutePointFeatureSet>();
            }
        }
        #endregion

        #region MANAGING ANIMATION
        public void StartAnimation(RouteAnimationTiming timing, TimeSpan breadcrumbDelay, int endIndex)
        {
            // A start while an animation is active is ignored.
            if (IsAnimating) return;

            var lineSegment = new LineSegment();
            // The animated segment becomes Segments[1], after the polyline at index 0.
            // HandleAnimationStopped removes it from there.
            LinePathFigure.Segments.Add(lineSegment);
            _animation = new RouteLegSectionAnimation(this, timing, breadcrumbDelay);
            _animation.Start(lineSegment, endIndex);
        }

        private bool IsAnimating => _animation != null;

        public void PauseAnimation()
        {
            var animation = _animation;
            if (animation != null)
                animation.Pause();
        }

        public void ResumeAnimation()
        {
            var animation = _animation;
            if (animation != null)
                animation.Resume();
        }

        public void StopAnimation()
        {
            var animation = _animation;
            if (animation != null)
                animation.Stop();
        }

        public event EventHandler AnimationCompleted;

        protected virtual void OnAnimationCompleted(EventArgs e)
        {
            AnimationCompleted?.Invoke(this, e);
        }

        private void UpdatePolyLinePoints()
        {
            var pl = PolyLine;
            pl.Points.Clear();
            // Only the revealed points are added. The start point is already the figure's start
            // point.
            foreach (var p in VisibleSubsequentPoints)
            {
                pl.Points.Add(DeviceLocation(p));
            }

            _leg.InvalidateContainer();
        }
        #endregion

        #region ENDING VECTOR
        public event EventHandler EndingVectorChanged;

        protected virtual void OnEndingVectorChanged(EventArgs e)
        {
            EndingVectorChanged?.Invoke(this, e);
        }

        public Tuple<Point, Point> EndingVector
        {
            get
            {
                var animation = _animation;
                // While animating, the animation's vector is used when it is not null. Otherwise
                // the vector comes from the drawn polyline.
                return animation?.EndingVector ?? EndingVectorFromPolyLine;
            }
        }

        private Tuple<Point, Point> EndingVectorFromPolyLine
        {
            get
            {
                var points = PolyLine.Points;
                Point lastPoint;
                // With no polyline points there is no vector. With one, the vector runs from the
                // start point to that point. Otherwise it runs from the second-to-last point to
                // the last.
                switch (points.Count)
                {
                    case 0:
                        return null;
                    case 1:
                        lastPoint = DeviceLocation(this.StartPoint);
                        break;
                    default:
                        lastPoint = points[points.Count - 2];
                        break;
                }

                var currentPoint = points.Last();
                // A zero-length vector gives null, because it has no direction.
                return lastPoint != currentPoint ? Tuple.Create(lastPoint, currentPoint) : null;
            }
        }
        #endregion

        #region HANDLING ANIMATION EVENTS
        internal void HandlePointEvent(RouteLegSectionAnimation animation, RouteLegSectionPointEvent pointEvent)
        {
            if (pointEvent == null)
                return;

            // The polyline is rebuilt only when the revealed range actually changes.
            if (EndIndex != pointEvent.Index)
            {
                EndIndex = pointEvent.Index;
                UpdatePolyLinePoints();
            }

            if (ShouldDrawPathPoint(pointEvent.FeatureSet))
                _leg.RaiseBreadcrumbOccurred(pointEvent, animation);
        }

        internal void NotifyEndingVectorChanged()
        {
            OnEndingVectorChanged(EventArgs.Empty);
        }

        internal void HandleAnimationStateChanged(RouteLegSectionAnimation animation)
        {
            // State changes from an animation that is not this section's current one are ignored.
            if (animation != _animation)
            {
                Logging.Logger.Error("RouteLegSection.HandleAnimationStateChanged: animation mismatch. Ignoring.");
                return;
            }

            var state = animation.CurrentState;
            switch (state)
            {
                case RouteLegSectionAnimationState.Stopped:
                case RouteLegSectionAnimationState.Completed:
                    HandleAnimationStopped();
                    break;
                case RouteLegSectionAnimationState.Running:
                    break;
                case RouteLegSectionAnimationState.Paused:
                    break;
            }
        }

        private void HandleAnimationStopped()
        {
            // The field is cleared before AnimationCompleted is raised, so IsAnimating is already
            // false when listeners run.
            _animation = null;
            var segments = LinePathFigure.Segments;
            // The animated segment is removed, and the polyline at index 0 stays.
            if (segments.Count > 1)
                segments.RemoveAt(1);
            OnAnimationCompleted(EventArgs.Empty);
        }
        #endregion

        #region PRIVATE
        private RouteContainer Container => _leg.Container;

        private readonly RouteLeg _leg;
        private readonly PathGeometry _lineGeometry;
        private readonly PointRenderer _pointRenderer;
        private RouteLegSectionAnimation _animation;
        #endregion
    }
}
