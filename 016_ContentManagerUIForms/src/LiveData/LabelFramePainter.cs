/*
 * Draws the background and border of an event list label frame into a given rectangle. Circle
 * frames are drawn as an ellipse, and rectangle and square frames as a rectangle. Any other frame,
 * including null, draws nothing. The fill and the border are each skipped when their color is
 * fully transparent, and the frame's Opacity scales each color's alpha.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.LiveData
{
    public static class LabelFramePainter
    {
        public static void Paint(EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            if (frame is CircleLabelFrame)
            {
                PaintCircle(frame, g, bounds);
            }
            else if (frame is RectangleLabelFrame || frame is SquareLabelFrame)
            {
                PaintRectangle(frame, g, bounds);
            }
        }

        private static Brush BackBrush(EventListLabelFrame frame)
        {
            // Alpha is Opacity × A / 255 in integer arithmetic: Opacity 128 with A 255 gives 128,
            // and Opacity 255 with A 128 also gives 128. Color.FromArgb throws ArgumentException
            // if the result falls outside 0–255.
            return new SolidBrush(Color.FromArgb(frame.Opacity * frame.BackColor.A / 255, frame.BackColor));
        }

        private static Pen BorderPen(EventListLabelFrame frame)
        {
            return new Pen(Color.FromArgb(frame.Opacity * frame.BorderColor.A / 255, frame.BorderColor));
        }

        private static void PaintCircle(EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            // The shorter side grows to match the longer one, keeping the same centre. For
            // example, 40×20 at Y 0 gives dif 20, Y -10 and height 40, so the circle spans the
            // full width.
            if (bounds.Height < bounds.Width)
            {
                float dif = bounds.Width - bounds.Height;
                bounds.Y -= dif / 2;
                bounds.Height += dif;
            }
            else if (bounds.Width < bounds.Height)
            {
                float dif = bounds.Height - bounds.Width;
                bounds.X -= dif / 2;
                bounds.Width += dif;
            }

            // Brushes and pens are created per call and disposed by the using blocks.
            if (frame.BackColor.A > 0)
            {
                using (Brush backBrush = BackBrush(frame))
                {
                    g.FillEllipse(backBrush, bounds);
                }
            }

            if (frame.BorderColor.A > 0)
            {
                using (Pen borderPen = BorderPen(frame))
                {
                    g.DrawEllipse(borderPen, bounds);
                }
            }
        }

        private static void PaintRectangle(EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            if (frame.BackColor.A > 0)
            {
                using (Brush backBrush = BackBrush(frame))
                {
                    g.FillRectangle(backBrush, bounds);
                }
            }

            if (frame.BorderColor.A > 0)
            {
                using (Pen borderPen = BorderPen(frame))
                {
                    // A 1-pixel pen also covers the far edge's pixel, so shrinking width and
                    // height by 1 keeps the outline inside bounds.
                    g.DrawRectangle(borderPen, bounds.X, bounds.Y,
                        bounds.Width - 1, bounds.Height - 1);
                }
            }
        }
    }
}
