/*
 * Lets the user resize or move one or more ITrackable items with the mouse through a frame of grab
 * handles, snapping edges and centers to nearby peers or to a grid. The tracker's bounds are the
 * item collection's bounds inflated by the handle size, and its window region is cut down to that
 * frame, so the interior stays with the items underneath. A mouse press records the screen
 * position and the item bounds and gathers peers. Each later move measures the total drag from
 * that press, snaps the proposed edges, lets Tracking handlers adjust the rectangle and then
 * applies it. Magenta snap lines are painted on the parent and over the tracked items, and the
 * release clears them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Shared;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Provides interactive resizing of <see cref="ITrackable"/>.
    /// </summary>
    public class RectTracker : Control
    {

        /// <summary>
        /// Width in pixels of the ring kept inside each item when several are tracked, so each item
        /// shows its own outline in the tracker's region.
        /// </summary>
        protected const int IndividualBorderSize = 2;

        private IContainer _components;

        /// <summary>
        /// CanHit reads this: clearing it disables the left and right handles and every corner
        /// handle, which also stops OnPaint drawing them. Moving through the middle is unaffected.
        /// </summary>
        private bool _canResizeHorizontal = true;
        public bool CanResizeHorizontal
        {
            get { return _canResizeHorizontal; }
            set { _canResizeHorizontal = value; }
        }

        /// <summary>
        /// CanHit reads this: clearing it disables the top and bottom handles and every corner
        /// handle. Moving is unaffected.
        /// </summary>
        private bool _canResizeVertical = true;
        public bool CanResizeVertical
        {
            get { return _canResizeVertical; }
            set { _canResizeVertical = value; }
        }

        /// <summary>
        /// Size.Empty means no grid. CheckedX and CheckedY round to this grid only while
        /// SnapToPeers is false.
        /// </summary>
        private Size _gridSize = Size.Empty;
        /// <summary>
        /// Gets or sets the grid Size (when SnapToPeers is false).
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size GridSize
        {
            get { return _gridSize; }
            set { _gridSize = value; }
        }

        /// <summary>
        /// Takes precedence over GridSize in CheckedX and CheckedY, so the grid is ignored while
        /// this is true.
        /// </summary>
        private bool _snapToPeers = true;
        /// <summary>
        /// Gets or sets whether or not resizing should adjust for peer edges.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SnapToPeers
        {
            get { return _snapToPeers; }
            set { _snapToPeers = value; }
        }

        private int _peerSnapTolerance = 4;
        /// <summary>
        /// Gets or sets the maximum number of pixels from the edge of another control that this <see cref="RectTracker"/> will snap to.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int PeerSnapTolerance
        {
            get { return _peerSnapTolerance; }
            set
            {
                // Zero and negative values are dropped silently and the previous tolerance is
                // kept, so the tolerance is never below 1.
                if (value > 0)
                    _peerSnapTolerance = value;
            }
        }

        private bool _AllowZorderChange = true;
        public bool AllowZorderChange
        {
            get { return _AllowZorderChange; }
            set
            {
                // Switching from false to true brings the tracker to the front at once, because
                // TrackerToFront leaves the z-order alone while changes are disallowed.
                if (!_AllowZorderChange && value == true)
                { this.BringToFront(); }
                _AllowZorderChange = value;
            }
        }

        /// <summary>
        /// Selects which edge or center of a peer's bounds GetPeerDimensionToCheck returns. Left,
        /// HorizontalCenter and Right are compared with x values; Top, VerticalCenter and Bottom
        /// with y values.
        /// </summary>
        private enum DimensionToCheck
        {
            Left,
            HorizontalCenter,
            Right,
            Top,
            VerticalCenter,
            Bottom
        }

        /// <summary>
        /// Handle rectangles in tracker client coordinates, empty when nothing is tracked. HitTest
        /// and OnPaint index this array with ResizeBorder values below Middle, so the slot order
        /// has to follow that enum's order.
        /// </summary>
        private Rectangle[] _handles = Array.Empty<Rectangle>();

        /// <summary>
        /// The tracked items. Their Bounds is the rectangle the tracker frames and resizes, and it
        /// shares coordinates with the tracker's own Bounds, because CalculateBounds inflates it
        /// and assigns it directly.
        /// </summary>
        private readonly RectTrackerItems _trackedControl = new RectTrackerItems();

        /// <summary>
        /// Also sets the thickness of the frame, because CalculateBounds inflates the tracked
        /// bounds by this much on every side.
        /// </summary>
        private Size _handleSize = new Size(6, 6);

        /// <summary>
        /// The current minimum controls size.  DO NOT CHANGE DEFAULT VALUE (8, 8).
        /// </summary>
        protected Size _minimumControlSize = new Size(8, 8);

        /// <summary>
        /// Candidates for snapping, rebuilt on each mouse press. Items that are themselves tracked
        /// are skipped when snapping.
        /// </summary>
        private readonly List<ITrackable> _peers = new List<ITrackable>();

        public RectTracker()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Calculates the size and positions of the resizing handles.
        /// </summary>
        private void CalculateHandlePositions()
        {
            // With nothing tracked there are no handles, so HitTest finds none and OnPaint has
            // nothing to index.
            if (!_trackedControl.Any())
            {
                _handles = Array.Empty<Rectangle>();
                return;
            }

            _handles = new Rectangle[8];
            // The tracked rectangle is placed one handle size in from the tracker's corner.
            // Example: tracked bounds 100x50 with 6x6 handles give local (6,6,100,50), so Right is
            // 106 and Bottom is 56; the tracker is 112x62 and the top-right handle spans x 106 to
            // 112, ending on its right edge.
            Rectangle local = new Rectangle(_handleSize.Width, _handleSize.Height, _trackedControl.Bounds.Width, _trackedControl.Bounds.Height);

            _handles[0] = new Rectangle(new Point(0, 0), _handleSize);
            _handles[2] = new Rectangle(new Point(local.Right, 0), _handleSize);
            _handles[3] = new Rectangle(new Point(0, local.Bottom), _handleSize);
            _handles[1] = new Rectangle(new Point(local.Right, local.Bottom), _handleSize);
            // Halving Right and Bottom puts each side handle's left or top edge there. With Right
            // 106, the top handle starts at 53 and spans to 59, so it is centered on the tracker's
            // 112-pixel width at 56.
            _handles[4] = new Rectangle(new Point(local.Right / 2, 0), _handleSize);
            _handles[5] = new Rectangle(new Point(local.Right / 2, local.Bottom), _handleSize);
            _handles[6] = new Rectangle(new Point(0, local.Bottom / 2), _handleSize);
            _handles[7] = new Rectangle(new Point(local.Right, local.Bottom / 2), _handleSize);
        }

        /// <summary>
        /// Determines whether the given resize handle may be used.
        /// </summary>
        /// <param name="rb">The resize handle to check.</param>
        private bool CanHit(ResizeBorder rb)
        {
            // Middle and any value not listed fall to the default and are never usable as handles;
            // the move mode comes from HitTest instead.
            bool usable;
            switch (rb)
            {
                case ResizeBorder.Top:
                case ResizeBorder.Bottom:
                    usable = CanResizeVertical;
                    break;
                case ResizeBorder.TopLeft:
                case ResizeBorder.BottomRight:
                case ResizeBorder.TopRight:
                case ResizeBorder.BottomLeft:
                    usable = CanResizeHorizontal && CanResizeVertical;
                    break;
                case ResizeBorder.Left:
                case ResizeBorder.Right:
                    usable = CanResizeHorizontal;
                    break;
                default:
                    usable = false;
                    break;
            }
            return usable;
        }

         /// <summary>
        /// Tests whether <paramref name="point"/> is over a resize handle.
        /// </summary>
        /// <param name="point">The point to test, in client coordinates.</param>
        protected void HitTest(Point point)
        {
            bool handleHit = false;

            if (_handles.Length > 0)
            {
                // Handles are tried in ResizeBorder order and the loop stops at the first usable
                // one that contains the point. Handles disabled by the resize flags are passed
                // over.
                for (ResizeBorder b = 0; b < ResizeBorder.Middle; b++)
                {
                    if (CanHit(b) && _handles[(int)b].Contains(point))
                    {
                        handleHit = true;
                        _currentBorder = b;
                        break;
                    }
                }//.for
            }

            // A point inside the client area but on no handle selects a move. A point outside
            // leaves _currentBorder as it was, so CheckCursor then sets that same cursor again.
            if (!handleHit && this.ClientRectangle.Contains(point))
                _currentBorder = ResizeBorder.Middle;

            CheckCursor();
        }

        /// <summary>
        /// Set by HitTest and read by CheckCursor, ResizeTrackedControl and the Tracking event.
        /// OnMouseMove does not hit-test while the left button is held, so a drag keeps the mode
        /// chosen before the press.
        /// </summary>
        private ResizeBorder _currentBorder;

        /// <summary>
        /// Indicates if we're busy programatically resizing the tracked control - avoids infinite recursion in 'TrackedControl_Resize'.
        /// </summary>
        private bool _resizingTrackedControl;

        /// <summary>
        /// Parent whose Paint event has Parent_Paint attached, kept so the handler can be detached
        /// from it when the tracker gets a new parent.
        /// </summary>
        private Control _lastParent;

        /// <summary>
        /// Checks the cursor.
        /// </summary>
        protected void CheckCursor()
        {
            // Called after every hit test and on mouse down, so the cursor matches the handle or
            // move area under the pointer.
            switch (_currentBorder)
            {
                case ResizeBorder.Left:
                case ResizeBorder.Right:
                    Cursor.Current = Cursors.SizeWE;
                    return;
                case ResizeBorder.Top:
                case ResizeBorder.Bottom:
                    Cursor.Current = Cursors.SizeNS;
                    return;
                case ResizeBorder.TopRight:
                case ResizeBorder.BottomLeft:
                    Cursor.Current = Cursors.SizeNESW;
                    return;
                case ResizeBorder.BottomRight:
                case ResizeBorder.TopLeft:
                    Cursor.Current = Cursors.SizeNWSE;
                    return;
                case ResizeBorder.Middle:
                    Cursor.Current = Cursors.SizeAll;
                    return;
                default:
                    Cursor.Current = Cursors.Arrow;
                    return;
            }
        }

        /// <summary>
        /// Gets the tracker's <see cref="Control.Parent"/>'s controls tracked.
        /// This should adhere to an interface contract <seealso cref="ITrackable"/> .
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITrackable[] TrackedControls
        {
            get
            {
                // Returns null rather than an empty array, so the TrackedControlEventArgs raised
                // after removing every item carry null.
                if (!_trackedControl.Any())
                    return null;

                var trackedControlsList = new List<ITrackable>(_trackedControl.Count);
                foreach (var item in _trackedControl)
                    trackedControlsList.Add(item.Tracked);

                return trackedControlsList.ToArray();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITrackable TrackedControl
        {
            get
            {
                if (!_trackedControl.Any())
                    return null;

                return _trackedControl[0].Tracked;
            }
            set
            {
                // Assigning the item that is already first returns early, even if other items are
                // tracked with it. Any other value replaces the whole set with that single item.
                if (TrackedControl == value)
                    return;

                _trackedControl.RemoveAllItems(this);
                // The old snap lines belong to the previous selection, so they are removed and
                // their areas repainted before the new item is added.
                ClearPeerSnapLines();

                _trackedControl.AddItem(this, value);

                // Unlike AddItem, this path does not call TrackerToFront, so visibility and
                // z-order stay as they were.
                this.CalculateBounds();
                this.Refresh();

                TrackedControlEventArgs e = new TrackedControlEventArgs(this, TrackedControls);
                OnTrackedControlChanged(e);
            }
        }

        public event EventHandler<TrackedControlEventArgs> TrackedControlChanged;

        private void OnTrackedControlChanged(TrackedControlEventArgs e)
        {
            TrackedControlChanged?.Invoke(this, e);
        }

        public void TrackedControl_Resize(object sender, EventArgs e)
        {
            // AdjustBounds in ResizeTrackedControl sets this flag, so resizes the tracker itself
            // causes do not trigger a second bounds calculation here.
            if (_resizingTrackedControl)
                return;

            CalculateBounds();
        }

        /// <summary>
        /// Calculates the bounds of the tracker and the tracked control.
        /// </summary>
        protected internal virtual void CalculateBounds()
        {
            if (!_trackedControl.Any())
                return;

            // Moves and sizes the tracker window so it surrounds the tracked bounds by one handle
            // size, and the region below is built from this same rectangle.
            Bounds = Rectangle.Inflate(_trackedControl.Bounds, this._handleSize.Width, this._handleSize.Height);
            CalculateHandlePositions();

            Rectangle bounds = Bounds;
            Rectangle bounds2 = _trackedControl.Bounds;

            // The region is the tracker rectangle minus the tracked rectangle: a frame one handle
            // size thick. The interior is outside the window region, so mouse input there goes to
            // whatever lies underneath.
            Region region = new Region(bounds);
            region.Exclude(bounds2);

            //Outline individual rectangles - only IF more than ONE control is tracked!!!
            OutlineIndividualItems(region);

            // Region is read in client coordinates, while both rectangles are in the parent's.
            // Example: a tracker at (94,44) has its region shifted by (-94,-44), so the frame
            // starts at client (0,0).
            region.Translate(-bounds.Left, -bounds.Top);
            Region = region;
        }

        /// <summary>
        /// Outline individual rectangles - only IF more than ONE control is tracked.
        /// </summary>
        /// <param name="region">The region to extend with the outlines.</param>
        private void OutlineIndividualItems(Region region)
        {
            // With one item, the excluded interior is exactly that item, so no separate outline is
            // needed.
            if (_trackedControl.Count <= 1)
                return;

            foreach (var item in _trackedControl)
            {
                if (item.Tracked == null || item.Parent == null)
                    continue;

                // Deflating a 4-pixel side by 2 on both sides leaves nothing to exclude, so the
                // whole item would be added to the region. Such items are left without an outline.
                if (item.Bounds.Width <= 4 || item.Bounds.Height <= 4)
                    continue;

                Region testRegion = new Region(item.Bounds);
                // Keeps only a ring IndividualBorderSize pixels wide inside the item, which is
                // then added back into the frame region.
                testRegion.Exclude(Rectangle.Inflate(item.Bounds, -IndividualBorderSize, -IndividualBorderSize));
                region.Union(testRegion);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size MinimumControlSize
        {
            // Only the edge-resize methods enforce this minimum; moving never changes the size,
            // and the setter accepts any value.
            get { return _minimumControlSize; }
            set { _minimumControlSize = value; }
        }

        #region Events and Handlers

        #region Event OnParentChanged(EventArgs e)

        /// <summary>Raises the ParentChanged event.</summary>
        /// <remarks>
        /// <para class="body">
        /// This method allows interested parties to subscribe to this control's ParentChanged event.
        /// This method also allows derived classes to handle the event without attaching a delegate for those classes that override this method. 
        /// </para>
        /// </remarks>
        /// <param name="e">An <b>EventArgs</b> that contains the event data.</param>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Detach from the old parent before attaching to the new one, so only the current
            // parent paints the snap lines and the old parent holds no handler.
            if (_lastParent != null)
                _lastParent.Paint -= new PaintEventHandler(this.Parent_Paint);

            _lastParent = this.Parent;

            if (this.Parent != null)
                this.Parent.Paint += new PaintEventHandler(this.Parent_Paint);
        }

        #endregion Event OnParentChanged(EventArgs e)

        private void Parent_Paint(object sender, PaintEventArgs e)
        {
            // The snap lines are stored in parent client coordinates and drawn directly. Child
            // controls cover this drawing, which is why TrackedControl_Paint draws the same lines
            // over tracked items.
            if (_peerSnapLineX != null)
                e.Graphics.DrawLine(Pens.Magenta, _peerSnapLineX[0], _peerSnapLineX[1]);
            if (_peerSnapLineY != null)
                e.Graphics.DrawLine(Pens.Magenta, _peerSnapLineY[0], _peerSnapLineY[1]);
        }

        /// <summary>
        /// Endpoints of the vertical guide at a snapped x and of the horizontal guide at a snapped
        /// y, in parent client coordinates; null when nothing is snapped on that axis.
        /// </summary>
        private Point[] _peerSnapLineX;
        private Point[] _peerSnapLineY;

        #region Snaps 
        #region ClearPeerSnapLines()

        private void ClearPeerSnapLines()
        {
            SetPeerSnapLineX(null);
            SetPeerSnapLineY(null);
        }

        #endregion ClearPeerSnapLines()

        #region SetPeerSnapLineX(Point[] value)

        private void SetPeerSnapLineX(Point[] value)
        {
            // Invalidating both before and after the assignment repaints the old line's area,
            // which erases it, and the new line's area, which draws it.
            InvalidatePeerSnapLineX();

            this._peerSnapLineX = value;

            InvalidatePeerSnapLineX();
        }

        #endregion SetPeerSnapLineX(Point[] value)

        #region SetPeerSnapLineY(Point[] value)

        private void SetPeerSnapLineY(Point[] value)
        {
            InvalidatePeerSnapLineY();

            this._peerSnapLineY = value;

            InvalidatePeerSnapLineY();
        }

        #endregion SetPeerSnapLineY(Point[] value)

        /// <summary>
        /// Converts a point from the client coordinates of from into those of to. A Control target
        /// is reached through screen coordinates; any other ITrackable is assumed to give its
        /// Bounds in from's coordinates, so its location is subtracted.
        /// </summary>
        static Point TranslatedPoint(Point p, Control from, ITrackable to)
        {
            if (to is Control toCtl)
            {
                Point screen = from.PointToScreen(p);
                return toCtl.PointToClient(screen);
            }

            return new Point(
              p.X - to.Bounds.X,
              p.Y - to.Bounds.Y);
        }

        #region InvalidatePeerSnapLineX()

        private void InvalidatePeerSnapLineX()
        {
            if (_peerSnapLineX == null || this.Parent == null)
                return;

            // The invalidated box is the line's extent padded by 2 pixels. Example: a line from
            // (50,10) to (50,90) invalidates left 48, top 8, right 52, bottom 92.
            Rectangle rect = Rectangle.FromLTRB(
              _peerSnapLineX[0].X - 2,
              _peerSnapLineX[0].Y - 2,
              _peerSnapLineX[1].X + 2,
              _peerSnapLineX[1].Y + 2);

            this.Parent.Invalidate(rect);

            // Tracked items cover part of the parent, so their surfaces are invalidated too, with
            // the parent given as the coordinate reference for rect.
            this._trackedControl.Invalidate(rect, this.Parent);
        }

        #endregion InvalidatePeerSnapLineX()

        #region InvalidatePeerSnapLineY()

        private void InvalidatePeerSnapLineY()
        {
            if (_peerSnapLineY == null || this.Parent == null)
                return;

            Rectangle rect = Rectangle.FromLTRB(
              _peerSnapLineY[0].X - 2,
              _peerSnapLineY[0].Y - 2,
              _peerSnapLineY[1].X + 2,
              _peerSnapLineY[1].Y + 2);

            this.Parent.Invalidate(rect);

            this._trackedControl.Invalidate(rect, this.Parent);
        }

        #endregion InvalidatePeerSnapLineY()

        #region Snaps
        private (int edge, ITrackable snappedTo) SnappedToPeerEdge(int location, DimensionToCheck dimensionToCheck)
        {
            // Starting at tolerance plus one admits only peers whose distance is at most the
            // tolerance. Example: tolerance 4 at location 100: a peer at 103 is 3 away and wins; a
            // peer later at 101 is 1 away and replaces it; a peer at 105 is never taken.
            int edgeProximity = this.PeerSnapTolerance + 1;
            int edge = 0;
            ITrackable snappedTo = null;

            var peerSnapArgs = new PeerSnapEventArgs();
            foreach (ITrackable peer in _peers)
            {
                // Tracked items move with the drag, so snapping to them would lock the selection
                // to itself.
                if (_trackedControl.ContainsTrackable(peer))
                    continue;

                //Check if peers wants snaped too.
                peerSnapArgs.Peer = peer;
                // One argument object is reused, so CanSnap is reset for every peer; a handler
                // that vetoes one peer does not carry over to the next.
                peerSnapArgs.CanSnap = true; //default is yes can snap.
                OnCanSnapToPeer(peerSnapArgs);
                if (!peerSnapArgs.CanSnap)
                    continue;

                int peerDimensionToCheck = this.GetPeerDimensionToCheck(peer, dimensionToCheck);
                int prevProx = edgeProximity;
                if (this.IsClosestPeer(location, peerDimensionToCheck, ref edgeProximity))
                    edge = peerDimensionToCheck;
                // Records the peer whenever the best distance shrank, which is exactly when
                // IsClosestPeer updated edge, so edge and snappedTo always describe the same peer.
                if (edgeProximity < prevProx)
                    snappedTo = peer;

            }

            // edge is 0 when nothing is in range; callers test snappedTo for null instead of
            // reading edge.
            return (edge, snappedTo);
        }

        private int SnappedToPeerEdgeX(int x, DimensionToCheck dimensionToCheck)
        {
            (var edge, var snappedTo) = this.SnappedToPeerEdge(x, dimensionToCheck);

            // No peer in range: the location is returned unchanged and the vertical guide is
            // removed.
            if (snappedTo == null)
            {
                edge = x;
                this.SetPeerSnapLineX(null);
            }
            else
            {
                Point[] snapLineX = new Point[2];
                // The vertical guide runs from the higher of the two tops to the lower of the two
                // bottoms, so it spans both the selection and the peer it aligned with.
                int y1 = Math.Min(this._trackedControl.Bounds.Top, snappedTo.Bounds.Top);
                int y2 = Math.Max(this._trackedControl.Bounds.Bottom, snappedTo.Bounds.Bottom);
                snapLineX[0] = new Point(edge, y1);
                snapLineX[1] = new Point(edge, y2);
                this.SetPeerSnapLineX(snapLineX);
            }

            return edge;
        }

        public event EventHandler<PeerSnapEventArgs> CanSnapToPeer;

        protected virtual void OnCanSnapToPeer(PeerSnapEventArgs e)
        {
            CanSnapToPeer?.Invoke(this, e);
        }

        private int SnappedToPeerEdgeY(int y, DimensionToCheck dimensionToCheck)
        {
            (var edge, var snappedTo) = this.SnappedToPeerEdge(y, dimensionToCheck);

            if (snappedTo == null)
            {
                edge = y;
                this.SetPeerSnapLineY(null);
            }
            else
            {
                Point[] snapLineY = new Point[2];
                // The horizontal guide spans from the leftmost to the rightmost edge of the
                // selection and the peer it aligned with.
                int left = Math.Min(this._trackedControl.Bounds.Left, snappedTo.Bounds.Left);
                int right = Math.Max(this._trackedControl.Bounds.Right, snappedTo.Bounds.Right);
                snapLineY[0] = new Point(left, edge);
                snapLineY[1] = new Point(right, edge);

                this.SetPeerSnapLineY(snapLineY);
            }

            return edge;
        }

        private bool IsClosestPeer(int location, int peerLocation, ref int edgeProximity)
        {
            bool isCloser = false;
            // Strict less-than means a tie keeps the peer found first.
            if (Math.Abs(peerLocation - location) < edgeProximity)
            {
                edgeProximity = Math.Abs(peerLocation - location);
                isCloser = true;
            }
            return isCloser;
        }

        private int GetPeerDimensionToCheck(ITrackable peer, DimensionToCheck dimensionToCheck)
        {
            int peerdimToCheck = 0;

            Rectangle bounds = peer.Bounds;
            switch (dimensionToCheck)
            {
                case DimensionToCheck.Left:
                    peerdimToCheck = bounds.Left;
                    break;
                case DimensionToCheck.HorizontalCenter:
                    // Integer division rounds the center toward zero. Example: Left 10 and Right
                    // 25 give 17.
                    peerdimToCheck = (bounds.Left + bounds.Right) / 2;
                    break;
                case DimensionToCheck.Right:
                    peerdimToCheck = bounds.Right;
                    break;
                case DimensionToCheck.Top:
                    peerdimToCheck = bounds.Top;
                    break;
                case DimensionToCheck.VerticalCenter:
                    peerdimToCheck = (bounds.Top + bounds.Bottom) / 2;
                    break;
                case DimensionToCheck.Bottom:
                    peerdimToCheck = bounds.Bottom;
                    break;
            }
            return peerdimToCheck;
        }
        #endregion
        #endregion Snaps

        #region CheckedX/Y

        private int CheckedX(int x, DimensionToCheck dimensionToCheck)
        {
            int snapped;
            // Peer snapping wins over the grid. Grid rounding subtracts the remainder, so it
            // rounds toward zero. Example: grid width 10 maps 23 to 20, while -7 with grid 5 gives
            // remainder -2 and maps to -5.
            if (SnapToPeers)
                snapped = SnappedToPeerEdgeX(x, dimensionToCheck);
            else if (GridSize.IsEmpty)
                snapped = x;
            else
                snapped = x - x % GridSize.Width;
            return snapped;
        }

        private int CheckedY(int y, DimensionToCheck dimensionToCheck)
        {
            int snapped;
            if (SnapToPeers)
                snapped = SnappedToPeerEdgeY(y, dimensionToCheck);
            else if (GridSize.IsEmpty)
                snapped = y;
            else
                snapped = y - y % GridSize.Height;
            return snapped;
        }

        #endregion CheckedX/Y

        private void ResizeTrackedControlTop(int dy, int newBottom, ref int newTop)
        {
            // The new top is computed from the bounds at the press plus the total drag, then
            // shifted by any snap offset. It is accepted only if the height stays at least the
            // minimum. Example: top 50, bottom 100, minimum 8, dy 45 gives 95, a height of 5, so
            // newTop keeps its current value.
            int test = _mouseDownBounds.Top + dy;
            int restraint = CheckEdgeBounds(test, _mouseDownBounds.Bottom, false);
            test += restraint;

            if (newBottom - test >= _minimumControlSize.Height)
                newTop = test;
        }

        private void ResizeTrackedControlLeft(int dx, int newRight, ref int newLeft)
        {
            int test = _mouseDownBounds.Left + dx;
            int restraint = CheckEdgeBounds(test, _mouseDownBounds.Right, true);
            test += restraint;
            if (newRight - test >= _minimumControlSize.Width)
                newLeft = test;

        }

        private void ResizeTrackedControlRight(int dx, ref int newRight)
        {
            int test = _mouseDownBounds.Right + dx;
            // The unchanged left is passed as the first bound and the dragged right as the second,
            // so the snap checks see the edges in their real order.
            int restraint = CheckEdgeBounds(_mouseDownBounds.Left, test, true);
            test += restraint;
            if ((test - _mouseDownBounds.Left) >= _minimumControlSize.Width)
                newRight = test;

        }

        private void ResizeTrackedControlBottom(int dy, ref int newBottom)
        {
            int test = _mouseDownBounds.Bottom + dy;
            int restraint = CheckEdgeBounds(_mouseDownBounds.Top, test, false);
            test += restraint;
            if (test - _mouseDownBounds.Top >= _minimumControlSize.Height)
                newBottom = test;
        }

        /// <summary>
        /// Parameter order is dy before dx. Both are totals since the mouse press, applied to
        /// _mouseDownBounds, so a rejected or snapped step does not accumulate over later moves.
        /// </summary>
        private void ResizeTrackedControl(int dy, int dx, out bool resized)
        {
            resized = false;
            if (dy == 0 && dx == 0)
                return;

            if (!_trackedControl.Any())
                return;

            // Starting from the current bounds means an edge that is not dragged, or whose change
            // was rejected for the minimum size, keeps its present position.
            int newLeft = _trackedControl.Bounds.Left;
            int newTop = _trackedControl.Bounds.Top;
            int newRight = _trackedControl.Bounds.Right;
            int newBottom = _trackedControl.Bounds.Bottom;
            switch (_currentBorder)
            {
                case ResizeBorder.Top:
                    ResizeTrackedControlTop(dy, newBottom, ref newTop);
                    break;
                case ResizeBorder.TopLeft:
                    ResizeTrackedControlTop(dy, newBottom, ref newTop);
                    ResizeTrackedControlLeft(dx, newRight, ref newLeft);
                    break;
                case ResizeBorder.TopRight:
                    ResizeTrackedControlTop(dy, newBottom, ref newTop);
                    ResizeTrackedControlRight(dx, ref newRight);
                    break;
                case ResizeBorder.Right:
                    ResizeTrackedControlRight(dx, ref newRight);
                    break;
                case ResizeBorder.Bottom:
                    ResizeTrackedControlBottom(dy, ref newBottom);
                    break;
                case ResizeBorder.BottomLeft:
                    ResizeTrackedControlBottom(dy, ref newBottom);
                    ResizeTrackedControlLeft(dx, newRight, ref newLeft);
                    break;
                case ResizeBorder.BottomRight:
                    ResizeTrackedControlBottom(dy, ref newBottom);
                    ResizeTrackedControlRight(dx, ref newRight);
                    break;
                case ResizeBorder.Left:
                    ResizeTrackedControlLeft(dx, newRight, ref newLeft);
                    break;
                case ResizeBorder.Middle:
                    MoveTrackedControl(dx, dy, ref newLeft, ref newTop, ref newRight, ref newBottom);
                    break;
            }

            // Tracking handlers may rewrite e.Bounds, and that rectangle, not the computed one, is
            // what gets applied.
            TrackingEventArgs e = new TrackingEventArgs
            {
                Bounds = Rectangle.FromLTRB(newLeft, newTop, newRight, newBottom),
                ResizeBorder = _currentBorder
            };

            OnTracking(e);

            if (_trackedControl.Bounds != e.Bounds)
            {
                // The flag stays set only during AdjustBounds, and the finally clears it even if
                // that call throws, so later external resizes are still handled.
                _resizingTrackedControl = true;
                try
                {
                    this._trackedControl.AdjustBounds(e.Bounds);
                }
                finally { _resizingTrackedControl = false; }

                resized = true;
            }
        }

        public void ResizeTrackedControl(int deltaWidth, int deltaHeight)
        {
            // Applies a relative size change directly, without snapping, minimum size checks or
            // the Tracking event. It needs a tracked item and a parent; zero deltas do nothing.
            if(!this.IsTrackingControl())
                return;

            if(this.Parent == null)
                return;

            if(deltaWidth == 0 && deltaHeight == 0)
                return;

            this._trackedControl.AdjustWidthHeight(deltaWidth, deltaHeight);
            this.CalculateBounds();

            this.Refresh();
        }

        /// <summary>
        /// Moves the tracked control by the given offset, snapping its edges and centers to peers.
        /// </summary>
        private void MoveTrackedControl(int dx, int dy, ref int newLeft, ref int newTop, ref int newRight, ref int newBottom)
        {
            // Both edges of each axis move by the same delta from the bounds at the press, and the
            // snap offset is added to both, so the size never changes during a move.
            newLeft = _mouseDownBounds.Left + dx;
            newRight = _mouseDownBounds.Right + dx;
            newTop = _mouseDownBounds.Top + dy;
            newBottom = _mouseDownBounds.Bottom + dy;

            int restraint = CheckBoundsAndCenters(newLeft, newRight, true);
            if (restraint != 0)
            {
                newLeft += restraint;
                newRight += restraint;
            }

            restraint = CheckBoundsAndCenters(newTop, newBottom, false);
            if (restraint != 0)
            {
                newTop += restraint;
                newBottom += restraint;
            }
        }

        private int CheckBoundsAndCenters(int firstBound, int secondBound, bool checkX)
        {
            // Edge alignment is tried first; centers are checked only when no edge produced an
            // offset.
            int restraint = CheckEdgeBounds(firstBound, secondBound, checkX);
            if (restraint == 0)
                restraint = CheckCenters(firstBound, secondBound, checkX);
            return restraint;
        }

        private int CheckEdgeBounds(int firstBound, int secondBound, bool checkX)
        {
            // Returns the offset that snaps the span, trying in turn: first bound to peers' left
            // or top edges, second bound to their right or bottom edges, first bound to their
            // right or bottom edges, then second bound to their left or top edges. The first
            // nonzero offset wins, so an edge already exactly aligned counts as no snap and the
            // next test runs, replacing that axis's guide line.
            int restraint = (checkX ?
                    CheckedX(firstBound, DimensionToCheck.Left) :
                    CheckedY(firstBound, DimensionToCheck.Top))- firstBound;

            if (restraint == 0)
                restraint = (checkX ?
                    CheckedX(secondBound, DimensionToCheck.Right) :
                    CheckedY(secondBound, DimensionToCheck.Bottom)) - secondBound;

            if (restraint == 0)
                restraint = (checkX ?
                    CheckedX(firstBound, DimensionToCheck.Right) :
                    CheckedY(firstBound, DimensionToCheck.Bottom)) - firstBound;

            if (restraint == 0)
                restraint = (checkX ?
                    CheckedX(secondBound, DimensionToCheck.Left) :
                    CheckedY(secondBound, DimensionToCheck.Top)) - secondBound;

            return restraint;
        }

        private int CheckCenters(int firstBound, int secondBound, bool checkX)
        {
            // Example: bounds 10 and 50 give midpoint 30; a peer center at 32 returns an offset of
            // 2, which MoveTrackedControl adds to both edges.
            int midpoint = (firstBound + secondBound) / 2;
            return (checkX ? CheckedX(midpoint, DimensionToCheck.HorizontalCenter) : CheckedY(midpoint, DimensionToCheck.VerticalCenter)) - midpoint;
        }

        #endregion Snaps

        /// <summary>
        /// Occurs when a tracked peer control is being resized.
        /// </summary>
        public event EventHandler<TrackingEventArgs> Tracking;

        /// <summary>
        /// Raises the tracking event.
        /// </summary>
        /// <param name="e">A <see cref="TrackingEventArgs"/> containing the event data.</param>
        protected virtual void OnTracking(TrackingEventArgs e)
        {
            Tracking?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when a tracked peer control is resized.
        /// </summary>
        public event EventHandler Tracked;

        /// <summary>
        /// Raises the tracked event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTracked(EventArgs e)
        {
            Tracked?.Invoke(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_trackedControl.Any()) 
            {
                if (e.Button == MouseButtons.Left)
                {
                    // MousePosition and _mouseDownLocation are both screen coordinates, so the
                    // delta stays correct even though the tracker itself moves while dragging.
                    int diffX = MousePosition.X - this._mouseDownLocation.X; //-ve when dragging to the left, +ve when dragging to the right
                    int diffY = MousePosition.Y - this._mouseDownLocation.Y; //-ve when dragging up, +ve when dragging down
                    ResizeTrackedControl(diffY, diffX, out var resized);

                    if (resized)
                    {
                        // After a resize the tracker frame and handles are rebuilt around the new
                        // bounds, then the items and the parent repaint so the change shows during
                        // the drag.
                        CalculateBounds();
                        OnTracked(EventArgs.Empty);

                        _trackedControl.Refresh();

                        if (Parent != null)
                            Parent.Refresh();
                    }
                }//.if mouse down
                else
                {
                    //do we have mouse or left arrow pressed over a resize handle
                    HitTest(e.Location);
                }//.else
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Screen position of the mouse at the press; Point.Empty means no press is in progress,
        /// which OnPaint and OnMouseUp rely on. _mouseDownBounds holds the tracked bounds at the
        /// press, the base for every drag delta.
        /// </summary>
        private Point _mouseDownLocation;
        private Rectangle _mouseDownBounds;

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing at all is painted while a press is in progress; OnMouseUp invalidates
            // afterwards so the frame and handles reappear.
            if (_mouseDownLocation == Point.Empty)
            {
                base.OnPaint(e);

                foreach (var item in _trackedControl)
                {
                    if (item.Parent == null)
                        continue;

                    // The clip is replaced by a large rectangle so the frame is not limited to the
                    // area being repainted; the window region still limits what appears on screen.
                    e.Graphics.SetClip(new Rectangle(-10000, -10000, 25000, 25000));

                    // Going through screen coordinates converts each item's bounds from its own
                    // parent's coordinates into the tracker's client coordinates.
                    Rectangle local = item.Parent.RectangleToScreen(item.Bounds);
                    Rectangle clientBounds = RectangleToClient(local);
                    Rectangle bounds = Rectangle.Inflate(clientBounds, _handleSize.Width, _handleSize.Height);

                    ControlPaint.DrawSelectionFrame(e.Graphics, true, bounds, clientBounds, BackColor);

                    for (ResizeBorder b = 0; b < ResizeBorder.Middle; b++)
                    {
                        if (!this.CanHit(b))
                            continue;

                        // The handles come from _handles, which are built for the collection's
                        // combined bounds, so every item draws the same set.
                        Rectangle handle = _handles[(int)b];
                        ControlPaint.DrawGrabHandle(e.Graphics, handle, true, true);
                    }
                    e.Graphics.ResetClip();
                }
            }
        }

        /// <summary>
        /// Draws the snap lines over a tracked item, which covers the parent's drawing. Points are
        /// converted from the parent's client coordinates into those of the item that raised Paint.
        /// </summary>
        public void TrackedControl_Paint(object sender, PaintEventArgs e)
        {
            if (_peerSnapLineX != null)
            {
                Point[] snapLineX = new Point[2];
                snapLineX[0] = TranslatedPoint(_peerSnapLineX[0], this.Parent, sender as ITrackable);
                snapLineX[1] = TranslatedPoint(_peerSnapLineX[1], this.Parent, sender as ITrackable);
                e.Graphics.DrawLine(Pens.Magenta, snapLineX[0], snapLineX[1]);
            }
            if (_peerSnapLineY != null)
            {
                Point[] snapLineY = new Point[2];
                snapLineY[0] = TranslatedPoint(_peerSnapLineY[0], this.Parent, sender as ITrackable);
                snapLineY[1] = TranslatedPoint(_peerSnapLineY[1], this.Parent, sender as ITrackable);
                e.Graphics.DrawLine(Pens.Magenta, snapLineY[0], snapLineY[1]);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            var listArgs = new PeerListEventArgs();
            // The peer list is rebuilt at every press: first the peers supplied by NeedPeerList
            // handlers, then each ITrackable child of the parent. A control in both lists appears
            // twice, which only repeats its distance test.
            this.OnNeedPeerList(listArgs);

            this._peers.Clear();
            this._peers.AddRange(listArgs.Peers);

            foreach (Control control in Parent.Controls)
            {
                if (control is ITrackable t)
                    this._peers.Add(t);
            }

            if (_trackedControl != null)
                this._mouseDownBounds = _trackedControl.Bounds;

            // Recorded before any move, so every OnMouseMove delta is measured from this point and
            // applied to _mouseDownBounds.
            this._mouseDownLocation = MousePosition;
            CalculateBounds();
            CheckCursor();
        }

        public event EventHandler<PeerListEventArgs> NeedPeerList;

        private void OnNeedPeerList(PeerListEventArgs e)
        {
            NeedPeerList?.Invoke(this, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Checks the WPF mouse state: while the left button is still held, releasing another
            // button does not end the drag.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                return;

            if (e.Button != MouseButtons.Left)
                return;

            ClearPeerSnapLines();

            // Clearing the press marker re-enables OnPaint, and the invalidate redraws the frame
            // and handles that were skipped during the drag.
            bool wasDragging = this._mouseDownLocation != Point.Empty;
            this._mouseDownLocation = Point.Empty;
            CalculateBounds();
            if (wasDragging)
                Invalidate();
        }

        public bool IsTrackingMultipleControls()
        {
            return _trackedControl.Count > 1;
        }

        /// <summary>
        /// Resizes the width of the control being tracked..
        /// </summary>
        /// <param name="width">The width value to change the control to.</param>
        public void ResizeWidth(int width)
        {
            this._trackedControl.SetWidth(width);

            ControlsChanged();
        }

        /// <summary>
        /// Resizes the height of the control being tracked..
        /// </summary>
        /// <param name="height">The height value to change the control to.</param>
        public void ResizeHeight(int height)
        {
            this._trackedControl.SetHeight(height);

            ControlsChanged();
        }

        /// <summary>
        /// Returns true only when something is tracked, there is a parent, and for every item x is
        /// at most the parent width minus 1 and x plus the item width is above 0, so at least one
        /// column stays inside. Example: parent width 200, item width 50: x -49 and 199 pass, -50
        /// and 200 fail.
        /// </summary>
        public bool AllowMove2X(int x)
        {
            bool allowed = false;
 
            if (this.IsTrackingControl())
            {
                if (Parent != null)
                {
                    foreach (var item in this._trackedControl.ToArray())
                    {
                        if (x <= Parent.Width - 1)
                        {
                            if ((x + item.Bounds.Width) > 0)
                            {
                                allowed = true;
                                continue;
                            }
                        }
                        return false;
                    }
                }
            }

            return allowed;
        }

        /// <summary>
        /// Same rule vertically: true only if every item keeps at least one row inside the parent's
        /// height at y.
        /// </summary>
        public bool AllowMove2Y(int y)
        {
            bool allowed = false;
    
            if (this.IsTrackingControl())
            {
                if (Parent != null)
                {
                    foreach (var item in this._trackedControl.ToArray())
                    {
                        if (y <= Parent.Height - 1)
                        {
                            if ((y + item.Bounds.Height) > 0)
                            {
                                allowed = true;
                                continue;
                            }
                        }
                        return false;
                    }
                }
            }

            return allowed;
        }

        /// <summary>
        /// Call this after the tracked items change size or position from outside, so the frame,
        /// the handles and the z-order follow them.
        /// </summary>
        public void ControlsChanged()
        {
            CalculateBounds();
            Refresh();
            TrackerToFront();
        }

        public void TrackerToFront()
        {
            // Visibility follows whether anything is tracked. When z-order changes are allowed,
            // the items are raised first and then the tracker, so the handles stay on top of them.
            Visible = _trackedControl.Any();
            if (AllowZorderChange)
            {
                _trackedControl.BringItemsToFront();
                if (Visible)
                    BringToFront();
            }
        }

        public bool IsTrackingControl()
        { 
            return _trackedControl.Any();
        }

        public bool IsTrackingControl(ITrackable itemControl)
        { 
            return _trackedControl.ContainsTrackable(itemControl);
        }

        /// <summary>
        /// Passes the commit straight to the item collection; no tracker state changes here.
        /// </summary>
        public void CommitEdit()
        {
            _trackedControl.CommitEdit();
        }

        public void AddItem(ITrackable item)
        {
            _trackedControl.AddItem(this, item);
            CalculateBounds();
            Refresh();
            TrackedControlEventArgs trackedControlEventArg = new TrackedControlEventArgs(this, TrackedControls);
            OnTrackedControlChanged(trackedControlEventArg);
            TrackerToFront();
        }

        public void RemoveItem(ITrackable item)
        {
            _trackedControl.RemoveItem(this, item);
            CalculateBounds();
            Refresh();
            TrackedControlEventArgs trackedControlEventArg = new TrackedControlEventArgs(this, TrackedControls);
            OnTrackedControlChanged(trackedControlEventArg);
            TrackerToFront();
        }

        /// <summary>
        /// CalculateBounds does nothing once the set is empty, so the old bounds and region remain;
        /// hiding the tracker is what removes the frame from view. sendTrackerInfo false suppresses
        /// the change event.
        /// </summary>
        public void RemoveItems(bool sendTrackerInfo = true)
        {
            _trackedControl.RemoveAllItems(this);

            ClearPeerSnapLines();
            this.CalculateBounds();
            this.Refresh();
            this.Visible = false;
            
            if (sendTrackerInfo)
            {
                var trackedControlEventArg = new TrackedControlEventArgs(this, this.TrackedControls);
                OnTrackedControlChanged(trackedControlEventArg);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Items are released whether or not disposing is true; components are disposed only
            // when disposing.
            _trackedControl.RemoveAllItems(this);
            
            if (disposing && _components != null)
                _components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starting values only: Size and location are replaced once CalculateBounds runs, and
        /// BackColor is also the fill color passed to DrawSelectionFrame in OnPaint.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            BackColor = Color.Wheat;
            Name = "RectTracker";
            Size = new Size(64, 56);
        }
    }
}
