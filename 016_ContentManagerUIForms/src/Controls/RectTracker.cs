/*
 * Draws a selection frame with eight grab handles around one or more ITrackable items and lets the
 * user move or resize them with the mouse, snapping edges and centers to nearby peers or to a
 * grid. A mouse press records the drag-start bounds and screen position, and collects snap peers
 * from the NeedPeerList event and from the parent's ITrackable children. Each left-button move
 * then computes new edges from that start point, using the border chosen by the last hover hit
 * test, and offers them to Tracking handlers to veto or change. The result is applied through the
 * item collection, and CalculateBounds sizes the tracker to the items' rectangle inflated by the
 * handle size. The tracker's Region is cut down to that frame ring, plus thin outlines when
 * several items are selected, so the interior stays uncovered. Magenta snap lines are kept in
 * parent coordinates, painted on the parent and on tracked items, and cleared on release.
 */
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ContentManager.UI.Shared;

namespace ContentManager.UI.Forms.Controls;

/// <summary>
/// Control that draws a <see cref="ITrackable"/> as movable and resizable onscreen.
/// </summary>
public class RectTracker : Control
{
    /// <summary>
    /// Width in pixels of the ring that OutlineIndividualItems cuts inside each item when more than
    /// one item is tracked.
    /// </summary>
    protected const int IndividualBorderSize = 2;

    /// <summary>
    /// When false, CanHit rejects the left, right and all four corner handles, so they are neither
    /// hit-tested nor painted; the setter does not repaint.
    /// </summary>
    public bool CanResizeHorizontal
    {
        get => _canResizeHorizontal;
        set
        {
            _canResizeHorizontal = value;
        }
    }
    private bool _canResizeHorizontal = true;

    /// <summary>
    /// When false, CanHit rejects the top, bottom and all four corner handles; like
    /// CanResizeHorizontal, the setter does not repaint.
    /// </summary>
    public bool CanResizeVertical
    {
        get => _canResizeVertical;
        set
        {
            _canResizeVertical = value;
        }
    }
    private bool _canResizeVertical = true;

    /// <summary>
    /// Used only when SnapToPeers is false. An empty size (both dimensions zero) leaves coordinates
    /// unchanged; otherwise CheckedX and CheckedY cut them back to a multiple of the grid.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public Size GridSize
    {
        get => _gridSize;
        set => _gridSize = value;
    }
    private Size _gridSize = Size.Empty;

    /// <summary>
    /// When true, peer snapping fully replaces grid snapping in CheckedX and CheckedY, even if
    /// GridSize is set.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public bool SnapToPeers
    {
        get => _snapToPeers;
        set => _snapToPeers = value;
    }
    private bool _snapToPeers = true;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public int PeerSnapTolerance
    {
        get => _peerSnapTolerance;
        set
        {
            // Zero or negative values are ignored and the previous tolerance stays. An edge snaps
            // when it is at most this many pixels away: with 4, a gap of 4 snaps and a gap of 5
            // does not.
            if(value > 0)
            {
                _peerSnapTolerance = value;
            }
        }
    }
    private int _peerSnapTolerance = 4;

    /// <summary>
    /// Handle rectangles in tracker client coordinates; each index, cast to ResizeBorder, names the
    /// border that handle drags. Empty while nothing is tracked.
    /// </summary>
    private Rectangle[] _handles = Array.Empty<Rectangle>();

    private void CalculateHandlePositions()
    {
        if (!_trackedControl.Any())
        {
            // HitTest tests the array length before indexing, so the empty array keeps it from
            // reading handles when nothing is tracked.
            _handles = Array.Empty<Rectangle>();
            return;
        }

        _handles = new Rectangle[8];
        // The tracked rectangle moved inside the handle margin. Example: items 100x40 with 6x6
        // handles give ctr (6,6,100,40), so Right is 106 and Bottom is 46.
        Rectangle ctr = new(_handleSize.Width, _handleSize.Height,
            _trackedControl.Bounds.Width, _trackedControl.Bounds.Height);

        // Index order must match the numeric ResizeBorder values, because HitTest and OnPaint cast
        // the loop index. Here 0 is top-left, 1 bottom-right, 2 top-right, 3 bottom-left, 4 and 5
        // top and bottom middle, 6 and 7 left and right middle.
        _handles[0] = new Rectangle(new Point(0, 0), _handleSize);
        _handles[2] = new Rectangle(new Point(ctr.Right, 0), _handleSize);
        _handles[3] = new Rectangle(new Point(0, ctr.Bottom), _handleSize);
        _handles[1] = new Rectangle(new Point(ctr.Right, ctr.Bottom), _handleSize);
        // With the example above, ctr.Right / 2 is 53, so the 6-pixel handle spans 53..59 and sits
        // centered in the 112-pixel-wide tracker.
        _handles[4] = new Rectangle(new Point(ctr.Right / 2, 0), _handleSize);
        _handles[5] = new Rectangle(new Point(ctr.Right / 2, ctr.Bottom), _handleSize);
        _handles[6] = new Rectangle(new Point(0, ctr.Bottom / 2), _handleSize);
        _handles[7] = new Rectangle(new Point(ctr.Right, ctr.Bottom / 2), _handleSize);
    }

