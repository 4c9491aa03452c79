/*
 * Geometry and painting helpers shared by the template viewer and its region viewers. They scale
 * template-space sizes and rectangles to the viewer, grow a region rectangle by its border
 * thickness, build rounded or elliptical border paths, and fill a background colour or image.
 * Scaling goes through Math.Round with a MidpointRounding, banker's rounding by default.
 */
using System;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using Graphics = System.Drawing.Graphics;

namespace ContentManager.UI.Templates
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public static class FormatTemplateUtils
    {
        /// <summary>
        /// One rounding mode for viewer size and region bounds, so both round the same way.
        /// </summary>
        public static readonly MidpointRounding ScaleRounding = MidpointRounding.ToEven;

        /// <summary>
        /// Returns null when there is no border. Negative corner radii count as 0, and each radius
        /// is multiplied by ratio, the same factor applied to the thickness.
        /// </summary>
        public static GraphicsPath? CalcRegionBorderPath(FormatTemplateRegionBorder? regionBorder, Rectangle regionBounds, float ratio = 1f)
        {
            if (regionBorder == null)
                return null;

            Rectangle regionBorderRect = CalcRegionBorderRect(regionBorder, regionBounds, ratio);

            if (regionBorder.IsElliptical())
            {
                // Elliptical borders pass the largest float as the corner radius to the same
                // rounded-rectangle helper.
                return UiUtil.RoundedRect(regionBorderRect, float.MaxValue);
            }

            return UiUtil.RoundedRect(regionBorderRect.X, regionBorderRect.Y, regionBorderRect.Width, regionBorderRect.Height,
                    (float)Math.Max(regionBorder.CornerRadiusTopLeft, 0d) * ratio,
                    (float)Math.Max(regionBorder.CornerRadiusTopRight, 0d) * ratio,
                    (float)Math.Max(regionBorder.CornerRadiusBottomLeft, 0d) * ratio,
                    (float)Math.Max(regionBorder.CornerRadiusBottomRight, 0d) * ratio);
        }

        public static Rectangle CalcRegionBorderRect(FormatTemplateRegionBorder? regionBorder, Rectangle regionBounds, float ratio = 1f)
        {
            if (regionBorder == null)
                return Rectangle.Empty;

            // The rectangle grows outward by half the scaled thickness, with the odd pixel going
            // to the top and left. For thickness 5 at ratio 1, left and top move out by 3 and
            // right and bottom by 2; for thickness 4 every side moves by 2.
            int compoundThickness = (int)(regionBorder.Thickness * ratio);
            int radiusCeiling = (int)((compoundThickness / 2f) + 0.5f);
            int radiusFloor = compoundThickness / 2;
            return Rectangle.FromLTRB(regionBounds.Left - radiusCeiling,
                regionBounds.Top - radiusCeiling,
                regionBounds.Right + radiusFloor,
                regionBounds.Bottom + radiusFloor);
        }

        public static void DrawRegionBorder(FormatTemplateRegionBorder? regionBorder, Rectangle regionBounds, Graphics g, Point relativeTo, float ratio = 1f)
        {
            if (regionBorder != null)
            {
                using Pen p = new Pen(regionBorder.Color, regionBorder.Thickness * ratio);
                DrawRegionBorder(regionBorder, p, regionBounds, g, relativeTo, ratio);
            }
        }

        public static void DrawRegionBorder(FormatTemplateRegionBorder? regionBorder, Pen p, Rectangle regionBounds, Graphics g, Point relativeTo, float ratio = 1f)
        {
            // A zero thickness draws nothing.
            if (regionBorder is null || regionBorder.Thickness == 0)
                return;

            if (!regionBorder.IsRectangular())
            {
                using GraphicsPath path = CalcRegionBorderPath(regionBorder, regionBounds, ratio)!;

                using Matrix transform = new Matrix();
                // relativeTo is subtracted so the path, built in viewer coordinates, lands in the
                // coordinate space of g.
                transform.Translate(-relativeTo.X, -relativeTo.Y);

                path.Transform(transform);
                g.DrawPath(p, path);
            }
            else
            {
                Rectangle borderRectangle = CalcRegionBorderRect(regionBorder, regionBounds, ratio);
                borderRectangle.Offset(-relativeTo.X, -relativeTo.Y);
                g.DrawRectangle(p, borderRectangle);
            }
        }

        public static void PaintBackgroundColor(PaintEventArgs e, Color color)
        {
            // Transparent skips the fill and leaves what was painted underneath; otherwise only
            // the clip rectangle is filled.
            if (color != Color.Transparent)
            {
                using (Brush bgbr = new SolidBrush(color))
                {
                    e.Graphics.FillRectangle(bgbr, e.ClipRectangle);
                }
            }
        }

        /// <summary>
        /// Fits templateSize's aspect ratio inside maxSize, starting from trialSize's width or
        /// height; actual size returns the template size unchanged. Based on width with template
        /// 1920×1080 and trial and max 800×600: width 800, height round(800×1080/1920) = 450, which
        /// fits, then width round(450×1920/1080) = 800.
        /// </summary>
        public static Size CorrectSize(Size trialSize, Size maxSize, bool isBasedOnHeight, Size templateSize, bool isActualSize, MidpointRounding scaleRounding = MidpointRounding.ToEven)
        {
            Size scaled;
            if (!isActualSize)
            {
                scaled = new Size();
                if (isBasedOnHeight)
                {
                    scaled.Height = Math.Min(trialSize.Height, maxSize.Height);
                    scaled.Width = (int)Math.Round(scaled.Height * (float)templateSize.Width / templateSize.Height, scaleRounding);
                    // If the derived side overflows, it is clamped and the first side is
                    // recomputed from it, so the result keeps the aspect ratio and fits both
                    // limits up to rounding.
                    if (scaled.Width > maxSize.Width)
                        scaled.Width = maxSize.Width;
                    scaled.Height = (int)Math.Round(scaled.Width * (float)templateSize.Height / templateSize.Width, scaleRounding);
                }
                else
                {
                    scaled.Width = Math.Min(trialSize.Width, maxSize.Width);
                    scaled.Height = (int)Math.Round(scaled.Width * (float)templateSize.Height / templateSize.Width, scaleRounding);
                    if (scaled.Height > maxSize.Height)
                        scaled.Height = maxSize.Height;
                    scaled.Width = (int)Math.Round(scaled.Height * (float)templateSize.Width / templateSize.Height, scaleRounding);
                }
            }
            else
                scaled = templateSize;

            return scaled;
        }

        public static void PaintBackgroundImage(PaintEventArgs e, Image image, Size destSize)
        {
            if (image != null)
            {
                Rectangle bgSrc = new Rectangle(0, 0, image.Width, image.Height);
                Rectangle bgDest = new Rectangle(Point.Empty, destSize);

                // Nothing is drawn when source or destination is empty; otherwise the whole image
                // is stretched to destSize from the origin.
                if (!bgDest.IsEmpty && !bgSrc.IsEmpty)
                    e.Graphics.DrawImage(image, bgDest, bgSrc, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Each edge is scaled on its own, and width and height follow from the rounded edges, so
        /// regions sharing an edge stay flush. With a 960-wide view of a 1920 template, left 100
        /// becomes 50 and right 301 becomes round(150.5) = 150 under ToEven.
        /// </summary>
        public static Rectangle ScaledRectangle(Rectangle rect, bool isActualSize, Size templateViewSize, Size templateSize)
        {
            if (isActualSize)
                return rect;

            int left = ScaledX(rect.Left, isActualSize, templateViewSize.Width, templateSize.Width);
            int right = ScaledX(rect.Right, isActualSize, templateViewSize.Width, templateSize.Width);
            int top = ScaledY(rect.Top, isActualSize, templateViewSize.Height, templateSize.Height);
            int bottom = ScaledY(rect.Bottom, isActualSize, templateViewSize.Height, templateSize.Height);

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static int ScaledX(int x, bool isActualSize, int templateViewWidth, int templateWidth)
        {
            if (!isActualSize)
                x = (int)Math.Round(x * (float)templateViewWidth / templateWidth, ScaleRounding);
            return x;
        }

        private static int ScaledY(int y, bool isActualSize, int templateViewHeight, int templateHeight)
        {
            if (!isActualSize)
                y = (int)Math.Round(y * (float)templateViewHeight / templateHeight, ScaleRounding);
            return y;
        }
    }
}
