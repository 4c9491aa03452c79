/*
 * Animates the drawing of a route, revealing it from the first point toward the last over a set
 * leg duration and optionally repeating legs with a pause between them. The constructor
 * precomputes cumulative distances. Start creates a 60 ms WinForms timer whose Tick handler maps
 * elapsed time to a distance, finds the segment it falls in, and stores the current index and an
 * interpolated end point. DoPaint reads that shared state and draws whatever part is revealed when
 * it is called. Without a RouteAnimation the full route is shown statically and Start does
 * nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using ZalvaTro.Wayfinding;
using ZalvaTro.Base;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Wayfinding {
    public class RouteLegAnimator : IDisposable {
        private readonly RoutePoint[] _points;
        private readonly RouteAnimation _animation;
        /// <summary>
        /// _distance[q] is the path length from point 0 to point q, so the array is ascending and
        /// its last entry is the route's total length; points (0,0), (3,4), (3,10) give 0, 5, 11.
        /// </summary>
        private readonly double[] _distance;
        private DateTime _startTime;
        private int _currPointIndex;
        private int _currLegCount;
        /// <summary>
        /// Non-null while pausing between legs, and holds the time the pause began.
        /// </summary>
        private DateTime? _legIntervalStartTime;
        /// <summary>
        /// Extra end point inside the current segment, or null when the revealed route ends exactly
        /// on a stored point.
        /// </summary>
        private RoutePoint _currInterpolatedPoint;
        private System.Windows.Forms.Timer _timer;
        private bool _isComplete;

        public RouteLegAnimator(IEnumerable<RoutePoint> points) :this(points, null) {
        }

        public RouteLegAnimator(IEnumerable<RoutePoint> points, RouteAnimation animation) {
            if( points == null )
                throw new ArgumentNullException("points");
            if( points.Count() < 2 )
                throw new ArgumentException("Route must have at least two points.");

            InterimPathEndCap = LineCap.Round;
            TerminalPathEndCap = LineCap.ArrowAnchor;
            InProgressEgressEndCap = LineCap.Round;
            CompleteEgressEndCap = LineCap.RoundAnchor;
            PathPenStartCap = LineCap.RoundAnchor;
            PathPenLineJoin = LineJoin.Round;
            EgressPenStartCap = LineCap.RoundAnchor;
            EgressPenLineJoin = LineJoin.Round;

            _points = points.ToArray();
            _animation = animation;

            _distance = new double[_points.Length];
            double total = _distance[0] = 0.0;
            RoutePoint lastPoint = _points[0];
            for( int q = 1; q < _points.Length; ++q ) {
                RoutePoint curPoint = _points[q];
                total += MathUtil.Distance(lastPoint.Location.Position, curPoint.Location.Position);
                _distance[q] = total;
                lastPoint = curPoint;
            }


            // With no animation, the index starts at the last point so DoPaint draws the whole
            // route at once.
            _currPointIndex = CanAnimate ? 0 : _points.Length - 1;
            _currInterpolatedPoint = null;
            _currLegCount = 0;
            _legIntervalStartTime = null;
            _isComplete = false;
        }

        public LineCap InterimPathEndCap { get; set; }
        public LineCap TerminalPathEndCap { get; set; }
        public LineCap InProgressEgressEndCap { get; set; }
        public LineCap CompleteEgressEndCap { get; set; }

        public LineCap PathPenStartCap { get; set; }
        public LineJoin PathPenLineJoin { get; set; }
        public LineCap EgressPenStartCap { get; set; }
        public LineJoin EgressPenLineJoin { get; set; }

        private bool CanAnimate {
            get { return _animation != null; }
        }

        private bool IsAnimating {
            get { return _timer != null; }
        }

        public event EventHandler Complete;

        protected virtual void OnComplete(EventArgs e) {
            EventHandler handler = Complete;
            if( handler != null )
                handler(this, e);
        }

        public event EventHandler IntervalBegin;

        protected virtual void OnIntervalBegin(EventArgs e) {
            EventHandler handler = IntervalBegin;
            if( handler != null )
                handler(this, e);
        }

        public event EventHandler IntervalEnd;

        protected virtual void OnIntervalEnd(EventArgs e) {
            EventHandler handler = IntervalEnd;
            if( handler != null )
                handler(this, e);
        }

        public event EventHandler Step;

        protected virtual void OnStep(EventArgs e) {
            EventHandler handler = Step;
            if( handler != null )
                handler(this, e);
        }
 
        public void Start() {
            if( CanAnimate && !IsAnimating ) {
                _startTime = DateTime.Now;
                _timer = new Timer() {Interval = 60 };
                _timer.Tick += Timer_Tick;
                _timer.Start();
            }
        }
 
        public void Stop() {
            if( IsAnimating ) {
                // _timer is cleared before disposal so IsAnimating turns false at once; after the
                // last leg this switches DoPaint to the complete egress cap.
                Timer timer = _timer;
                _timer = null;
                timer.Tick -= Timer_Tick;
                timer.Dispose();
            }
        }
 
        /// <summary>
        /// Sets caps and joins on the caller's pens, then walks the revealed points and splits them
        /// into runs wherever GraphKey.Matches reports a break between neighbours. Each finished
        /// run is drawn with the interim end cap, and the break itself becomes one egress-pen
        /// segment. The last run gets the terminal cap, an arrow by default. A run of a single
        /// point is not drawn.
        /// </summary>
        public void DoPaint(Graphics g, CoordinateSystem coordSystem, Pen pathPen, Pen egressPen) {
            pathPen.StartCap = PathPenStartCap;
            pathPen.LineJoin = PathPenLineJoin;
            egressPen.StartCap = EgressPenStartCap;
            egressPen.LineJoin = EgressPenLineJoin;

            IEnumerable<RoutePoint> pts = _points.Take(_currPointIndex + 1);
            if( _currInterpolatedPoint != null )
                pts = pts.Concat(new RoutePoint[] {_currInterpolatedPoint});

            List<Point> deviceRoute = new List<Point>(pts.Count());
            RoutePoint last = pts.First();
            deviceRoute.Add(UiUtil.PointIToGdiPoint(coordSystem.ActualToDevice(last.Location.Position)));
            foreach( RoutePoint current in pts.Skip(1) ) {                
                Point devicePoint = UiUtil.PointIToGdiPoint(coordSystem.ActualToDevice(current.Location.Position));
                if( GraphKey.Matches(last, current) == false ) {
                    if( deviceRoute.Count > 1 ) {
                        pathPen.EndCap = InterimPathEndCap;
                        g.DrawLines(pathPen, deviceRoute.ToArray());
                    }
                    egressPen.EndCap = IsAnimating ? InProgressEgressEndCap : CompleteEgressEndCap;
                    g.DrawLine(egressPen, deviceRoute.Last(), devicePoint);
                    // The new run restarts at the point after the break, so the path pen does not
                    // redraw the egress segment.
                    deviceRoute.Clear();
                }                
                deviceRoute.Add(devicePoint);
                last = current;
            }

            if( deviceRoute.Count > 1 ) {
                pathPen.EndCap = TerminalPathEndCap;
                g.DrawLines(pathPen, deviceRoute.ToArray());
            }
        }

        /// <param name="distance">Distance along segment from [i] toward [j].</param>
        private PointD PointAlongSegment(double distance) {
            // Linear interpolation between the current point and the next, with t clamped to
            // [0,1]; on the segment (3,4)-(3,10), a distance of 2 gives t = 1/3 and the point
            // (3,6).
            PointD p1 = _points[_currPointIndex].Location.Position;
            PointD p2 = _points[_currPointIndex + 1].Location.Position;
            double segLength = MathUtil.Distance(p1, p2);
            double t = distance / segLength;
            if( t <= 0.0 ) {
                return p1;
            } else if( t >= 1.0 ) {
                return p2;
            } else {
                float x = (float)(p1.X + (p2.X - p1.X) * t);
                float y = (float)(p1.Y + (p2.Y - p1.Y) * t);
                return new PointD(x, y);
            }
        }

        /// <summary>
        /// While a pause is active, each tick only waits for LegInterval to pass, then raises
        /// IntervalEnd and restarts from the first point. Otherwise the tick either finishes the
        /// leg or advances the reveal point. It then raises Step, followed by Complete or
        /// IntervalBegin if either state was just entered.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e) {
            DateTime currentTime = DateTime.Now;
            TimeSpan time = currentTime - _startTime;

            if( _legIntervalStartTime != null ) {
                if( currentTime - _legIntervalStartTime.Value < _animation.LegInterval )
                    return;
                OnIntervalEnd(EventArgs.Empty);
                _currPointIndex = 0;
                _legIntervalStartTime = null;
                // Resetting _startTime makes the next leg's elapsed time start from zero.
                _startTime = currentTime;
                return;
            } else {
                // Once LegDuration has elapsed, the whole route is revealed and the leg is
                // counted.
                if( time >= _animation.LegDuration ) {
                    _currPointIndex = _points.Length - 1;
                    _currInterpolatedPoint = null;
                    _currLegCount += 1;
                    // Another leg follows when LegCount is above 1 and not yet reached, or
                    // indefinitely when LegCount is zero or negative; a LegCount of 1 finishes
                    // after one leg.
                    if( _animation != null && ((_animation.LegCount > 1 && _currLegCount < _animation.LegCount) || _animation.LegCount <= 0) ) {
                        _legIntervalStartTime = currentTime;
                    } else {
                        _isComplete = true;
                        Stop();
                    }
                } else {
                    // The fraction of the duration elapsed times the total length; halfway through
                    // a route of total length 11 this gives 5.5.
                    double currDistance = (time.TotalMilliseconds / _animation.LegDuration.TotalMilliseconds) * _distance.Last();
                    int i = Array.BinarySearch(_distance, currDistance);
                    if( i >= 0 ) {
                        // The current travel distance exactly matches the route index distance.
                        _currPointIndex = i;
                        _currInterpolatedPoint = null;
                    } else {
                        // The current travel distance is somewhere in between segments.
                        _currPointIndex = ~i - 1;
                        if( _currPointIndex == _points.Length - 1 ) {
                            // Reached the end of route.
                            _currInterpolatedPoint = null;
                        } else {
                            PointD p = PointAlongSegment(currDistance - _distance[_currPointIndex]);
                            RoutePoint p2 = _points[_currPointIndex + 1];
                            MapLocation loc = new MapLocation(p.X, p.Y, p2.FloorIndex, p2.Zone);
                            // The interpolated point takes its floor, zone and flags from the end
                            // point of its segment.
                            _currInterpolatedPoint = new RoutePoint(loc, p2.IsForward, p2.IsVertex, p2.PathName);
                        }
                    }
                }
            }

            // Ticks that wait in a pause or end one return early and never reach this line.
            OnStep(EventArgs.Empty);

            if( _isComplete ) {
                OnComplete(EventArgs.Empty);
            } else if( _legIntervalStartTime != null ) {
                OnIntervalBegin(EventArgs.Empty);
            }
        }

        public bool IsDisposed { get; private set; }

        ~RouteLegAnimator() {
            // Passing false means Stop is skipped during finalization.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if( IsDisposed )
                return;

            if( disposing ) {
                Stop();
            }

            IsDisposed = true;
        }
    }
}