    protected void CheckCursor()
    {
        // Each corner gets the diagonal cursor of its own slant (top-left and bottom-right share
        // one). Middle gets the four-way move cursor, and any other value falls back to the arrow.
        switch (_currentBorder)
        {
            case ResizeBorder.Top:
            case ResizeBorder.Bottom:
                Cursor.Current = Cursors.SizeNS;
                break;
            case ResizeBorder.TopRight:
                Cursor.Current = Cursors.SizeNESW;
                break;
            case ResizeBorder.BottomRight:
                Cursor.Current = Cursors.SizeNWSE;
                break;
            case ResizeBorder.Right:
            case ResizeBorder.Left:
                Cursor.Current = Cursors.SizeWE;
                break;
            case ResizeBorder.TopLeft:
                Cursor.Current = Cursors.SizeNWSE;
                break;
            case ResizeBorder.BottomLeft:
                Cursor.Current = Cursors.SizeNESW;
                break;
            case ResizeBorder.Middle:
                Cursor.Current = Cursors.SizeAll;
                break;
            default:
                Cursor.Current = Cursors.Arrow;
                break;
        }
    }

    /// <summary>
    /// Edge handles need their own axis enabled and corners need both axes. Every other value,
    /// including Middle, returns false, so the handle loop can never yield Middle.
    /// </summary>
    private bool CanHit(ResizeBorder rb)
    {
        bool usable;
        switch (rb)
        {
            case ResizeBorder.Top:
            case ResizeBorder.Bottom:
                usable = CanResizeVertical;
                break;

            case ResizeBorder.TopLeft:
            case ResizeBorder.TopRight:
            case ResizeBorder.BottomLeft:
            case ResizeBorder.BottomRight:
                usable = CanResizeHorizontal && CanResizeVertical;
                break;
            case ResizeBorder.Right:
            case ResizeBorder.Left:
                usable = CanResizeHorizontal;
                break;
            default:
                usable = false;
                break;
        }
        return usable;
    }

    protected void HitTest(Point point)
    {
        // The first enabled handle containing the point wins. Otherwise a point inside the client
        // rectangle selects Middle, and a point elsewhere leaves _currentBorder at its previous
        // value.
        bool handleHit = false;
        //test all the grab handles
        if (_handles.Length > 0)
        {
            // The bound of 8 relies on CalculateHandlePositions always filling exactly eight
            // handles whenever the array is not empty.
            for (int i = 0; i < 8; ++i)
            {
                if (CanHit((ResizeBorder)i) && _handles[i].Contains(point))
                {
                    handleHit = true;
                    _currentBorder = (ResizeBorder)i;
                    break;
                }
            }
        }

        if (!handleHit)
        {
            // Have we hit the client rectangle
            if (ClientRectangle.Contains(point))
            {
                _currentBorder = ResizeBorder.Middle;
            }

        }

        CheckCursor();
    }

    /// <summary>
    /// Collection of the tracked items. Its Bounds is the rectangle the frame surrounds and the one
    /// drags change through AdjustBounds; Any and Count tell whether, and how much, is tracked.
    /// </summary>
    private readonly RectTrackerItems _trackedControl = new();

    /// <summary>
    /// Serves both as the grab-handle size and as the margin by which CalculateBounds inflates the
    /// tracked rectangle, so the frame ring is this wide.
    /// </summary>
    private Size _handleSize = new(6, 6);

    private bool _AllowZorderChange = true;

