/*
 * Draws an event-list label frame's background and border into a rectangle with GDI+. Paint
 * chooses an ellipse or a rectangle path from the frame's runtime type. Each path makes a brush
 * and a pen whose alpha is the frame's Opacity scaled by the color's own alpha, and disposes each
 * right after its single draw call.
 */
using System.Drawing;
using ContentManager.DataModel;

namespace ContentManager.UI.LiveData
{
    public static class LabelFramePainter
    {
        public static void Paint(
            EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            // Any other frame type draws nothing. Square frames share the rectangle path and are
            // not made square.
            if (frame is CircleLabelFrame)
            {
                PaintCircle(frame, g, bounds);
            }
            else if (frame is RectangleLabelFrame || frame is SquareLabelFrame)
            {
                PaintRectangle(frame, g, bounds);
            }
        }

        static Brush BackBrush(EventListLabelFrame frame)
        {
            // The alpha uses integer math and truncates: Opacity 128 with alpha 255 gives
            // 128*255/255 = 128. The caller disposes the new brush.
            return new SolidBrush(Color.FromArgb(
                frame.Opacity*frame.BackColor.A/255, frame.BackColor));
        }

        static Pen BorderPen(EventListLabelFrame frame)
        {
            return new Pen(Color.FromArgb(
                frame.Opacity*frame.BorderColor.A/255, frame.BorderColor));
        }

        static void PaintCircle(
            EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            // The shorter side grows to match the longer one, keeping the same center, so the
            // ellipse is a circle: 100x60 at Y 20 becomes 100x100 at Y 0.
            if (bounds.Height < bounds.Width)
            {
                float dif = bounds.Width - bounds.Height;
                bounds.Y -= dif/2.0f;
                bounds.Height += dif;
            }
            else if (bounds.Width < bounds.Height)
            {
                float dif = bounds.Height - bounds.Width;
                bounds.X -= dif/2.0f;
                bounds.Width += dif;
            }

            // The skip test uses the color's own alpha, not the Opacity-scaled value.
            if (frame.BackColor.A > 0)
            {
                using (Brush brush = BackBrush(frame))
                {
                    g.FillEllipse(brush, bounds);
                }
            }

            if (frame.BorderColor.A > 0)
            {
                using (Pen pen = BorderPen(frame))
                {
                    g.DrawEllipse(pen, bounds);
                }
            }
        }

        static void PaintRectangle(
            EventListLabelFrame frame, Graphics g, RectangleF bounds)
        {
            if (frame.BackColor.A > 0)
            {
                using (Brush brush = BackBrush(frame))
                {
                    g.FillRectangle(brush, bounds);
                }
            }

            if (frame.BorderColor.A > 0)
            {
                using (Pen pen = BorderPen(frame))
                {
                    // The rectangle is inset by one so the outline, which covers width + 1 pixels,
                    // stays inside bounds.
                    g.DrawRectangle(
                        pen, bounds.X, bounds.Y, bounds.Width - 1,
                        bounds.Height - 1);
                }
            }
        }
    }
}
