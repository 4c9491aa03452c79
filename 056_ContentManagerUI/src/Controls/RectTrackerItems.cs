/*
 * Keeps the controls currently selected by a RectTracker and moves, resizes, repaints and releases
 * them as a group. Each RectTrackerItem wraps an ITrackable and, for field controls, a snapshot of
 * its menu permission flags taken when it is added. Adding an item hooks the tracker's paint and
 * resize handlers. While more than one item is selected, every field control's flags are narrowed
 * to the multi-selection set, and removing items restores the snapshot so a lone or released
 * control regains its own flags. Group geometry is the union of the items' bounds, and
 * AdjustBounds shifts and resizes every item by the difference between that union and a new
 * rectangle.
 */
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.LiveData;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Forwards geometry and Tag straight to the wrapped object, so changes here move the real
    /// control.
    /// </summary>
    public class RectTrackerItem
    {
        private readonly ITrackable _Tracked;
        public ITrackable Tracked { get { return _Tracked; } }

        /// <summary>
        /// Holds an RtiPropertiesFieldControl for field controls and null for other items.
        /// </summary>
        private object _TrackedProperties;
        public object Properties { get { return _TrackedProperties; } }

        public RectTrackerItem(ITrackable track, object properties = null)
        {
            _Tracked = track;
            _TrackedProperties = properties;
        }

        public Point Location
        {
            get { return _Tracked.Location; }
            set { _Tracked.Location = value; }
        }

        public Size Size
        {
            get { return _Tracked.Size; }
            set { _Tracked.Size = value; }
        }

        public Rectangle Bounds
        {
            get { return _Tracked.Bounds; }
            set { _Tracked.Bounds = value; }
        }

        public Control Parent { get { return _Tracked.Parent; } }

        public object Tag
        {
            get { return _Tracked.Tag; }
            set { _Tracked.Tag = value; }
        }
    }

    /// <summary>
    /// Derives from List, so plain Add, Remove or Clear bypass the handler wiring and flag restore
    /// done by AddItem, RemoveItem and RemoveAllItems.
    /// </summary>
    public class RectTrackerItems : List<RectTrackerItem>
    {
        public Point Location
        {
            get { return Bounds.Location; }
            // With several items each one is given the same point, so they stack at one location;
            // AdjustLocation keeps their relative layout instead.
            set
            {
                if (Count == 1)
                {
                    this[0].Location = value;
                }
                else
                {
                    foreach (var item in this)
                    {
                        item.Location = value;
                    }
                }
            }
        }

        public Size Size
        {
            get { return Bounds.Size; }
            // Same rule as Location: every item gets the same size.
            set
            {
                if (Count == 1)
                {
                    this[0].Size = value;
                }
                else
                {
                    foreach (var item in this)
                    {
                        item.Size = value;
                    }
                }
            }
        }

        public Rectangle Bounds
        {
            get
            {
                // An empty list yields (0, 0, 0, 0); the first item's bounds seed the result and
                // later ones are unioned, so (0,0,10,10) and (20,5,10,10) give (0,0,30,15).
                Rectangle r = new Rectangle(0, 0, 0, 0);
                bool bExpanded = true;
                foreach (var item in this)
                {
                    if (bExpanded)
                    {
                        bExpanded = false;
                        if (item.Tracked != null)
                            r = item.Bounds;
                    }
                    else
                        r = Rectangle.Union(r, item.Bounds);
                }

                return r;
            }

            set
            {
                if (Count == 1)
                {
                    this[0].Bounds = value;
                }
                else
                {
                    foreach (var item in this)
                    {
                        item.Bounds = value;
                    }
                }
            }
        }

        /// <summary>
        /// Aligns every item's top edge while keeping each X; SetLeft, SetHeight and SetWidth do
        /// the same for their own coordinate.
        /// </summary>
        public void SetTop(int top)
        {
            foreach (var item in this)
            {
                Point p = new Point(item.Location.X, top);
                item.Location = p;
            }
        }

        public void SetLeft(int left)
        {
            foreach (var item in this)
            {
                Point p = new Point(left, item.Location.Y);
                item.Location = p;
            }
        }

        public void SetHeight(int height)
        {
            foreach (var item in this)
            {
                Size s = new Size(item.Size.Width, height);
                item.Size = s;
            }
        }

        public void SetWidth(int width)
        {
            foreach (var item in this)
            {
                Size s = new Size(width, item.Size.Height);
                item.Size = s;
            }
        }

        /// <summary>
        /// Moves every item by the same offset, keeping their relative positions.
        /// </summary>
        public void AdjustLocation(int dx, int dy)
        {
            foreach (var item in this)
            {
                Point p = item.Location;
                p.Offset(dx, dy);
                item.Location = p;
            }
        }

        /// <summary>
        /// Grows or shrinks every item by the same amount; no minimum size applies here, unlike
        /// AdjustBounds.
        /// </summary>
        public void AdjustWidthHeight(int dw, int dh)
        {
            foreach (var item in this)
            {
                Size s = new Size(item.Size.Width + dw, item.Size.Height + dh);
                item.Size = s;
            }
        }

        /// <summary>
        /// Items that are not controls are skipped; Refresh repaints at once, while Invalidate only
        /// queues a repaint.
        /// </summary>
        public void Refresh()
        {
            foreach (var item in this)
            {
                var ctl = item.Tracked as Control;
                if (ctl != null)
                    ctl.Refresh();
            }
        }

        public void Invalidate()
        {
            foreach (var item in this)
            {
                var ctl = item.Tracked as Control;
                if (ctl != null)
                    ctl.Invalidate();
            }
        }

        public void Invalidate(Rectangle r, Control from)
        {
            if (from == null)
                return;

            // The rectangle is given in the client coordinates of from; going through screen
            // coordinates lets each item invalidate the same on-screen area in its own client
            // coordinates.
            Rectangle r2 = from.RectangleToScreen(r);

            foreach (var item in this)
            {
                var ctl = item.Tracked as Control;
                if (ctl != null)
                    ctl.Invalidate(ctl.RectangleToClient(r2));
            }
        }

        /// <summary>
        /// Unhooks the tracker's handlers and restores each field control's saved flags before
        /// emptying the list, so released controls keep no multi-selection limits.
        /// </summary>
        public void RemoveAllItems(RectTracker tracker)
        {
            foreach (var item in this)
            {
                if (item.Tracked is Control)
                {
                    var ctrl = item.Tracked as Control;
                    ctrl.Paint -= tracker.TrackedControl_Paint;
                    ctrl.Resize -= tracker.TrackedControl_Resize;

                    FieldControl field = item.Tracked as FieldControl;
                    if (field != null)
                    {
                        var rti = item.Properties as RtiPropertiesFieldControl;
                        if (rti != null)
                            rti.ResetOriginalValues(field);
                    }
                }
            }
            this.Clear();
        }

        public void RemoveItem(RectTracker tracker, ITrackable item)
        {
            if (tracker == null || item == null)
                return;

            // Handlers are detached even when the item is not in the list.
            if (item is Control)
            {
                var ctrl = item as Control;
                ctrl.Paint -= tracker.TrackedControl_Paint;
                ctrl.Resize -= tracker.TrackedControl_Resize;
            }

            // Matched by reference to the wrapped object; only the first match is removed.
            RectTrackerItem ctrlItem = this.Find(t => t.Tracked == item);
            if (ctrlItem != null)
            {
                FieldControl field = ctrlItem.Tracked as FieldControl;
                if (field != null)
                {
                    var rti = ctrlItem.Properties as RtiPropertiesFieldControl;
                    if (rti != null)
                        rti.ResetOriginalValues(field);
                }

                this.Remove(ctrlItem);

                // With one item left the multi-selection limits no longer apply, so that item's
                // own saved flags are put back.
                if (Count == 1)
                {
                    FieldControl rest = this[0].Tracked as FieldControl;
                    var restRti = this[0].Properties as RtiPropertiesFieldControl;
                    if (rest != null && restRti != null)
                        restRti.ResetOriginalValues(rest);
                }
            }
        }

        public void AddItem(RectTracker tracker, ITrackable item)
        {
            // The snapshot is taken before LimitMenu runs, so it holds the control's own flags,
            // not the narrowed ones.
            object start = GetStartProperties(item);
            this.Add(new RectTrackerItem(item, start));

            if (item is Control)
            {
                var ctrl = item as Control;
                ctrl.Paint += tracker.TrackedControl_Paint;
                ctrl.Resize += tracker.TrackedControl_Resize;
                // Repaints at once so the newly hooked paint handler runs for this control.
                ctrl.Refresh();
            }

            // Runs on every add past the first, so the first item is narrowed too when the second
            // arrives.
            if (Count > 1)
            {
                LimitMenu();
            }
        }

        /// <summary>
        /// Each control is brought forward in list order, so among siblings the last-added one ends
        /// up on top.
        /// </summary>
        public void BringItemsToFront()
        {
            foreach (var item in this)
            {
                Control ctrl = item.Tracked as Control;
                if (ctrl != null)
                    ctrl.BringToFront();
            }
        }

        /// <summary>
        /// Floor for width and height in AdjustBounds, in pixels.
        /// </summary>
        protected Size _minimumControlSize = new Size(8, 8);

        // adjust the bounds of all selected children
        public void AdjustBounds(Rectangle updateBounds)
        {
            // Deltas are taken against the union of all items: a group at (10,10,100,50) moved to
            // (20,10,120,40) gives x=10, y=0, w=20, h=-10.
            Rectangle origRect = this.Bounds;
            int x = updateBounds.Left - origRect.Left;
            int y = updateBounds.Top - origRect.Top;
            int w = updateBounds.Width - origRect.Width;
            int h = updateBounds.Height - origRect.Height;

            foreach (var item in this)
            {
                if (item.Tracked != null)
                {
                    Rectangle childOrigin = item.Bounds;
                    childOrigin.X += x;
                    childOrigin.Y += y;
                    // A child's width or height changes by the delta only while it stays above the
                    // minimum; with h=-10 a height of 20 becomes 10, but a height of 15 gives
                    // 15-8-10=-3 and is set to 8.
                    if (childOrigin.Width - _minimumControlSize.Width + w > 0)
                        childOrigin.Width += w;
                    else
                        childOrigin.Width = _minimumControlSize.Width;
                    if (childOrigin.Height - _minimumControlSize.Height + h > 0)
                        childOrigin.Height += h;
                    else
                        childOrigin.Height = _minimumControlSize.Height;

                    item.Bounds = childOrigin;
                }
            }
        }

        /// <summary>
        /// Only field controls are committed; other tracked objects are skipped.
        /// </summary>
        public void CommitEdit()
        {
            // update the properties (i.e. remove focus) of all rti
            foreach (var item in this)
            {
                FieldControl field = item.Tracked as FieldControl;
                if (field != null)
                {
                    field.CommitEdit();
                }
            }
        }

        /// <summary>
        /// Applied to every field control in the list, including ones already narrowed.
        /// </summary>
        private void LimitMenu()
        {
            foreach (var item in this)
            {
                FieldControl field = item.Tracked as FieldControl;
                if (field != null)
                {
                    var rti = item.Properties as RtiPropertiesFieldControl;
                    if (rti != null)
                        rti.LimitMenuOptions(field);
                }
            }
        }

        private object GetStartProperties(ITrackable item)
        {
            object props = null;

            FieldControl field = item as FieldControl;
            if(field != null)
            {
                props = new RtiPropertiesFieldControl(field);
            }

            return props;
        }

        public bool ContainsTrackable(ITrackable t)
        {
            if (t == null)
                return false;

            // A null argument returns false; matching is by reference on the wrapped object.
            return Find(item => item.Tracked == t) != null;
        }
    }

    /// <summary>
    /// Snapshot of a field control's fourteen menu permission flags, used to restore them and to
    /// impose the multi-selection set.
    /// </summary>
    class RtiPropertiesFieldControl
    {
        public bool CanSetPagination { get; set; }
        public bool CanSetBackgroundImage { get; set; }
        public bool CanSetHighlightedImage { get; set; }
        public bool CanSetInteractivity { get; set; }
        public bool CanSetRowInteractivity { get; set; }
        public bool CanCopyFormat { get; set; }
        public bool CanCopy { get; set; }
        public bool CanShowTextFormatMenuItems { get; set; }
        public bool CanOverridePasteFormat { get; set; }
        public bool CanBringToFrontAndSendToBack { get; set; }
        public bool CanDelete { get; set; }
        public bool CanConvertText { get; set; }
        public bool MultipleControlsSelected { get; set; }
        public bool CanSetSizeBehavior { get; set; }

        /// <summary>
        /// Copies each flag from the control at construction time; later changes to the control do
        /// not reach the snapshot.
        /// </summary>
        public RtiPropertiesFieldControl(FieldControl ctrl)
        {
            CanSetPagination = ctrl.CanSetPagination;
            CanSetBackgroundImage = ctrl.CanSetBackgroundImage;
            CanSetHighlightedImage = ctrl.CanSetHighlightedImage;
            CanSetInteractivity = ctrl.CanSetInteractivity;
            CanSetRowInteractivity = ctrl.CanSetRowInteractivity;
            CanCopyFormat = ctrl.CanCopyFormat;
            CanCopy = ctrl.CanCopy;
            CanShowTextFormatMenuItems = ctrl.CanShowTextFormatMenuItems;
            CanOverridePasteFormat = ctrl.CanOverridePasteFormat;
            CanBringToFrontAndSendToBack = ctrl.CanBringToFrontAndSendToBack;
            CanDelete = ctrl.CanDelete;
            CanConvertText = ctrl.CanConvertText;
            MultipleControlsSelected = ctrl.MultipleControlsSelected;
            CanSetSizeBehavior = ctrl.CanSetSizeBehavior;
        }

        /// <summary>
        /// Writes back each saved flag; a null control is ignored.
        /// </summary>
        public virtual void ResetOriginalValues(FieldControl ctrl)
        {
            if (ctrl == null)
                return;

            ctrl.CanSetPagination = CanSetPagination;
            ctrl.CanSetBackgroundImage = CanSetBackgroundImage;
            ctrl.CanSetHighlightedImage = CanSetHighlightedImage;
            ctrl.CanSetInteractivity = CanSetInteractivity;
            ctrl.CanSetRowInteractivity = CanSetRowInteractivity;
            ctrl.CanCopyFormat = CanCopyFormat;
            ctrl.CanCopy = CanCopy;
            ctrl.CanShowTextFormatMenuItems = CanShowTextFormatMenuItems;
            ctrl.CanOverridePasteFormat = CanOverridePasteFormat;
            ctrl.CanBringToFrontAndSendToBack = CanBringToFrontAndSendToBack;
            ctrl.CanDelete = CanDelete;
            ctrl.CanConvertText = CanConvertText;
            ctrl.MultipleControlsSelected = MultipleControlsSelected;
            ctrl.CanSetSizeBehavior = CanSetSizeBehavior;
        }

        public virtual void LimitMenuOptions(FieldControl ctrl)
        {
            if (ctrl == null)
                return;

            // Under multi-selection every option is switched off except delete, paste-format
            // override and the multi-selection flag itself, which are switched on.
            ctrl.CanSetPagination = false;
            ctrl.CanSetBackgroundImage = false;
            ctrl.CanSetHighlightedImage = false;
            ctrl.CanSetInteractivity = false;
            ctrl.CanSetRowInteractivity = false;
            ctrl.CanCopyFormat = false;
            ctrl.CanCopy = false;
            ctrl.CanShowTextFormatMenuItems = false;
            ctrl.CanBringToFrontAndSendToBack = false;
            ctrl.CanConvertText = false;
            ctrl.CanSetSizeBehavior = false;

            ctrl.CanDelete = true;
            ctrl.CanOverridePasteFormat = true;
            ctrl.MultipleControlsSelected = true;
        }
    }
}
