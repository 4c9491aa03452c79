/*
 * Lets the user place hot spots on a drawing surface by clicking, keeps them in an ordered list,
 * and paints each rectangle with its 1-based position number. A mouse press asks
 * HotSpotUtil.CreateOrFindShape for a shape at the click point, passing the default hot spot size
 * and the current client size. Only when that call reports a new shape is the shape appended,
 * SpotsChanged raised and the control repainted. Assigning Spots replaces the whole list and
 * raises the same event. Overlaps compares the current spots with other sequences so a host form
 * can validate the input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.PlayerManagerLink;
using HotSpotUtil = ZalvaTro.WpfBridge.HotSpotUtil;

namespace ContentManager.UI
{
    public class HotSpotSequenceControl : Control
    {
        /// <summary>
        /// The mouse handler, the painting and the overlap checks all share this list, and list
        /// order decides the number drawn on each spot.
        /// </summary>
        private readonly List<PlayerHotSpotShape> _spots = new List<PlayerHotSpotShape>();
        private BorderStyle _borderStyle;
        private double _defaultHotSpotWidth = 50;
        private double _defaultHotSpotHeight = 50;

        public HotSpotSequenceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WinForms reads this when the window handle is created, which is why the BorderStyle
        /// setter recreates the handle.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                switch (BorderStyle)
                {
                    case BorderStyle.FixedSingle:
                        // FixedSingle sets a bit in the window Style, while Fixed3D uses ExStyle;
                        // BorderStyle.None falls through and leaves both untouched.
                        cp.Style = cp.Style | 0x800000;
                        break;
                    case BorderStyle.Fixed3D:
                        // 0x200 is the Win32 WS_EX_CLIENTEDGE extended style bit, used here for the
                        // sunken 3D look; any other value leaves the style untouched.
                        cp.ExStyle = cp.ExStyle | 0x200;
                        break;
                }

                return cp;
            }
        }

        public new BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                // Assigning the current value again does nothing, which avoids a needless handle
                // rebuild.
                if (_borderStyle != value)
                {
                    _borderStyle = value;

                    RecreateHandle();
                }
            }
        }

        /// <summary>
        /// Hidden from the designer so the shape list is never serialized into designer code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<PlayerHotSpotShape> Spots
        {
            // Callers get a read-only view, so shapes can only be added through a mouse press or
            // by assigning this property.
            get { return _spots.AsReadOnly(); }
            set
            {
                // The incoming sequence is copied before the Clear. If a caller assigns this
                // control's own Spots view, it still reads the old items rather than an emptied
                // list; null simply leaves the list empty.
                List<PlayerHotSpotShape> items = value?.ToList();
                _spots.Clear();

                if (value != null)
                {
                    _spots.AddRange(items);
                }

                // Raised on every assignment, even when the content is unchanged or null.
                OnSpotsChanged(EventArgs.Empty);
                Invalidate();
            }
        }

        public double DefaultHotSpotWidth
        {
            get { return _defaultHotSpotWidth; }
            // The sign is dropped, so assigning -30 stores 30.
            set { _defaultHotSpotWidth = Math.Abs(value); }
        }

        public double DefaultHotSpotHeight
        {
            get { return _defaultHotSpotHeight; }
            set { _defaultHotSpotHeight = Math.Abs(value); }
        }

        public event EventHandler SpotsChanged;

        protected virtual void OnSpotsChanged(EventArgs e)
        {
            SpotsChanged?.Invoke(this, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            PlayerHotSpotShape newShape = HotSpotUtil.CreateOrFindShape(this._spots,
                                                                   e.X,
                                                                   e.Y,
                                                                   _defaultHotSpotWidth,
                                                                   _defaultHotSpotHeight,
                                                                   this.ClientSize.Width,
                                                                   this.ClientSize.Height,
                                                                   out bool isNew);

            // When the click finds an existing shape, isNew is false and nothing changes, no event
            // is raised and no repaint is requested.
            if (isNew)
            {
                this._spots.Add(newShape);

                OnSpotsChanged(EventArgs.Empty);

                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            if (!this._spots.Any())
            {
                return;
            }

            // Numbering starts at 1 and advances for every shape, including ones not drawn, so
            // each label always matches the shape's list position.
            int index = 1;

            using (StringFormat sf = new StringFormat(StringFormat.GenericDefault) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.None, FormatFlags = StringFormatFlags.NoWrap })
            {
                foreach (PlayerHotSpotShape shape in this._spots)
                {
                    switch (shape)
                    {
                        // Only rectangle shapes are painted; other shape types are skipped but
                        // still take up a number.
                        case PlayerHotSpotRectangle rect: PaintHotSpotRectangle(rect, index, pe.Graphics, sf); break;
                    }

                    index++;
                }
            }
        }

        private void PaintHotSpotRectangle(PlayerHotSpotRectangle spot, int index, Graphics g, StringFormat sf)
        {
            // The bounds come from the current client size on every paint, so the drawn rectangles
            // follow the control's current size.
            spot.GetBounds(this.ClientSize.Width, this.ClientSize.Height, out double left, out double top, out double right, out double bottom);

            RectangleF hotSpotBounds = RectangleF.FromLTRB((float)left, (float)top, (float)right, (float)bottom);

            g.FillRectangle(SystemBrushes.ActiveCaption, hotSpotBounds);
            // The shared StringFormat centres the number in the rectangle on one line without
            // wrapping or trimming.
            g.DrawString(index.ToString(), SystemFonts.CaptionFont, SystemBrushes.ActiveCaptionText, hotSpotBounds, sf);
        }

        internal bool Overlaps(IEnumerable<PlayerHotSpotSequence> hotSpots)
        {
            return Overlaps(_spots, hotSpots);
        }

        /// <summary>
        /// Returns false when there are no shapes or hotSpots is null. Otherwise it returns true if
        /// any other sequence contains these shapes or is contained by them; for example, an empty
        /// shape list gives false even when other sequences exist.
        /// </summary>
        internal static bool Overlaps(IEnumerable<PlayerHotSpotShape> shapes, IEnumerable<PlayerHotSpotSequence> hotSpots)
        {
            return shapes.Any() && hotSpots != null && hotSpots.Any(hs => hs.Contains(shapes) || hs.IsContainedBy(shapes));
        }

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

    }
}