    /// <summary>
    /// The resize helpers reject any edge move that would leave the width or height below this
    /// size; moving with the Middle border ignores it.
    /// </summary>
    protected Size _minimumControlSize = new Size(8, 8);

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ITrackable[] TrackedControls
    {
        get
        {
            // Returns null rather than an empty array when nothing is tracked, so
            // TrackedControlChanged arguments built from it carry null after the last item is
            // removed.
            if (!_trackedControl.Any())
            {
                return null;
            }
            List<ITrackable> ctlList = new(_trackedControl.Count);
            foreach (RectTrackerItem item in _trackedControl)
            {
                ctlList.Add(item.Tracked);
            }
            return ctlList.ToArray();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ITrackable TrackedControl
    {
        get
        {
            return !_trackedControl.Any() ? null : _trackedControl[0].Tracked;
        }
        set
        {
            // Assigning the current first item is a no-op even when further items are also
            // tracked. Otherwise every item is replaced by this one; TrackerToFront is not called,
            // so visibility and z-order stay as they were.
            if (TrackedControl == value)
            {
                return;
            }
            _trackedControl.RemoveAllItems(this);
            ClearPeerSnapLines();
            _trackedControl.AddItem(this, value);
            CalculateBounds();
            Refresh();
            TrackedControlEventArgs args = new(this, TrackedControls);
            OnTrackedControlChanged(args);
        }
    }
    public event EventHandler<TrackedControlEventArgs> TrackedControlChanged;

    private void OnTrackedControlChanged(TrackedControlEventArgs e)
    {
        TrackedControlChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Recomputes the frame when a tracked item is resized from elsewhere. It is skipped while
    /// _resizingTrackedControl is set, because OnMouseMove calls CalculateBounds itself after each
    /// drag step.
    /// </summary>
    public void TrackedControl_Resize(object sender, EventArgs e)
    {
        if (!_resizingTrackedControl)
        {
            CalculateBounds();
        }
    }

    /// <summary>
    /// Rebuilt on every mouse press. It may hold tracked items or duplicates; SnappedToPeerEdge
    /// skips the tracked ones.
    /// </summary>
    private readonly List<ITrackable> _peers = new();

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Size MinimumControlSize
    {
        get => _minimumControlSize;
        set => _minimumControlSize = value;
    }

    /// <summary>
    /// Tracked bounds at the mouse press. Every drag step is computed from these, so deltas are
    /// cumulative rather than step-by-step.
    /// </summary>
    private Rectangle _mouseDownBounds;
    /// <summary>
    /// Screen position of the mouse press. Point.Empty means no drag is in progress; OnPaint checks
    /// it and OnMouseUp resets it.
    /// </summary>
    private Point _mouseDownLocation;
    private Control _lastParent;
    /// <summary>
    /// Set by HitTest only on moves without the left button, so it stays fixed for the whole drag.
    /// </summary>
    private ResizeBorder _currentBorder;
    /// <summary>
    /// True only during AdjustBounds, so that TrackedControl_Resize does not recalculate in the
    /// middle of a drag step.
    /// </summary>
    private bool _resizingTrackedControl;

    /// <summary>
    /// Constructor
    /// </summary>
    public RectTracker()
    {
        InitializeComponent();
    }

    protected override void OnParentChanged(EventArgs e)
    {
        base.OnParentChanged(e);
        // Moves the Paint subscription from the old parent to the new one, so snap lines are drawn
        // only on the current parent and no handler is left on a former parent.
        if (_lastParent != null)
        {
            _lastParent.Paint -= new PaintEventHandler(Parent_Paint);
        }
        _lastParent = Parent;
        if (Parent != null)
        {
            Parent.Paint += new PaintEventHandler(Parent_Paint);
        }
    }

    private void Parent_Paint(object sender, PaintEventArgs e)
    {
        // Draw any snap lines that need drawing.
        if (_peerSnapLineX is not null)
        {
            // Snap line points are in parent client coordinates, because they are built from the
            // Bounds of tracked items and peers.
            e.Graphics.DrawLine(Pens.Magenta, _peerSnapLineX[0], _peerSnapLineX[1]);
        }

        if (_peerSnapLineY is not null)
        {
            e.Graphics.DrawLine(Pens.Magenta, _peerSnapLineY[0], _peerSnapLineY[1]);
        }
    }

    private Point[] _peerSnapLineX;

    private Point[] _peerSnapLineY;

    private void ClearPeerSnapLines()
    {
        SetPeerSnapLineX(null);
        SetPeerSnapLineY(null);
    }

    /// <summary>
    /// Invalidating both before and after the change erases the stale line and paints the new one.
    /// A null value on either side simply skips that invalidation.
    /// </summary>
    private void SetPeerSnapLineX(Point[] value)
    {
        // Invalidate the affected area before changing the value.
        InvalidatePeerSnapLineX();

        // Set the new value.
        _peerSnapLineX = value;

        // Invalidate the new area.
        InvalidatePeerSnapLineX();
    }

    private void SetPeerSnapLineY(Point[] value)
    {
        // Invalidate the affected area before changing the value.
        InvalidatePeerSnapLineY();

        // Set the new value.
        _peerSnapLineY = value;

        // Invalidate the new area.
        InvalidatePeerSnapLineY();
    }

    // Converts from one control's coordinate system to another.
    private static Point TranslatedPoint(Point p, Control from, ITrackable to)
    {
        if (to is Control toControl)
        {
            Point screenPoint = from.PointToScreen(p);
            return toControl.PointToClient(screenPoint);
        }
        return new Point(p.X - to.Bounds.X, p.Y - to.Bounds.Y);
    }

    private void InvalidatePeerSnapLineX()
    {
        if (_peerSnapLineX is not null && Parent is not null)
        {
            // Adds a 2-pixel margin around the line's end points. A vertical line at x 100 from y
            // 20 to 80 invalidates the rectangle from (98,18) to (102,82).
            Rectangle invalidRect = Rectangle.FromLTRB(_peerSnapLineX[0].X - 2, _peerSnapLineX[0].Y - 2, _peerSnapLineX[1].X + 2, _peerSnapLineX[1].Y + 2);
            Parent.Invalidate(invalidRect);
            // Tracked items paint over the parent, so the same area must also be invalidated on
            // them; Parent is passed because the rectangle is in its coordinates.
            _trackedControl.Invalidate(invalidRect, Parent);
        }
    }

    private void InvalidatePeerSnapLineY()
    {
        if (_peerSnapLineY is not null && Parent is not null)
        {
            Rectangle invalidRect = Rectangle.FromLTRB(_peerSnapLineY[0].X - 2, _peerSnapLineY[0].Y - 2, _peerSnapLineY[1].X + 2, _peerSnapLineY[1].Y + 2);
            Parent.Invalidate(invalidRect);
            _trackedControl.Invalidate(invalidRect, Parent);
        }
    }

    /// <summary>
    /// Finds the snappable peer whose chosen edge or center lies closest to location. Example with
    /// tolerance 4 and location 100: peer edges at 103 and 98 give gaps 3 and 2, so 98 wins; a peer
    /// at 105 never qualifies.
    /// </summary>
    private (int, ITrackable) SnappedToPeerEdge(int location, DimensionToCheck dimensionToCheck)
    {
        // We need to check if the specified dimension is close to a control edge.
        int closestEdgeProximity = PeerSnapTolerance + 1;
        int closestEdgeLocation = 0;
        ITrackable closestPeer = null;
        PeerSnapEventArgs canSnapArgs = new();
        foreach (ITrackable peer in _peers)
        {
            // We don't need to check the control itself.
            if (!_trackedControl.ContainsTrackable(peer))
            {
                canSnapArgs.Peer = peer;
                // The same args object is reused for every peer, so CanSnap is reset to true to
                // keep one handler's veto from carrying over to the next peer.
                canSnapArgs.CanSnap = true;
                OnCanSnapToPeer(canSnapArgs);

                if (canSnapArgs.CanSnap)
                {
                    int peerDimensionToCheck = GetPeerDimensionToCheck(peer, dimensionToCheck);
                    int originalProximity = closestEdgeProximity;
                    // The comparison is strict, so on equal gaps the earlier peer in _peers wins.
                    if (IsClosestPeer(location, peerDimensionToCheck, ref closestEdgeProximity))
                    {
                        closestEdgeLocation = peerDimensionToCheck;
                    }

                    // Check if this is the closest we've seen so far.
                    if (closestEdgeProximity < originalProximity)
                    {
                        closestPeer = peer;
                    }
                }
            }
        }
        // Returns location 0 with a null peer when nothing is in range, so callers must test the
        // peer rather than the location.
        return new(closestEdgeLocation, closestPeer);
    }

    private int SnappedToPeerEdgeX(int x, DimensionToCheck dimensionToCheck)
    {
        (int xLocation, ITrackable closestPeer) = SnappedToPeerEdge(x, dimensionToCheck);

        // With no peer in range, the input is returned unchanged and the vertical snap line is
        // removed.
        if (closestPeer == null)
        {
            xLocation = x;
            SetPeerSnapLineX(null);
        }
        else
        {
            Point[] snapLine = new Point[2];
            // The vertical line spans both rectangles: tracked top 50 and bottom 90 with a peer
            // spanning 10 to 60 draw from y 10 to 90.
            int top = Math.Min(_trackedControl.Bounds.Top, closestPeer.Bounds.Top);
            int bottom = Math.Max(_trackedControl.Bounds.Bottom, closestPeer.Bounds.Bottom);
            snapLine[0] = new Point(xLocation, top);
            snapLine[1] = new Point(xLocation, bottom);
            SetPeerSnapLineX(snapLine);
        }

        return xLocation;
    }

    private int SnappedToPeerEdgeY(int y, DimensionToCheck dimensionToCheck)
    {
        (int yLocation, ITrackable closestPeer) = SnappedToPeerEdge(y, dimensionToCheck);

        if (closestPeer == null)
        {
            yLocation = y;
            SetPeerSnapLineY(null);
        }
        else
        {
            Point[] snapLine = new Point[2];
            // Same as the vertical case but horizontal, spanning from the smaller left edge to the
            // larger right edge of the tracked rectangle and the peer.
            int left = Math.Min(_trackedControl.Bounds.Left, closestPeer.Bounds.Left);
            int right = Math.Max(_trackedControl.Bounds.Right, closestPeer.Bounds.Right);
            snapLine[0] = new Point(left, yLocation);
            snapLine[1] = new Point(right, yLocation);
            SetPeerSnapLineY(snapLine);
        }

        return yLocation;
    }

    /// <summary>
    /// Narrows edgeProximity to the new gap and returns true only when this gap is strictly smaller
    /// than the best one seen so far.
    /// </summary>
    private bool IsClosestPeer(int location, int peerLocation, ref int edgeProximity)
    {
        bool isClosestPeer = false;
        if (Math.Abs(peerLocation - location) < edgeProximity)
        {
            edgeProximity = Math.Abs(peerLocation - location);
            isClosestPeer = true;
        }
        return isClosestPeer;
    }

    private int GetPeerDimensionToCheck(ITrackable peer, DimensionToCheck dimensionToCheck)
    {
        int peerDimensionToCheck = 0;
        Rectangle peerBounds = peer.Bounds;

        switch (dimensionToCheck)
        {
            case DimensionToCheck.Left:
                peerDimensionToCheck = peerBounds.Left;
                break;
            case DimensionToCheck.HorizontalCenter:
                // Centers use integer division: left 10 and right 25 give 17.
                peerDimensionToCheck = (peerBounds.Left + peerBounds.Right) / 2;
                break;
            case DimensionToCheck.Right:
                peerDimensionToCheck = peerBounds.Right;
                break;
            case DimensionToCheck.Top:
                peerDimensionToCheck = peerBounds.Top;
                break;
            case DimensionToCheck.VerticalCenter:
                peerDimensionToCheck = (peerBounds.Top + peerBounds.Bottom) / 2;
                break;
            case DimensionToCheck.Bottom:
                peerDimensionToCheck = peerBounds.Bottom;
                break;
        }

        return peerDimensionToCheck;
    }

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
    /// Returns the constrained coordinate itself, not an offset; CheckEdgeBounds and CheckCenters
    /// subtract the input to get the move.
    /// </summary>
    private int CheckedX(int x, DimensionToCheck dimensionToCheck)
    {
        int constrainedValue;

        // See if we've got peer snapping
        if (SnapToPeers)
        {
            constrainedValue = SnappedToPeerEdgeX(x, dimensionToCheck);
        }
        else if (GridSize.IsEmpty)
        {
            constrainedValue = x;
        }
        else
        {
            // Cuts back toward zero: x 37 with width 8 gives 32, and x -5 gives 0.
            constrainedValue = x - (x % GridSize.Width);
        }
        return constrainedValue;
    }

    private int CheckedY(int y, DimensionToCheck dimensionToCheck)
    {
        int constrainedValue;

        // See if we've got peer snapping
        if (SnapToPeers)
        {
            constrainedValue = SnappedToPeerEdgeY(y, dimensionToCheck);
        }
        else if (GridSize.IsEmpty)
        {
            constrainedValue = y;
        }
        else
        {
            constrainedValue = y - (y % GridSize.Height);
        }
        return constrainedValue;
    }

    private void ResizeTrackedControlTop(int dy, int newBottom, ref int newTop)
    {
        // Starts from the drag-start top. The first nonzero offset from any of the four edge
        // checks is added, including checks against the unchanged bottom edge.
        int calcedtop = _mouseDownBounds.Top + dy;
        int snapMove = CheckEdgeBounds(calcedtop, _mouseDownBounds.Bottom, false);
        calcedtop += snapMove;
        // Min-size check. With min height 8, bottom 100 and a candidate top of 95 the gap is 5, so
        // newTop keeps its current value.
        if ((newBottom - calcedtop) >= _minimumControlSize.Height)
        {
            newTop = calcedtop;
        }
    }

    private void ResizeTrackedControlLeft(int dx, int newRight, ref int newLeft)
    {
        int calcedleft = _mouseDownBounds.Left + dx;
        int snapMove = CheckEdgeBounds(calcedleft, _mouseDownBounds.Right, true);
        calcedleft += snapMove;
        if ((newRight - calcedleft) >= _minimumControlSize.Width)
        {
            newLeft = calcedleft;
        }
    }

    private void ResizeTrackedControlRight(int dx, ref int newRight)
    {
        // Example: a drag-start span of 50..150 with dx -95 gives a right edge of 55, a width of
        // 5, so with min width 8 the right edge stays where it was.
        int calcedright = _mouseDownBounds.Right + dx;
        int snapMove = CheckEdgeBounds(_mouseDownBounds.Left, calcedright, true);
        calcedright += snapMove;
        if ((calcedright - _mouseDownBounds.Left) >= _minimumControlSize.Width)
        {
            newRight = calcedright;
        }
    }

    private void ResizeTrackedControlBottom(int dy, ref int newBottom)
    {
        int calcedbottom = _mouseDownBounds.Bottom + dy;
        int snapMove = CheckEdgeBounds(_mouseDownBounds.Top, calcedbottom, false);
        calcedbottom += snapMove;
        if ((calcedbottom - _mouseDownBounds.Top) >= _minimumControlSize.Height)
        {
            newBottom = calcedbottom;
        }
    }

    private void ResizeTrackedControl(int dy, int dx, out bool resized)
    {
        // Note the dy-before-dx order. resized stays false for a zero delta, for an empty
        // selection, or when the final bounds equal the current ones.
        resized = false;

        if (dy == 0 && dx == 0)
        {
            return;
        }

        if (!_trackedControl.Any())
        {
            return;
        }

        // Edges start from the current bounds, so edges the border does not touch, and edges whose
        // move was rejected, keep their present values.
        int newLeft = _trackedControl.Bounds.Left;
        int newTop = _trackedControl.Bounds.Top;
        int newRight = _trackedControl.Bounds.Right;
        int newBottom = _trackedControl.Bounds.Bottom;

        // A border value not listed here changes no edge; Tracking still fires with the current
        // bounds, and nothing is applied unless a handler alters them.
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

        // Give the client the chance to veto or modify the new bounds.
        TrackingEventArgs args = new()
        {
            Bounds = Rectangle.FromLTRB(newLeft, newTop, newRight, newBottom),
            ResizeBorder = _currentBorder
        };

        OnTracking(args);
        // Applies the new bounds only when they differ from the current ones, after handlers may
        // have changed args.Bounds.
        if (_trackedControl.Bounds != args.Bounds)
        {
            // The finally clause clears the guard even if AdjustBounds throws, so later external
            // resizes still recompute the frame.
            _resizingTrackedControl = true;
            try
            {
                _trackedControl.AdjustBounds(args.Bounds);
            }
            finally
            {
                _resizingTrackedControl = false;
            }
            resized = true;
        }
    }

    public void ResizeTrackedControl(int deltaWidth, int deltaHeight)
    {
        // Resizes all items by fixed deltas with no snapping, no minimum size and no Tracking or
        // Tracked event. It does nothing without items, without a parent, or when both deltas are
        // zero.
        if (IsTrackingControl() && Parent is not null)
        {
            if (deltaWidth != 0 || deltaHeight != 0)
            {
                _trackedControl.AdjustWidthHeight(deltaWidth, deltaHeight);
                // update us
                CalculateBounds();

                Refresh();
            }
        }
    }

    private void MoveTrackedControl(int dx, int dy, ref int newLeft, ref int newTop, ref int newRight, ref int newBottom)
    {
        // All four edges shift by the same delta from the drag start, so size is preserved. The
        // horizontal snap offset is then added to left and right, and the vertical one to top and
        // bottom.
        newLeft = _mouseDownBounds.Left + dx;
        newRight = _mouseDownBounds.Right + dx;
        newTop = _mouseDownBounds.Top + dy;
        newBottom = _mouseDownBounds.Bottom + dy;

        // Let's see if any of the four edges is near a peer snap position.
        int offset = CheckBoundsAndCenters(newLeft, newRight, true);
        if (offset != 0)
        {
            newLeft += offset;
            newRight += offset;
        }

        offset = CheckBoundsAndCenters(newTop, newBottom, false);
        if (offset != 0)
        {
            newTop += offset;
            newBottom += offset;
        }
    }

    private int CheckBoundsAndCenters(int firstBound, int secondBound, bool checkX)
    {
        // See if the left/top or right/bottom bounds are close to any peers.
        int snapMove = CheckEdgeBounds(firstBound, secondBound, checkX);

        // Centers are checked only when no edge snapped: with left 97, right 147 and a peer left
        // edge at 100, the edge offset 3 wins and the center is never tested.
        if (snapMove == 0)
        {
            // We didn't move the bounds due to their being close to peer edges.  But we should
            // check the horizontal or vertical center of the control to see if those are close
            // to any peers.
            snapMove = CheckCenters(firstBound, secondBound, checkX);
        }

        return snapMove;
    }

    private int CheckEdgeBounds(int firstBound, int secondBound, bool checkX)
    {
        // Checks run in order: first bound against peer left/top, second against right/bottom,
        // then first against right/bottom and second against left/top, so an edge can also abut a
        // peer's opposite edge. The first nonzero offset wins.
        int snapMove = (checkX ? CheckedX(firstBound, DimensionToCheck.Left) : CheckedY(firstBound, DimensionToCheck.Top)) - firstBound;
        // A snap that lands exactly on the current value also yields zero and falls through to the
        // next check. Under peer snapping each check rewrites the snap line, so the line shown
        // comes from the last check run.
        if (snapMove == 0)
        {
            snapMove = (checkX ? CheckedX(secondBound, DimensionToCheck.Right) : CheckedY(secondBound, DimensionToCheck.Bottom)) - secondBound;
        }

        if (snapMove == 0)
        {
            snapMove = (checkX ? CheckedX(firstBound, DimensionToCheck.Right) : CheckedY(firstBound, DimensionToCheck.Bottom)) - firstBound;
        }
        if (snapMove == 0)
        {
            snapMove = (checkX ? CheckedX(secondBound, DimensionToCheck.Left) : CheckedY(secondBound, DimensionToCheck.Top)) - secondBound;
        }
        return snapMove;
    }

    private int CheckCenters(int firstBound, int secondBound, bool checkX)
    {
        int snapMove;
        // Integer division: bounds 97 and 148 give a center of 122.
        int ctrPosition = (secondBound + firstBound) / 2;
        DimensionToCheck checkDimension = checkX ? DimensionToCheck.HorizontalCenter : DimensionToCheck.VerticalCenter;
        snapMove = (checkX ? CheckedX(ctrPosition, checkDimension) : CheckedY(ctrPosition, checkDimension)) - ctrPosition;
        return snapMove;
    }

    public bool AllowZorderChange
    {
        get => _AllowZorderChange;
        set
        {
            // Only the change from false to true brings the tracker to the front; turning it off
            // leaves the z-order alone.
            if (!_AllowZorderChange && value)
            {
                BringToFront();
            }
            _AllowZorderChange = value;
        }
    }

    /// <summary>
    /// Raised once per peer on every snap check, so many times per mouse move. A handler may set
    /// CanSnap to false to exclude that peer from this check only.
    /// </summary>
    public event EventHandler<PeerSnapEventArgs> CanSnapToPeer;

    protected virtual void OnCanSnapToPeer(PeerSnapEventArgs e)
    {
        CanSnapToPeer?.Invoke(this, e);
    }

    /// <summary>
    /// Tracking event
    /// </summary>
    public event EventHandler<TrackingEventArgs> Tracking;

    /// <summary>
    /// Raises the <see cref="Tracking"/> event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnTracking(TrackingEventArgs e)
    {
        Tracking?.Invoke(this, e);
    }

    /// <summary>
    /// Tracked event
    /// </summary>
    public event EventHandler Tracked;

    /// <summary>
    /// Raises the <see cref="Tracked"/> event.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnTracked(EventArgs e)
    {
        Tracked?.Invoke(this, e);
    }

    /// <summary>
    /// See what to do with the mouse move test hit and resize
    /// </summary>
    /// <param name="e">Mouse event args</param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        // With nothing tracked, the move is passed on to the base class without a hit test or any
        // cursor change.
        if (_trackedControl.Any())
        {
            if (e.Button == MouseButtons.Left)
            {
                // Both positions are in screen coordinates, so the delta does not shift as the
                // tracker itself moves under the cursor when its bounds are recalculated.
                int mouseDeltaX = MousePosition.X - _mouseDownLocation.X;
                int mouseDeltaY = MousePosition.Y - _mouseDownLocation.Y;

                // Passes Y before X to match the private overload's (dy, dx) order.
                ResizeTrackedControl(mouseDeltaY, mouseDeltaX, out bool needInvalidate);
                if (needInvalidate)
                {
                    // The tracker is re-fitted before Tracked fires, so handlers see the updated
                    // frame. Items and the parent are then refreshed so moved items and snap lines
                    // repaint at once.
                    CalculateBounds();

                    OnTracked(EventArgs.Empty);

                    _trackedControl.Refresh();
                    Parent?.Refresh();
                }
            }
            else
            {
                // This hit test will cause the cursor to change
                HitTest(e.Location);
            }
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// Draw the control
    /// </summary>
    /// <param name="e">Paint event args</param>
    protected override void OnPaint(PaintEventArgs e)
    {
        //only draw is not resizeing - I don't know why but I have to
        //Det come 2 OnPaint events with the mouse down - one twip from the
        //window - then another from the hit test which draw the resize
        //chrome - the one from mouse down gets overwriten by teh hit test
        //only if we aren't resizeing, we only get one event on resize
        if (_mouseDownLocation == Point.Empty)
        {
            // _mouseDownLocation returns to Point.Empty only when OnMouseUp ends a drag, so the
            // frame and handles are painted only outside a drag.
            base.OnPaint(e);

            foreach (RectTrackerItem item in _trackedControl)
            {
                if (item.Parent is not null)
                {
                    // The clip is widened for the frame and handles and reset after each item.
                    e.Graphics.SetClip(new Rectangle(-10000, -10000, 25000, 25000));
                    //Rectangle outline calculated using the Tracked parent
                    Rectangle outline = item.Parent.RectangleToScreen(item.Bounds);
                    Rectangle clientRect = RectangleToClient(outline);
                    //Draw the selection chrome
                    Rectangle frameRect = Rectangle.Inflate(clientRect, _handleSize.Width, _handleSize.Height);
                    ControlPaint.DrawSelectionFrame(e.Graphics, true, frameRect, clientRect, BackColor);

                    //draw the grab handles
                    for (int i = 0; i < 8; ++i)
                    {
                        if (CanHit((ResizeBorder)i))
                        {
                            Rectangle rect = _handles[i];
                            ControlPaint.DrawGrabHandle(e.Graphics, rect, true, true);
                        }
                    }
                    e.Graphics.ResetClip();
                }
            }
        }
    }

    /// <summary>   
    /// Draws the peer snap lines on the tracked control       
    /// </summary>         
    /// <param name="sender">Event source</param>    
    /// <param name="e">Paint event args</param>   
    public void TrackedControl_Paint(object sender, PaintEventArgs e)
    {
        // sender must be the item being painted. The line points, stored in parent coordinates,
        // are translated into its coordinates before drawing.
        if (_peerSnapLineX != null)
        {
            Point[] snapLine = new Point[2];
            snapLine[0] = TranslatedPoint(_peerSnapLineX[0], Parent, sender as ITrackable);
            snapLine[1] = TranslatedPoint(_peerSnapLineX[1], Parent, sender as ITrackable);
            e.Graphics.DrawLine(Pens.Magenta, snapLine[0], snapLine[1]);
        }

        if (_peerSnapLineY != null)
        {
            Point[] snapLine = new Point[2];
            snapLine[0] = TranslatedPoint(_peerSnapLineY[0], Parent, sender as ITrackable);
            snapLine[1] = TranslatedPoint(_peerSnapLineY[1], Parent, sender as ITrackable);
            e.Graphics.DrawLine(Pens.Magenta, snapLine[0], snapLine[1]);
        }
    }

    /// <summary>
    /// Raised on each mouse press; the Peers that handlers put in the args become snap targets
    /// along with the parent's ITrackable children.
    /// </summary>
    public event EventHandler<PeerListEventArgs> NeedPeerList;

    private void OnNeedPeerList(PeerListEventArgs e)
    {
        NeedPeerList?.Invoke(this, e);
    }

    /// <summary>             
    /// Captures the mouse down position    
    /// </summary>        
    /// <param name="e">Mouse event args</param>       
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Gather info on who we can snap to.  We do this now in order to update it 
        //  with any changes possibly made since we were created.
        PeerListEventArgs peerArgs = new();
        OnNeedPeerList(peerArgs);
        // The list is rebuilt on every press, so peers added or removed since the last drag are
        // taken into account.
        _peers.Clear();
        _peers.AddRange(peerArgs.Peers);

        // Also add all our container's child controls so tracked controls snap to them.
        foreach (object sibling in Parent.Controls)
        {
            if (sibling is ITrackable child)
            {
                _peers.Add(child);
            }
        }

        if (_trackedControl != null)
        {
            // Records the drag-start rectangle that every later resize or move step is computed
            // from.
            _mouseDownBounds = _trackedControl.Bounds;
        }

        _mouseDownLocation = MousePosition;
        // Re-fits the frame, then sets the cursor from the border chosen by the last hover hit
        // test.
        CalculateBounds();

        //Check the cursor
        CheckCursor();
    }

    /// <summary>             
    /// Clears the snap lines, calculates the new rectangle, and redraws    
    /// </summary>        
    /// <param name="e">Mouse event args</param>       
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);

        //check if any buttons are down - this will fix a problem when letting 
        //go over the menu, we get two OnMouseUps
        if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
        {
            return;


        }
        else if (e.Button != MouseButtons.Left)
        {
            return;
        }

        ClearPeerSnapLines();

        // A redraw is needed only if a drag was recorded, because OnPaint skipped the frame during
        // the drag.
        bool redrawReq = _mouseDownLocation != Point.Empty;

        //clear out the mouse down setting
        _mouseDownLocation = Point.Empty;

        // Update our bounds, possibly snapping to the grid.
        CalculateBounds();

        if (redrawReq)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// Example: a tracked rectangle of (50,30,100,40) with 6x6 handles gives tracker Bounds
    /// (44,24,112,52). Does nothing when no items are tracked, leaving the old bounds and Region.
    /// </summary>
    public virtual void CalculateBounds()
    {
        if (!_trackedControl.Any())
        {
            return;
        }

        // Expand a bit to account for the handles.                
        Bounds = Rectangle.Inflate(_trackedControl.Bounds,
            _handleSize.Width, _handleSize.Height);

        // See where the grab handle should be drawn.
        CalculateHandlePositions();

        //So children can't get a mouse vent we are blocking like this 
        Rectangle selectionRect = Bounds;
        Rectangle ctrRect = _trackedControl.Bounds;

        Region refreshRegion = new(selectionRect);
        // Removing the tracked rectangle leaves only the handle ring, so the tracker neither
        // paints nor takes mouse input over the items' interior.
        refreshRegion.Exclude(ctrRect);
        OutlineIndividualItems(refreshRegion);
        // Region uses client coordinates while the rectangles are in parent coordinates. Shifting
        // by (-44,-24) in the example puts the ring at (0,0)-(112,52) with a hole at (6,6,100,40).
        refreshRegion.Translate(-selectionRect.Left, -selectionRect.Top);
        Region = refreshRegion;
    }

    /// <summary>
    /// Adds, for each item, a ring IndividualBorderSize pixels wide just inside its bounds, but
    /// only when more than one item is tracked. Items at most 4 pixels wide or tall are skipped so
    /// the shrunken inner rectangle keeps a positive size.
    /// </summary>
    private void OutlineIndividualItems(Region region)
    {
        /* 
         * Use the greater of 2 pixels to outline each individual control being selected
            2 being the width of each individual control outline
        */
        if (_trackedControl.Count > 1)
        {
            foreach (RectTrackerItem item in _trackedControl)
            {
                if (item.Tracked != null && item.Parent is not null)
                {
                    if (item.Bounds.Width > 4 && item.Bounds.Height > 4)
                    {
                        Region outlineRgn = new(item.Bounds);
                        outlineRgn.Exclude(Rectangle.Inflate(item.Bounds, -IndividualBorderSize, -IndividualBorderSize));
                        region.Union(outlineRgn);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Add an item to the tracking.
    /// </summary>
    /// <param name="item">ITrackable to be added</param>
    public void AddItem(ITrackable item)
    {
        // Order matters: the frame is re-fitted and repainted before TrackedControlChanged fires,
        // and TrackerToFront then shows the tracker and restacks it above the items.
        _trackedControl.AddItem(this, item);
        CalculateBounds();
        Refresh();
        TrackedControlEventArgs args = new(this, TrackedControls);
        OnTrackedControlChanged(args);
        TrackerToFront();
    }

    /// <summary>
    /// Removes an item to the track.
    /// </summary>
    /// <param name="item">ITrackable to be removed</param>
    public void RemoveItem(ITrackable item)
    {
        // Same sequence as AddItem. Removing the last item makes TrackedControls null in the event
        // arguments, and TrackerToFront then hides the tracker.
        _trackedControl.RemoveItem(this, item);
        CalculateBounds();
        Refresh();
        TrackedControlEventArgs args = new(this, TrackedControls);
        OnTrackedControlChanged(args);
        TrackerToFront();
    }

    public void RemoveItems(bool sendTrackerInfo = true)
    {
        // Clears every item and the snap lines, and hides the tracker. Passing false suppresses
        // TrackedControlChanged, which would otherwise carry null controls.
        _trackedControl.RemoveAllItems(this);
        ClearPeerSnapLines();
        CalculateBounds();
        Refresh();
        Visible = false;
        if (sendTrackerInfo)
        {
            TrackedControlEventArgs args = new(this, TrackedControls);
            OnTrackedControlChanged(args);
        }
    }

    public void TrackerToFront()
    {
        // Only visible if we have something to track.
        Visible = _trackedControl.Any();
        // Move the control at the end of the front, remove the tracker, then
        //  put it back in front.
        if (AllowZorderChange)
        {
            // Items are raised first and the tracker last, so the tracker ends up directly above
            // them in the parent's z-order.
            _trackedControl.BringItemsToFront();
            if (Visible)
            {
                BringToFront();
            }
        }
    }

    /// <summary>
    /// Determines if we are tracking a control.
    /// </summary>
    /// <returns>true if tracking a control</returns>
    public bool IsTrackingControl()
    {
        return _trackedControl.Any();
    }
    /// <summary>
    /// Is this control being tracked
    /// </summary>
    public bool IsTrackingControl(ITrackable itemControl)
    {
        return _trackedControl.ContainsTrackable(itemControl);
    }
    /// <summary>
    /// Are we tracking multiple controls - note IsTracking fails for 0 items
    /// </summary>
    public bool IsTrackingMultipleControls()
    {
        return _trackedControl.Count > 1;
    }

    /// <summary>
    /// Resizes the width of all tracked items
    /// </summary>
    public void ResizeWidth(int width)
    {
        _trackedControl.SetWidth(width);
        ControlsChanged();
    }

    /// <summary>
    /// Resizes the height of all tracked items
    /// </summary>
    public void ResizeHeight(int height)
    {
        _trackedControl.SetHeight(height);
        ControlsChanged();
    }

    /// <summary>
    /// Determines whether the tracked items may be moved to the given x position
    /// </summary>
    public bool AllowMove2X(int x)
    {
        // Returns true only if every item passes: x must not exceed Parent.Width - 1 and x plus
        // the item width must exceed 0. With parent width 300, x 300 fails; x -50 passes for a
        // 60-wide item but fails for a 50-wide one.
        bool allowMove = false;
        if (this.IsTrackingControl() && Parent is not null)
        {
            foreach (RectTrackerItem rtItem in _trackedControl.ToArray())
            {
                if (x <= Parent.Width-1)
                {
                    if (x + rtItem.Bounds.Width > 0)
                    {
                        allowMove = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        return allowMove;
    }

    public bool AllowMove2Y(int y)
    {
        // Vertical counterpart of AllowMove2X, using the parent height and each item's height;
        // false when nothing is tracked or there is no parent.
        bool allowMove = false;
        if (this.IsTrackingControl() && Parent is not null)
        {
            foreach (RectTrackerItem rtItem in _trackedControl.ToArray())
            {
                if (y <= Parent.Height - 1)

                {
                    if (y + rtItem.Bounds.Height > 0)
                    {
                        allowMove = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        return allowMove;
    }
    /// <summary>
    /// Use if item sizes are changed outside the tracker and we need to 
    /// update everything
    /// </summary>
    public void ControlsChanged()
    {
        // Re-fits the frame, repaints, then updates visibility and z-order.
        CalculateBounds();
        Refresh();
        TrackerToFront();
    }

    /// <summary>
    /// Performs any edit commiting that was not already handled
    /// </summary>
    public void CommitEdit()
    {
        _trackedControl.CommitEdit();
    }

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>

    protected override void Dispose(bool disposing)
    {
        // Items are released even when disposing is false, before any components are disposed.
        _trackedControl.RemoveAllItems(this);
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        BackColor = Color.Wheat;
        Name = "RectTracker";
        Size = new Size(64, 56);
    }
    #endregion

}
