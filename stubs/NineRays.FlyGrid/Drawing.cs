// Stand-in for FlyGrid's stylist (NineRays.Windows.Drawing; no registry serves FlyGrid): the grid asks its stylist
// whether it draws a part and, if so, lets it draw that part; else the grid draws the part itself.
using System.Drawing;
using System.Windows.Forms;

namespace NineRays.Windows.Drawing
{
    /// <summary>The parts of the grid a stylist may draw.</summary>
    public enum Parts
    {
        HeaderCell,
        ColumnHeader,
        RowOutlineButtonToggle,
    }

    /// <summary>The state of a node's outline (expand) button.</summary>
    public enum OutlineButtonState
    {
        Collapsed,
        Expanded,
    }

    /// <summary>What a stylist draws: the part, its state, where, and on what.</summary>
    public class StylistDrawInfo
    {
        public StylistDrawInfo(Control control, Graphics graphics, Parts element, int elementState, Rectangle rectangle)
        {
            Control = control;
            Graphics = graphics;
            Element = element;
            ElementState = elementState;
            Rectangle = rectangle;
        }

        public Control Control { get; }

        public Graphics Graphics { get; }

        public Parts Element { get; }

        /// <summary>The part's state: 0 normal; for an outline button, its OutlineButtonState.</summary>
        public int ElementState { get; }

        public Rectangle Rectangle { get; }
    }

    /// <summary>Draws parts of the grid; the base draws them plainly.</summary>
    public class Stylist
    {
        public virtual int GetSortArrowWidth() => 8;

        public virtual bool SupportsDrawing(StylistDrawInfo sdi) => true;

        public virtual void Draw(StylistDrawInfo sdi)
        {
            switch (sdi.Element)
            {
                case Parts.HeaderCell:
                case Parts.ColumnHeader:
                    using (var brush = new SolidBrush(SystemColors.Control))
                        sdi.Graphics.FillRectangle(brush, sdi.Rectangle);
                    sdi.Graphics.DrawRectangle(SystemPens.ControlDark, sdi.Rectangle);
                    break;
                case Parts.RowOutlineButtonToggle:
                    var r = sdi.Rectangle;
                    sdi.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    int midY = r.Y + r.Height / 2, midX = r.X + r.Width / 2;
                    sdi.Graphics.DrawLine(SystemPens.ControlText, r.X + 2, midY, r.Right - 3, midY);
                    if ((OutlineButtonState)sdi.ElementState == OutlineButtonState.Collapsed)
                        sdi.Graphics.DrawLine(SystemPens.ControlText, midX, r.Y + 2, midX, r.Bottom - 3);
                    break;
            }
        }
    }
}
