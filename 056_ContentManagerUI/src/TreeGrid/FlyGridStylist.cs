/*
 * Paints only column header backgrounds and the row outline expand/collapse toggle, reports no
 * support for any other part, and gives sort arrows a width of 9.
 */
using ContentManager.UI.Properties;

using NineRays.Windows.Drawing;

using System.Drawing;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridStylist : Stylist
    {
        public override int GetSortArrowWidth()
        {
            return 9;
        }

        public override bool SupportsDrawing(StylistDrawInfo sdi)
        {
            return sdi.Element == Parts.HeaderCell
                || sdi.Element == Parts.RowOutlineButtonToggle;
        }

        public override void Draw(StylistDrawInfo sdi)
        {
            switch (sdi.Element)
            {
                case Parts.HeaderCell:
                    // An ElementState of 0 fills the header with a light grey given by RGB; any
                    // other state uses Gainsboro.
                    using (Brush db = new SolidBrush(sdi.ElementState == 0 
                        ? Color.FromArgb(234, 236, 237) : Color.Gainsboro))
                    {
                        sdi.Graphics.FillRectangle(db, sdi.Rectangle);
                    }
                    break;
                case Parts.RowOutlineButtonToggle:
                    OutlineButtonState state = (OutlineButtonState)sdi.ElementState;
                    // The toggle draws the open image when Expanded and the closed image
                    // otherwise, scaled into the element rectangle.
                    sdi.Graphics.DrawImage(state == OutlineButtonState.Expanded ?
                        Resources.OutlineOpen : Resources.OutlineClosed,
                        sdi.Rectangle);
                    break;
            }
        }
    }
}
