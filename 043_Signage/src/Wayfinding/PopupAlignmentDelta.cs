using System;
using ZalvaTro.Base;

namespace Signage.Wayfinding
{
    /// <summary>
    /// A class to place popup panel content, so that it is aligned with Left, Center or Right with respect to X.
    /// and Top, Center or Bottom with respect to Y.  This class makes the assumption that this refers to the
    /// location of the popup surface rectangle on screen. This assumption recognizes that this class will likely
    /// be used for popups that follow either the crosshair or the pin.
    /// 
    /// This class also supports an additional X and Y offsets, in order to provide a minimal distance between the
    /// popup and the point it points at.
    /// 
    /// Lastly, you can specify the container size, to enable/support Center and Middle alignment.
    /// </summary>
    public partial class PopupAlignmentDelta
    {
        private readonly PopupAlignment _alignment;
        private readonly SizeD _containerSize;
        private PointD _location;
        private PointD _offset = new PointD(0, 0);

        public PopupAlignmentDelta(PopupAlignment alignment, SizeD containerSize)
        {
            _alignment = alignment;
            _containerSize = containerSize;
        }

        public PointD Offset
        {
            get { return _offset; }
            // Offsets are stored as magnitudes; the alignment decides direction, so a negative
            // offset cannot pull the popup over its point.
            set { _offset = new PointD(Math.Abs(value.X), Math.Abs(value.Y)); }
        }

        /// <summary>
        /// The popup size must be set before Value is called, or the centering and left/top
        /// placement use zero size.
        /// </summary>
        public SizeD PopupSize { get; set; } = new SizeD(0, 0);

        /// <summary>
        /// Returns the popup's top-left delta from the point. Location is recorded for the Best
        /// placement; the fixed alignments ignore it.
        /// </summary>
        public PointD Value(PointD location)
        {
            _location = location;
            return new PointD(X, Y);
        }

        private double X
        {
            get
            {
                switch (_alignment)
                {
                    case PopupAlignment.TopLeft:
                    case PopupAlignment.Left:
                    case PopupAlignment.BottomLeft:
                        return XLeft;

                    case PopupAlignment.Top:
                    case PopupAlignment.Center:
                    case PopupAlignment.Bottom:
                        return XCenter;

                    case PopupAlignment.TopRight:
                    case PopupAlignment.Right:
                    case PopupAlignment.BottomRight:
                        return XRight;
                }

                return XBest;
            }
        }

        // X possibilities:
        // Left

        private double XLeft
        {
            // Places the popup fully left of the point plus the gap; e.g. width 200 and offset 10
            // give -210.
            get { return -(PopupSize.Width + Offset.X); }
        }

        // Center / Middle

        private double XCenter
        {
            // The offset does not apply when centering; e.g. width 200 gives -100.
            get { return (-PopupSize.Width / 2); }
        }

        // Right

        private double XRight
        {
            get { return Offset.X; }
        }

        private double Y
        {
            get
            {
                switch (_alignment)
                {
                    case PopupAlignment.TopLeft:
                    case PopupAlignment.Top:
                    case PopupAlignment.TopRight:
                        return YTop;

                    case PopupAlignment.Left:
                    case PopupAlignment.Center:
                    case PopupAlignment.Right:
                        return YCenter;

                    case PopupAlignment.BottomLeft:
                    case PopupAlignment.Bottom:
                    case PopupAlignment.BottomRight:
                        return YBottom;
                }

                return YBest;
            }
        }

        // Y possibilities:
        // Top

        private double YTop
        {
            // Places the popup fully above the point; e.g. height 80 and offset 5 give -85.
            get { return -(PopupSize.Height + Offset.Y); }
        }

        // Middle / Center

        private double YCenter
        {
            get { return (-PopupSize.Height / 2); }
        }

        // Bottom

        private double YBottom
        {
            get { return Offset.Y; }
        }
    }
}
