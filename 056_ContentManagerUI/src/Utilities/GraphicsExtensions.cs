/*
 * Draws and fills rounded rectangles on a GDI+ Graphics surface, with either one radius for all
 * corners or a separate radius for each corner. Each public method rejects a null graphics object,
 * pen or brush, asks a private builder for a closed GraphicsPath, paints it, and disposes the path
 * when the method returns. The builders walk the corners clockwise from top-left. At each corner
 * they place a square whose side is twice the radius and add a quarter arc inside it. GraphicsPath
 * joins consecutive segments with straight lines, so the sides need no code of their own.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ContentManager.UI.Utilities;

public static class GraphicsExtensions
{
    public static void DrawRoundedRectangle(
        this Graphics graphics,
        Pen pen,
        Rectangle bounds,
        int radiusTopLeft,
        int radiusTopRight,
        int radiusBottomRight,
        int radiusBottomLeft)
    {
        if (graphics is null)
        {
            throw new ArgumentNullException(nameof(graphics));
        }

        if (pen is null)
        {
            throw new ArgumentNullException(nameof(pen));
        }

        using var path = CreateRoundedRectangle(
            bounds,
            radiusTopLeft,
            radiusTopRight,
            radiusBottomRight,
            radiusBottomLeft);
        graphics.DrawPath(pen, path);
    }

    public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
    {
        if (graphics is null)
        {
            throw new ArgumentNullException(nameof(graphics));
        }

        if (pen is null)
        {
            throw new ArgumentNullException(nameof(pen));
        }

        using var path = CreateRoundedRectangle(bounds, cornerRadius);
        graphics.DrawPath(pen, path);
    }

    public static void FillRoundedRectangle(
        this Graphics graphics,
        Brush brush,
        Rectangle bounds,
        int radiusTopLeft,
        int radiusTopRight,
        int radiusBottomRight,
        int radiusBottomLeft)
    {
        if (graphics is null)
        {
            throw new ArgumentNullException(nameof(graphics));
        }

        if (brush is null)
        {
            throw new ArgumentNullException(nameof(brush));
        }

        using var path = CreateRoundedRectangle(
            bounds,
            radiusTopLeft,
            radiusTopRight,
            radiusBottomRight,
            radiusBottomLeft);
        graphics.FillPath(brush, path);
    }

    public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
    {
        if (graphics is null)
        {
            throw new ArgumentNullException(nameof(graphics));
        }

        if (brush is null)
        {
            throw new ArgumentNullException(nameof(brush));
        }

        using var path = CreateRoundedRectangle(bounds, cornerRadius);
        graphics.FillPath(brush, path);
    }

    /// <summary>
    /// A zero radius adds a one-point line at the bounds corner, so the outline turns sharply
    /// there. The corner square keeps its previous size when neighbouring radii match, and only the
    /// coordinate that changes is moved. Example: for bounds 0,0,100,50 and radii 10,20,0,5, the
    /// arcs sit in the squares (0,0,20,20) and (60,0,40,40), then a point at (100,50), then an arc
    /// in (0,40,10,10).
    /// </summary>
    private static GraphicsPath CreateRoundedRectangle(
        Rectangle bounds,
        int radiusTopLeft,
        int radiusTopRight,
        int radiusBottomRight,
        int radiusBottomLeft)
    {
        // Shifting left by one doubles the radius, which gives the side of the corner square.
        var diameter = new Size(radiusTopLeft << 1, radiusTopLeft << 1);
        var circle = new Rectangle(bounds.Location, diameter);
        var path = new GraphicsPath();

        if (radiusTopLeft == 0)
        {
            path.AddLine(circle.Location, circle.Location);
        }
        else
        {
            // Sweeps 90 degrees from 180, which is the left-to-top quarter of the circle.
            path.AddArc(circle, 180, 90);
        }

        if (radiusTopRight != radiusTopLeft)
        {
            diameter = new Size(radiusTopRight << 1, radiusTopRight << 1);
            circle.Size = diameter;
        }

        // Aligns the square's right edge with bounds.Right; Y stays at bounds.Top.
        circle.X = bounds.Right - diameter.Width;
        if (radiusTopRight == 0)
        {
            path.AddLine(circle.Location, circle.Location);
        }
        else
        {
            path.AddArc(circle, 270, 90);
        }

        if (radiusTopRight != radiusBottomRight)
        {
            diameter = new Size(radiusBottomRight << 1, radiusBottomRight << 1);
            circle.X = bounds.Right - diameter.Width;
            circle.Size = diameter;
        }

        // Only Y needs setting when the bottom-right radius equals the top-right one, because X is
        // already at the right edge.
        circle.Y = bounds.Bottom - diameter.Height;
        if (radiusBottomRight == 0)
        {
            path.AddLine(circle.Location, circle.Location);
        }
        else
        {
            path.AddArc(circle, 0, 90);
        }

        if (radiusBottomRight != radiusBottomLeft)
        {
            // Here the new size is stored only in circle, so Y is taken from circle.Height and not
            // from diameter.
            circle.Size = new Size(radiusBottomLeft << 1, radiusBottomLeft << 1);
            circle.Y = bounds.Bottom - circle.Height;
        }

        circle.X = bounds.Left;
        if (radiusBottomLeft == 0)
        {
            path.AddLine(circle.Location, circle.Location);
        }
        else
        {
            path.AddArc(circle, 90, 90);
        }

        // Closing the figure draws the left edge from the last corner back to the first.
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// A zero radius gives a plain rectangle. Otherwise the same square moves clockwise through the
    /// four corners. Radii are not limited by the size of the bounds.
    /// </summary>
    private static GraphicsPath CreateRoundedRectangle(Rectangle bounds, int radius)
    {
        var path = new GraphicsPath();
        if (radius == 0)
        {
            path.AddRectangle(bounds);
            return path;
        }

        var diameter = radius * 2;
        var size = new Size(diameter, diameter);
        var circle = new Rectangle(bounds.Location, size);

        path.AddArc(circle, 180, 90);
        circle.X = bounds.Right - diameter;
        path.AddArc(circle, 270, 90);
        circle.Y = bounds.Bottom - diameter;
        path.AddArc(circle, 0, 90);
        circle.X = bounds.Left;
        path.AddArc(circle, 90, 90);
        path.CloseFigure();

        return path;
    }
}
