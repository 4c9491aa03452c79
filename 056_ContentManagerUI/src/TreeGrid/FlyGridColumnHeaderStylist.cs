/*
 * Stylist that takes over column-header painting. It fills the header rectangle with the grid's
 * header color and draws a one-pixel Gainsboro line along the top and bottom edges. Every other
 * element goes to the base stylist unchanged.
 */
using System.Drawing;
using NineRays.Windows.Drawing;
using NineRays.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    class FlyGridColumnHeaderStylist : FlyGridStylist
    {
        public override void Draw(StylistDrawInfo sdi)
        {
            if (sdi.Element == Parts.ColumnHeader)
            {
                using (Brush backBrush = new SolidBrush(((FlyGrid) sdi.Control).Columns.HeadersColor))
                {
                    sdi.Graphics.FillRectangle(backBrush, sdi.Rectangle);

                    using (Brush barBrush = new SolidBrush(Color.Gainsboro))
                    {
                        sdi.Graphics.FillRectangle(barBrush,
                            new Rectangle(
                                sdi.Rectangle.Left,
                                sdi.Rectangle.Top,
                                sdi.Rectangle.Width,
                                1));

                        // Bottom - 1 is used because Rectangle.Bottom is exclusive. For example,
                        // Top 0 and Height 20 give Bottom 20, so the line lands on row 19, the
                        // last row inside.
                        sdi.Graphics.FillRectangle(barBrush,
                            new Rectangle(
                                sdi.Rectangle.Left,
                                sdi.Rectangle.Bottom - 1,
                                sdi.Rectangle.Width,
                                1));
                    }
                }
            }
            else
            {
                base.Draw(sdi);
            }
        }
    }
}
