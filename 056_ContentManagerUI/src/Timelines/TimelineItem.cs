/*
 * A bar on a timeline that spans StartDate to EndDate. Its pixel position comes from the owning
 * Timeline's current scale and display width, and mouse drags change its dates. Every date change
 * goes through SetStartAndEndDate, which lets Changing handlers adjust the proposed range and then
 * raises Changed through DoChange. A mouse press records which part of the bar was hit and how far
 * into the bar the click fell in time. Later moves with the left button held use these to move one
 * edge or shift the whole bar. Timeline must be set before any position, drawing or mouse member
 * is read, since they all use its scale.
 */
namespace ContentManager.UI.Timelines
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;

    public class TimelineItem
    {
        /// <summary>
        /// Pairs the item that was tested with the part of it the point fell on.
        /// </summary>
        public struct HitTestInfo
        {
            public HitTestInfo(TimelineItem item, HitTestLocation location)
            {
                _item = item;
                _location = location;
            }

            public TimelineItem Item
            {
                get { return _item; }
            }

            public HitTestLocation Location
            {
                get { return _location; }
            }

            private TimelineItem _item;
            private HitTestLocation _location;
        }

        #region Public properties

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int Left
        {
            get
            {
                // A start outside the display is clamped to the nearest edge, so a bar that begins before the
                // visible range is drawn from the left edge.
                int result = _timeline.TimelineScaleControl.CurrentScale.LeftAt(StartDate, _timeline.DisplayRectangle.Width);
                if (result < 0 || result > _timeline.DisplayRectangle.Width)
                {
                    result = result < 0 ? 0 : _timeline.DisplayRectangle.Width;
                }
                return result;
            }
        }

        public int Width
        {
            get
            {
                int result = _timeline.TimelineScaleControl.CurrentScale.LeftAt(EndDate, _timeline.DisplayRectangle.Width);
                // An end outside the display is clamped to the nearest edge. For example, with width
                // 500, a start mapping to 120 and an end mapping to 700, Left is 120 and Width is
                // 380.
                if (result < 0 || result > _timeline.DisplayRectangle.Width)
                {
                    result = result < 0 ? 0 : _timeline.DisplayRectangle.Width;
                }
                return result - Left;
            }
        }

        public Rectangle Bounds
        {
            get
            {
                return new Rectangle(this.Left, Top, Width, Height);
            }
        }

        /// <summary>
        /// Bounds shrunk by HandleWidth on each side, leaving out the drag handles. For example, X
        /// 120 and width 380 with a handle of 4 give X 124 and width 372.
        /// </summary>
        public Rectangle ClientBounds
        {
            get
            {
                Rectangle result = Bounds;
                result.Inflate(-HandleWidth, 0);
                return result;
            }
        }

        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        public Timeline Timeline
        {
            get { return _timeline; }
            // Copies the timeline's font only when no font is set yet, so a font assigned earlier
            // is kept.
            set 
            { 
                _timeline = value;
                if (this.Font == null)
                {
                    this.Font = _timeline.Font;
                }
            }
        }

        public int HandleWidth
        {
            get { return _handleWidth; }
            set { _handleWidth = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            // A value that is not before the current end, or that equals the current start, is
            // ignored. Any other value goes through SetStartAndEndDate so that Changing handlers
            // still apply.
            set 
            {
                if (value < _endDate && value != _startDate)
                {
                    this.SetStartAndEndDate(value, EndDate);
                }
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set 
            {
                // The mirror of StartDate: a value that is not after the current start, or that
                // equals the current end, is ignored.
                if (value > _startDate && value != _endDate)
                {
                    this.SetStartAndEndDate(StartDate, value);
                }
            }
        }

        /// <summary>
        /// The range is checked twice, once as passed and again after Changing handlers may have
        /// rewritten it. If either check fails, nothing is stored and no Changed event is raised.
        /// When both checks pass, DoChange runs even if both dates equal the stored ones.
        /// </summary>
        public void SetStartAndEndDate(DateTime newStartDate, DateTime newEndDate)
        {
            if (newStartDate < newEndDate)
            {
                this.OnChanging(ref newStartDate, ref newEndDate);
                if (newStartDate < newEndDate)
                {
                    if (newStartDate != _startDate)
                    {
                        _startDate = newStartDate;
                        _dirty = true;
                    }
                    if (newEndDate != _endDate)
                    {
                        _endDate = newEndDate;
                        _dirty = true;
                    }
                    this.DoChange();
                }
            }
        }

        public bool AllowMouseInteraction
        {
            get { return _allowMouseInteraction; }
            set { _allowMouseInteraction = value; }
        }

        /// <summary>
        /// Subclasses can override this to react to a date change or the end of a drag. By default
        /// it only raises Changed.
        /// </summary>
        protected virtual void DoChange()
        {
            OnChanged();
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }

        #endregion

        public TimelineItem()
        {
        }

        public TimelineItem(object data)
            : this()
        {
            this._data = data;
        }

        /// <summary>
        /// Fills the bounds with BackColor and then lets Paint handlers draw on top within the same
        /// rectangle. The brush is disposed before the handlers run.
        /// </summary>
        protected internal virtual void Draw(Graphics g)
        {
            Rectangle bounds = this.Bounds;

            using (Brush bkBrush = new SolidBrush(this.BackColor))
            {
                g.FillRectangle(bkBrush, bounds);
            }

            OnPaint(g, bounds);
        }

        protected Color _backColor = Color.PaleGreen;
        protected Color _foreColor = Color.Black;
        protected int _top;
        protected int _height;
        protected Font _font;
        protected DateTime _startDate = DateTime.Now;
        /// <summary>
        /// Each default reads the clock separately, so a new item spans about eight hours starting
        /// from its creation.
        /// </summary>
        protected DateTime _endDate = DateTime.Now.AddHours(8);
        protected int _handleWidth = 4;
        protected bool _allowMouseInteraction = true;
        protected bool _dirty;
        protected object _data;
        protected Timeline _timeline;
        protected bool _dragging;
        /// <summary>
        /// Which part of the bar the last left press hit. OnMouseMove uses it to choose between
        /// moving an edge and shifting the whole bar.
        /// </summary>
        protected HitTestInfo _mouseDownHitTest;
        /// <summary>
        /// Time from StartDate to the point where the bar was pressed. It keeps the bar at the same
        /// spot under the cursor while it is shifted.
        /// </summary>
        protected TimeSpan _mouseDownOffset;

        #region Event Changed

        public event EventHandler Changed;

        protected virtual void OnChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event Paint

        public event PaintEventHandler Paint;

        protected virtual void OnPaint(Graphics g, Rectangle rect)
        {
            if (this.Paint != null)
            {
                PaintEventArgs e = new PaintEventArgs(g, rect);
                this.Paint(this, e);
            }
        }

        #endregion

        #region Event MouseHover

        public event EventHandler MouseHover;

        protected internal virtual void OnMouseHover()
        {
            if (this.MouseHover != null)
            {
                this.MouseHover(this, EventArgs.Empty);
            }
        }

        #endregion
        
        #region Mouse Events

        /// <summary>
        /// The top edge is inside the bar and the bottom edge is not. Horizontally, both edges
        /// count, and the left handle is tested first. For example, with Left 100, width 50 and
        /// handle 4, X 100–104 is LeftEdge, 105–145 is Inside, 146–150 is RightEdge and 151 is
        /// Outside.
        /// </summary>
        protected internal virtual HitTestInfo HitTest(Point loc)
        {
            Rectangle bounds = this.Bounds;
            HitTestLocation hitLocation;
            if (bounds.Top <= loc.Y && loc.Y < bounds.Bottom)
            {
                int leftDelta = loc.X - bounds.Left;
                int rightDelta = bounds.Right - loc.X;
                if (leftDelta < 0 || rightDelta < 0)
                {
                    hitLocation = HitTestLocation.Outside;
                }
                else if (0 <= leftDelta && leftDelta <= _handleWidth)
                {
                    hitLocation = HitTestLocation.LeftEdge;
                }
                else if (0 <= rightDelta && rightDelta <= _handleWidth)
                {
                    hitLocation = HitTestLocation.RightEdge;
                }
                else
                {
                    hitLocation = HitTestLocation.Inside;
                }
            }
            else
            {
                hitLocation = HitTestLocation.Outside;
            }
            return new HitTestInfo(this, hitLocation);
        }

        public enum HitTestLocation
        {
            LeftEdge = 0,
            RightEdge = 1,
            Inside = 2,
            Outside = 3
        }

        public bool Dragging
        {
            get { return _dragging; }
        }

        /// <summary>
        /// Only a left-button press with interaction allowed records the offset and hit location.
        /// Other presses leave the previous values in place.
        /// </summary>
        protected internal virtual void OnMouseDown(MouseEventArgs e)
        {
            if (AllowMouseInteraction && e.Button == MouseButtons.Left)
            {
                DateTime dt = _timeline.TimelineScaleControl.CurrentScale.DateTimeAt(e.X, _timeline.DisplayRectangle.Width);
                _mouseDownOffset = dt - StartDate;
                _mouseDownHitTest = HitTest(e.Location);
            }
        }

        /// <summary>
        /// Ends any drag and calls DoChange, so Changed is raised on every release while
        /// interaction is allowed.
        /// </summary>
        protected internal virtual void OnMouseUp(MouseEventArgs e)
        {
            if (AllowMouseInteraction)
            {
                _dragging = false;
                DoChange();
            }
        }

        protected internal virtual void OnMouseLeave(EventArgs e)
        {
            if (AllowMouseInteraction)
            {
                _dragging = false;
                DoChange();
            }
        }

        /// <summary>
        /// Reads the live button state from Control.MouseButtons rather than from e. Dragging stays
        /// true only while the left button is held.
        /// </summary>
        protected internal virtual void OnMouseMove(MouseEventArgs e)
        {
            if (AllowMouseInteraction)
            {
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    _dragging = true;
                    DateTime newTime = _timeline.TimelineScaleControl.CurrentScale.DateTimeAt(e.X, _timeline.DisplayRectangle.Width);
                    if (_mouseDownHitTest.Location == HitTestLocation.LeftEdge)
                    {
                        this.StartDate = newTime;
                    }
                    if (_mouseDownHitTest.Location == HitTestLocation.RightEdge)
                    {
                        this.EndDate = newTime;
                        // Returns so the whole-bar shift below cannot also run for an edge drag.
                        return;
                    }
                    else if (_mouseDownHitTest.Location == HitTestLocation.Inside)
                    {
                        // Keeps the duration and subtracts the press offset. For example, a bar
                        // from 10:00 to 12:00 pressed at 10:30 and moved to 11:15 becomes 10:45 to
                        // 12:45.
                        TimeSpan ts = this.EndDate - this.StartDate;
                        DateTime st = newTime - _mouseDownOffset;
                        DateTime et = st + ts;
                        this.SetStartAndEndDate(st, et);
                    }
                }
                else
                {
                    _dragging = false;
                }
            }
        }

        #endregion

        #region Event Changing

        public event EventHandler<TimelineItemChangingEventArgs> Changing;

        /// <summary>
        /// Handlers may overwrite the proposed dates on the event args. The rewritten values are
        /// copied back through the ref parameters. With no handler attached, the dates are left as
        /// passed.
        /// </summary>
        protected virtual void OnChanging(ref DateTime newStartDate, ref DateTime newEndDate)
        {
            if (this.Changing != null)
            {
                TimelineItemChangingEventArgs e = new TimelineItemChangingEventArgs();
                e.NewStartDate = newStartDate;
                e.NewEndDate = newEndDate;

                this.Changing(this, e);

                newStartDate = e.NewStartDate;
                newEndDate = e.NewEndDate;
            }
        }

        #endregion
    }
}
