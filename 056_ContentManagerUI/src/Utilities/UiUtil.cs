/*
 * Static helpers for the WinForms UI: alignment conversion, drag-and-drop of images and
 * attachments, form placement, point text parsing, GDI+ drawing primitives, image scaling, SVG
 * loading, a color picker and a credential sync. On a drag, DragEnterEventForImage sets the drop
 * effect from the file name alone, FileFromOutlookAttachment writes an attachment's bytes to the
 * temp folder, and DragDropContentFile moves an attachment file into the user data folder. The
 * drawing helpers build on each other: DrawFocusPath uses GetFocusPen and InvertColor, and
 * FillArrowHead uses ArrowHeadPoints, ArrowHeadLength and Distance. Apart from the color-dialog
 * flag, nothing keeps state between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Controls;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Wpf.Dialogs;
using ContentManager.UI.Wpf.Preview;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts.PlayerViews;
using ImageMagick;
using Signage.Playlists;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;
using DialogResult = System.Windows.Forms.DialogResult;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace ContentManager.UI.Utilities
{
    public static class UiUtil
    {
        public static readonly Color StaleColor = Color.Moccasin;
        public static readonly Color ErrorColor = Color.LightSalmon;
        public static readonly Color CautionColor = Color.Yellow;
        public static readonly Color OkColor = Color.PaleGreen;

        public static readonly Color ErrorTextColor = Color.Red;
        public static readonly Color OkTextColor = Color.Green;
        public static readonly Color InProcessTextColor = Color.Blue;

        /// <summary>
        /// Clipboard format names checked on drags. The group descriptor holds the attachment's
        /// file name, and the contents format holds its bytes.
        /// </summary>
        private const string DataFormatFileGroupDescriptor = "FileGroupDescriptor";
        private const string DataFormatFileContents = "FileContents";

        /// <summary>
        /// Resolved against the current working directory on every read, so the result changes if
        /// the process changes directory.
        /// </summary>
        public static string DefaultContentPath => Path.Combine(Directory.GetCurrentDirectory(), "content");

        /// <summary>
        /// Keeps only the horizontal part of the alignment, so BottomRight and TopRight both give
        /// Right. Any value not listed falls back to Left.
        /// </summary>
        public static HorizontalAlignment HorizontalAlignmentFromContentAlignment(ContentAlignment align)
        {
            switch (align)
            {
                case ContentAlignment.BottomCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.TopCenter:
                    return HorizontalAlignment.Center;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.TopLeft:
                    return HorizontalAlignment.Left;

                case ContentAlignment.BottomRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.TopRight:
                    return HorizontalAlignment.Right;

                default:
                    return HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Always returns a Middle-row value, so a round trip loses the vertical part: TopRight
        /// becomes Right and then MiddleRight.
        /// </summary>
        public static ContentAlignment ContentAlignmentFromHorizontalAlignment(HorizontalAlignment align)
        {
            switch (align)
            {
                case HorizontalAlignment.Center:
                    return ContentAlignment.MiddleCenter;

                case HorizontalAlignment.Right:
                    return ContentAlignment.MiddleRight;

                default:
                    return ContentAlignment.MiddleLeft;
            }
        }

        /// <summary>
        /// DragEnter handler that accepts only a single image. A file drop counts only if it has
        /// exactly one path; otherwise an attachment drag supplies the name. The extension must map
        /// to ImageContent to get Copy; anything else gets None.
        /// </summary>
        public static void DragEnterEventForImage(object sender, DragEventArgs e)
        {
            string fileName;

            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
            {
                // A multi-file drop, or a payload that is not a string array, leaves the name
                // null, so the drop is refused.
                if (e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop) is string[] strings && strings.Length == 1)
                {
                    fileName = strings[0];
                }
                else
                {
                    fileName = null;
                }
            }
            else
            {
                if (IsOutlookAttachment(e))
                {
                    fileName = FileNameFromOutlookAttachment(e);
                }
                else
                {
                    fileName = null;
                }
            }

            if (String.IsNullOrEmpty(fileName))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only the extension is checked here and the file itself is not opened, so an
            // attachment's bytes are not read during DragEnter.
            Type kind = ContentDescriptor.TypeFromFileExtension(Path.GetExtension(fileName));
            if (kind == typeof (ImageContent))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }


        /// <summary>
        /// Detected only by the presence of the descriptor format, whatever application started the
        /// drag.
        /// </summary>
        public static bool IsOutlookAttachment(DragEventArgs e)
        {
            return e.Data.GetDataPresent(DataFormatFileGroupDescriptor);
        }


        /// <summary>
        /// Reads the first 512 bytes of the descriptor. Starting at a fixed offset, it turns each
        /// byte into a char until it reaches a zero byte, so the name is read as one byte per
        /// character.
        /// </summary>
        public static string FileNameFromOutlookAttachment(DragEventArgs e)
        {
            StringBuilder builder = new StringBuilder();

            Stream stream = (Stream) e.Data.GetData(DataFormatFileGroupDescriptor);
            try
            {
                byte[] buffer = new byte[512];
                stream.Read(buffer, 0, buffer.Length);
                for (int offset = 76; buffer[offset] != 0; offset++)
                {
                    builder.Append(Convert.ToChar(buffer[offset]));
                }
            }
            finally
            {
                // Closed in finally so the payload stream is released even if the read or the loop
                // throws.
                stream.Close();
            }

            return builder.ToString();
        }


        /// <summary>
        /// Saves the attachment's bytes to the temp folder under its own file name and returns that
        /// path. Path.GetFileName drops any directory part of the name, and FileMode.Create
        /// overwrites a temp file of the same name.
        /// </summary>
        public static string FileFromOutlookAttachment(DragEventArgs e)
        {
            string fileName = Path.GetFileName(FileNameFromOutlookAttachment(e));
            string filePath = Path.Combine(Path.GetTempPath(), fileName);

            MemoryStream stream = (MemoryStream) e.Data.GetData(DataFormatFileContents, true);
            try
            {
                // Rewinds first so the copy starts at the beginning even if the stream was read
                // before.
                stream.Position = 0;

                const int bufSize = 64 * 1024;
                using (FileStream tmpFile = new FileStream(filePath, FileMode.Create))
                {
                    byte[] buffer = new byte[bufSize];

                    // Copies in 64 KB chunks until Read returns 0, each time writing only the
                    // number of bytes actually read.
                    while (true)
                    {
                        int length = stream.Read(buffer, 0, buffer.Length);
                        if (length == 0)
                        {
                            break;
                        }
                        else
                        {
                            tmpFile.Write(buffer, 0, length);
                        }
                    }

                    tmpFile.Close();
                }
            }
            finally
            {
                stream.Close();
            }

            return filePath;
        }


        /// <summary>
        /// For an attachment, moves the file into the user data folder under its own name and
        /// returns the new path. If a file with that name is already there, it returns null and
        /// leaves the source where it is. Other drops are used in place.
        /// </summary>
        public static void DragDropContentFile(DroppedFile df, out string contentPath)
        {
            if (df.IsOutlookAttachment)
            {
                // copy the file into user data folder and return its path
                String fileName = Path.GetFileName(df.Path);

                contentPath = Path.Combine(Paths.UserAppDataPath, fileName);
                if (File.Exists(contentPath))
                {
                    contentPath = null;
                    return;
                }
                else
                {
                    // This is a move, not a copy, so df.Path no longer exists after this call.
                    File.Move(df.Path, contentPath);
                }
            }
            else
            {
                // no copy. 
                contentPath = df.Path;
            }
        }
        
        private static bool _useWpfColorDialog = false;

        public static bool UseWpfColorDialog
        {
            get => _useWpfColorDialog;
            set { _useWpfColorDialog = value; }
        }

        public static void CenterNonModalForm(Form form, Form ownerForm)
        {
            CommonUiUtil.CenterNonModalForm(form, ownerForm);
        }

        /// <summary>
        /// Adds a new image-list entry keyed baseImageKey + targetImageKeySuffix; for example,
        /// "doc" + "-locked" gives "doc-locked". The entry is a copy of the base image with the
        /// overlay drawn unscaled at its top-left corner, so the base entry itself is not changed.
        /// </summary>
        public static void AddOverlayImageToImageList(
            string baseImageKey,
            string targetImageKeySuffix,
            Bitmap overlayImage,
            ImageList imageList)
        {
            string targetImageKey = baseImageKey + targetImageKeySuffix;

            using (Bitmap image = new Bitmap(imageList.Images[baseImageKey]))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.DrawImageUnscaled(overlayImage, 0, 0);
                    imageList.Images.Add(targetImageKey, image);
                }
            }
        }

        /// <summary>
        /// Draws the path with a one-pixel checkered pen from GetFocusPen. The parity of the last
        /// point's truncated X + Y decides which diagonal of the checker gets which color; for
        /// example, (3,4) sums to 7, which is odd. A negative odd sum gives -1 under C#'s %
        /// operator, so it counts as even.
        /// </summary>
        public static void DrawFocusPath(Graphics graphics, GraphicsPath path, Color backColor)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            PointF last = path.GetLastPoint();
            using (Pen pen = GetFocusPen(backColor, ((int) last.X + (int) last.Y)%2 == 1))
            {
                graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Picks two colors and bakes them into a 2x2 checker texture. By default they are
        /// transparent and black. On a background with brightness at most 0.5 they become black and
        /// the inverted background, and on Color.Transparent they become white and black.
        /// Color.Transparent is white with zero alpha, so its brightness is 1 and it fails the
        /// first test, reaching the second.
        /// </summary>
        private static Pen GetFocusPen(Color backColor, bool odds)
        {
            Color color1 = Color.Transparent;
            Color color2 = Color.Black;
            
            if (backColor.GetBrightness() <= .5)
            {
                color1 = color2;
                color2 = InvertColor(backColor);
            }
            else if (backColor == Color.Transparent)
            {
                color1 = Color.White;
            }
            
            using (Bitmap bitmap = new Bitmap(2, 2))
            {
                if (odds)
                {
                    bitmap.SetPixel(1, 0, color2);
                    bitmap.SetPixel(0, 1, color2);
                    bitmap.SetPixel(0, 0, color1);
                    bitmap.SetPixel(1, 1, color1);
                }
                else
                {
                    bitmap.SetPixel(1, 0, color1);
                    bitmap.SetPixel(0, 1, color1);
                    bitmap.SetPixel(0, 0, color2);
                    bitmap.SetPixel(1, 1, color2);
                }

                using (TextureBrush brush = new TextureBrush(bitmap))
                {
                    return new Pen(brush, 1);
                }
            }
        }

        /// <summary>
        /// Inverts each color channel with bitwise NOT and keeps alpha; for example, (A 255, R 10,
        /// G 20, B 30) becomes (255, 245, 235, 225).
        /// </summary>
        private static Color InvertColor(Color color)
        {
            return Color.FromArgb(color.A, (byte) ~color.R, (byte) ~color.G, (byte) ~color.B);
        }

        /// <summary>
        /// Returns a player service whose synchronizer is bound to the given control, paired with
        /// the preview performer factory.
        /// </summary>
        public static PlaylistPlayerService CreatePlaylistPlayerServiceForms(Control control)
        {
            return new PlaylistPlayerService(
                new FormsPlayerSynchronizer(control),
                PreviewUtil.CreatePerformerFactory());
        }
        
        public static void CenterFormInParent(Form f, Form parent)
        {
            ContentManager.UI.Forms.UiUtil.CenterFormInParent(f, parent);
        }

        /// <summary>
        /// Applies saved bounds only when both width and height are positive; otherwise Windows
        /// chooses the bounds. The bounds are pushed back inside the working area on a single
        /// screen, or the virtual screen when there are several. Right and bottom are fixed first,
        /// then left and top are clamped to 0, so a form larger than the area is pinned at 0.
        /// </summary>
        public static void RestoreFormBounds(Form f, Rectangle b)
        {
            if ((b.Width > 0) && (b.Height > 0))
            {
                f.StartPosition = FormStartPosition.Manual;

                Rectangle area = Screen.AllScreens.Length == 1 ? SystemInformation.WorkingArea : SystemInformation.VirtualScreen;
                // For example, with area right 1920, X 1800 and width 400, the right edge is 2200,
                // which exceeds 1920, so X becomes 1520.
                if (b.Right > area.Right)
                {
                    b.X = area.Right - b.Width;
                }

                if (b.Left < 0)
                {
                    b.X = 0;
                }

                if (b.Bottom > area.Bottom)
                {
                    b.Y = area.Bottom - b.Height;
                }

                if (b.Top < 0)
                {
                    b.Y = 0;
                }

                f.Bounds = b;
            }
            else
            {
                f.StartPosition = FormStartPosition.WindowsDefaultBounds;
            }
        }

        /// <summary>
        /// KeyPress handler that marks a key as handled, which suppresses it, unless the key is a
        /// digit or in RealOnlyTextBoxAllowedChars. It judges each key alone, so repeated signs or
        /// separators still get through and the text must still be parsed afterward.
        /// </summary>
        public static void RealOnlyTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && !RealOnlyTextBoxAllowedChars.Contains(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Invariant-culture "X,Y" text; for example, Point(3, -4) gives "3,-4".
        /// </summary>
        public static string PointToText(Point p) => p.X.ToString(I18n.InvariantCulture) + "," + p.Y.ToString(I18n.InvariantCulture);

        /// <summary>
        /// Succeeds only when the text splits into exactly two parts that both parse as ints. x and
        /// y start at -1, so a wrong part count leaves both at -1. The &amp;&amp; chain stops at
        /// the first failing parse.
        /// </summary>
        public static bool Try2DText(string s, IFormatProvider numberFormat, out int x, out int y,
            params char[] separator)
        {
            x = -1;
            y = -1;

            var strings = s.Split(separator);
            return (strings.Length == 2) &&
                   I18n.TryParseInt(strings[0], numberFormat, out x) &&
                   I18n.TryParseInt(strings[1], numberFormat, out y);
        }

        public static Point PointFromText(string text, IFormatProvider numberFormat)
        {
            // The success flag is ignored, so text with the wrong number of parts yields Point(-1,
            // -1).
            Try2DText(text, numberFormat, out var x, out var y, ContentManager.Util.Forms.PointSeparators);
            return new Point(x, y);
        }

        /// <summary>
        /// Allowed besides digits: a few control characters, backspace, minus, point and comma, so
        /// either decimal separator can be typed.
        /// </summary>
        private static readonly char[] RealOnlyTextBoxAllowedChars
            = new char[] {'\u0003', '\b', '\u0016', '\u0018', '-', '.', ','};

        /// <summary>
        /// Fakes an outline by drawing the text four times in outlineBrush, shifted one pixel up,
        /// down, left and right, then once in foreBrush at the original spot. rect is a struct
        /// parameter, so the caller's rectangle is unchanged.
        /// </summary>
        public static void DrawOutlineString(string s, Graphics g, Brush outlineBrush, Brush foreBrush,
            Font font, RectangleF rect, StringFormat format)
        {
            rect.Offset(0, -1);
            g.DrawString(s, font, outlineBrush, rect, format);
            rect.Offset(0, 2);
            g.DrawString(s, font, outlineBrush, rect, format);
            // The offsets add up: (0,-1), then +(0,2) reaches (0,1), +(-1,-1) reaches (-1,0),
            // +(2,0) reaches (1,0), and +(-1,0) returns to (0,0).
            rect.Offset(-1, -1);
            g.DrawString(s, font, outlineBrush, rect, format);
            rect.Offset(2, 0);
            g.DrawString(s, font, outlineBrush, rect, format);
            rect.Offset(-1, 0);
            g.DrawString(s, font, foreBrush, rect, format);
        }

        /// <summary>
        /// Unlike InvertColor, this drops alpha, because Color.FromArgb with three arguments makes
        /// the result fully opaque.
        /// </summary>
        public static Color InverseColor(Color c) => Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);

        /// <summary>
        /// Builds a closed path for a rectangle with a separate radius for each corner. Corner
        /// points are first placed relative to (0,0), and any side whose two radii overlap is
        /// shared out in proportion to those radii. Then every point is shifted by (x, y) and the
        /// points are joined by four lines and up to four quarter arcs.
        /// </summary>
        public static GraphicsPath RoundedRect(
            float x,
            float y,
            float width,
            float height,
            float radiusTopLeft,
            float radiusTopRight,
            float radiusBottomLeft,
            float radiusBottomRight)
        {
            PointF topLeftPoint1 = new PointF(radiusTopLeft, 0);
            PointF topRightPoint1 = new PointF(width - radiusTopRight, 0);
            PointF topRightPoint2 = new PointF(width, radiusTopRight);
            PointF bottomRightPoint1 = new PointF(width, height - radiusBottomRight);
            PointF bottomRightPoint2 = new PointF(width - radiusBottomRight, height);
            PointF bottomLeftPoint1 = new PointF(radiusBottomLeft, height);
            PointF bottomLeftPoint2 = new PointF(0, height - radiusBottomLeft);
            PointF topLeftPoint2 = new PointF(0, radiusTopLeft);

            // For example, with width 100, top-left 80 and top-right 40, 80 > 60, so r = 120 and
            // both points move to 80/120 × 100 ≈ 66.7.
            if (topLeftPoint1.X > topRightPoint1.X)
            {
                // user borders overlapping - equalize them
                float r = radiusTopLeft + radiusTopRight;
                float w = (radiusTopLeft/r)*width;
                // If the sum is infinite and the ratio comes out as zero, the split falls back to
                // the middle of the side.
                if ((w == 0) && float.IsInfinity(r))
                {
                    w = width*.5f;
                }
                topLeftPoint1.X = topRightPoint1.X = w;
            }

            if (topRightPoint2.Y > bottomRightPoint1.Y)
            {
                // user borders overlapping - equalize them
                float r = radiusTopRight + radiusBottomRight;
                float h = (radiusTopRight/r)*height;
                if ((h == 0) && float.IsInfinity(r))
                {
                    h = height*.5f;
                }
                topRightPoint2.Y = bottomRightPoint1.Y = h;
            }

            // Same proportional split as the top side, applied to the bottom edge; the right and
            // left sides are split along the height instead.
            if (bottomRightPoint2.X < bottomLeftPoint1.X)
            {
                // user borders overlapping - equalize them
                float r = radiusBottomLeft + radiusBottomRight;
                float w = (radiusBottomLeft/r)*width;
                if ((w == 0) && float.IsInfinity(r))
                {
                    w = width*.5f;
                }
                bottomRightPoint2.X = bottomLeftPoint1.X = w;
            }

            if (bottomLeftPoint2.Y < topLeftPoint2.Y)
            {
                // user borders overlapping - equalize them
                float r = radiusTopLeft + radiusBottomLeft;
                float h = (radiusTopLeft/r)*height;
                if ((h == 0) && float.IsInfinity(r))
                {
                    h = height*.5f;
                }
                bottomLeftPoint2.Y = topLeftPoint2.Y = h;
            }

            // The offset is applied after clamping, so the proportional split works on the
            // rectangle's own width and height.
            SizeF sizeOffset = new SizeF(x, y);
            topLeftPoint1 += sizeOffset;
            topRightPoint1 += sizeOffset;
            topRightPoint2 += sizeOffset;
            bottomRightPoint1 += sizeOffset;
            bottomRightPoint2 += sizeOffset;
            bottomLeftPoint1 += sizeOffset;
            bottomLeftPoint2 += sizeOffset;
            topLeftPoint2 += sizeOffset;

            GraphicsPath path = new GraphicsPath();
            path.AddLine(topLeftPoint1, topRightPoint1);
            float x1 = x + width;
            float y1 = y + height;
            float w1 = x1 - topRightPoint1.X;
            float h1 = topRightPoint2.Y - y;
            // An arc is skipped when both its extents are at most 1e-6, so a zero radius gives a
            // square corner. Each arc's bounding box is twice the corner size. Start angles 270,
            // 0, 90 and 180, each with a 90-degree sweep, go clockwise from the top-right corner.
            if ((w1 > 1e-6f) || (h1 > 1e-6f))
            {
                path.AddArc(topRightPoint1.X - w1, topRightPoint1.Y, w1*2, h1*2, 270, 90);
            }

            path.AddLine(topRightPoint2, bottomRightPoint1);
            w1 = x1 - bottomRightPoint2.X;
            h1 = y1 - bottomRightPoint1.Y;
            if ((w1 > 1e-6f) || (h1 > 1e-6f))
            {
                path.AddArc(bottomRightPoint2.X - w1, bottomRightPoint1.Y - h1, w1*2, h1*2, 0, 90);
            }

            path.AddLine(bottomRightPoint2, bottomLeftPoint1);
            w1 = bottomLeftPoint1.X - x;
            h1 = y + height - bottomLeftPoint2.Y;
            if ((w1 > 1e-6f) || (h1 > 1e-6f))
            {
                path.AddArc(bottomLeftPoint2.X, bottomLeftPoint2.Y - h1, w1*2, h1*2, 90, 90);
            }

            path.AddLine(bottomLeftPoint2, topLeftPoint2);
            w1 = topLeftPoint1.X - x;
            h1 = topLeftPoint2.Y - y;
            if ((w1 > 1e-6f) || (h1 > 1e-6f))
            {
                path.AddArc(topLeftPoint2.X, topLeftPoint1.Y, w1*2, h1*2, 180, 90);
            }

            path.CloseFigure();
            return path;
        }

        public static GraphicsPath RoundedRect(RectangleF rect, float radius) =>
            RoundedRect(rect.X, rect.Y, rect.Width, rect.Height, radius, radius, radius, radius);

        /// <summary>
        /// Returns the three vertices of a triangular arrowhead centered on the point at fraction
        /// along of the segment and pointing toward pTo. The half-width is thickness/2 and the
        /// length is offset = (thickness/2)/tan(theta/2). For example, theta π/2 and thickness 10
        /// give offset 5 and local points (-2.5,5), (2.5,0), (-2.5,-5) before the transform.
        /// </summary>
        private static PointF[] ArrowHeadPoints(Point pFrom, Point pTo, double along, double theta, double thickness)
        {
            if (theta <= 0 || theta >= Math.PI)
            {
                throw new ArgumentException("Arrow angle must be between zero and pi radians.",
                    nameof(theta));
            }

            if (along < 0 || along > 1)
            {
                throw new ArgumentException("Arrow parameter must be from zero to one.",
                    nameof(along));
            }

            double half_theta = theta/2.0f;
            double half_thickness = thickness/2.0f;
            double offset = half_thickness/Math.Tan(half_theta);

            PointF[] points =
            {
                new PointF((float) (-offset*0.5), (float) (half_thickness)), new PointF(-(float) (-offset*0.5), 0),
                new PointF((float) (-offset*0.5), (float) (-half_thickness))
            };

            using (Matrix matrix = new Matrix())
            {
                // Matrix calls prepend by default, so each point is first rotated to the segment's
                // angle and then translated onto the segment.
                matrix.Translate((float) (pFrom.X + (along*(pTo.X - pFrom.X))),
                    (float) (pFrom.Y + (along*(pTo.Y - pFrom.Y))));

                double theta1 = Math.Atan2(pTo.Y - pFrom.Y, pTo.X - pFrom.X);
                matrix.Rotate((float) (theta1*180/Math.PI));

                matrix.TransformPoints(points);
            }

            return points;
        }

        /// <summary>
        /// Distance from the midpoint of the base to the tip, which equals offset in
        /// ArrowHeadPoints.
        /// </summary>
        private static float ArrowHeadLength(PointF[] pts)
        {
            return Distance(new PointF((pts[0].X + pts[2].X)/2.0f, (pts[0].Y + pts[2].Y)/2.0f), pts[1]);
        }

        /// <summary>
        /// Euclidean distance; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        public static float Distance(PointF p1, PointF p2)
        {
            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;
            return (float) Math.Sqrt(dx*dx + dy*dy);
        }

        /// <summary>
        /// Fills the arrowhead only when its length is at most threshold times the segment length,
        /// so heads are left out on short segments. For example, a 100-pixel segment with threshold
        /// 0.1 allows heads up to 10 pixels long. An invalid along, theta or threshold throws
        /// ArgumentException.
        /// </summary>
        public static void FillArrowHead(Graphics g, Brush b, Point pFrom, Point pTo, double along, double theta,
            double
                thickness, double threshold)
        {
            if (threshold < 0 || threshold > 1)
            {
                throw new ArgumentException(
                    "Arrow threshold must be from zero to one.",
                    nameof(threshold));
            }

            PointF[] pts = ArrowHeadPoints(pFrom, pTo, along, theta, thickness);

            double max_length = threshold*Distance(pFrom, pTo);

            if (ArrowHeadLength(pts) <= max_length)
            {
                g.FillPolygon(b, pts);
            }
        }

        /// <summary>
        /// The circle and square helpers each take a center and radius and draw in the 2r box
        /// around the center; for example, center (10,10) and radius 3 give the box (7,7,6,6).
        /// </summary>
        public static void DrawCircle(this Graphics g, Pen pen, Point location, int radius)
        {
            int radius2 = radius + radius;
            g.DrawEllipse(pen, location.X - radius, location.Y - radius, radius2, radius2);
        }

        public static void DrawCircle(this Graphics g, Pen pen, PointF location, float radius)
        {
            float radius2 = radius + radius;
            g.DrawEllipse(pen, location.X - radius, location.Y - radius, radius2, radius2);
        }

        /// <summary>
        /// Draws two diagonals across the same 2r box, crossing at location.
        /// </summary>
        public static void DrawX(Graphics g, Pen pen, PointF location, float radius)
        {
            g.DrawLine(pen, location.X - radius, location.Y - radius, location.X + radius, location.Y + radius);
            g.DrawLine(pen, location.X + radius, location.Y - radius, location.X - radius, location.Y + radius);
        }

        public static void FillCircle(this Graphics g, Brush brush, Point location, int radius)
        {
            int radius2 = radius + radius;
            g.FillEllipse(brush, location.X - radius, location.Y - radius, radius2, radius2);
        }

        public static void FillCircle(this Graphics g, Brush brush, PointF location, float radius)
        {
            float radius2 = radius + radius;
            g.FillEllipse(brush, location.X - radius, location.Y - radius, radius2, radius2);
        }

        public static void DrawSquare(this Graphics g, Pen pen, PointF location, float radius)
        {
            float radius2 = radius + radius;
            g.DrawRectangle(pen, location.X - radius, location.Y - radius, radius2, radius2);
        }

        public static void FillSquare(this Graphics g, Brush brush, PointF location, float radius)
        {
            float radius2 = radius + radius;
            g.FillRectangle(brush, location.X - radius, location.Y - radius, radius2, radius2);
        }

        public static Point PointIToGdiPoint(this PointI pointI)
        {
            return new Point(pointI.X, pointI.Y);
        }

        /// <summary>
        /// SVG input, as detected by Paths.IsSvg, is rasterized through CreateSvgImage; anything
        /// else goes to Image.FromStream.
        /// </summary>
        public static Image ImageFromStream(this Stream stream) => 
            Paths.IsSvg(stream) ? CreateSvgImage(stream) : Image.FromStream(stream);

        /// <summary>
        /// Scales the image into a new bitmap that keeps the source's DPI. SourceCopy writes pixels
        /// instead of blending them with the empty target. TileFlipXY makes sampling past the
        /// source edges mirror the image, which keeps the border pixels from fading into
        /// transparency. The caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel,
                        wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Redraws the image at the given size and the source DPI into a 32-bit premultiplied-alpha
        /// bitmap, which GDI+ draws faster than plain ARGB.
        /// </summary>
        public static Bitmap OptimizedImageUsingDrawImage(Image originalImage, int width, int height)
        {
            Bitmap optimizedImage = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

            optimizedImage.SetResolution(originalImage.HorizontalResolution, originalImage.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(optimizedImage))
            {
                SetHighQualityRendering(graphics);

                graphics.DrawImage(originalImage, 0, 0, width, height);
            }

            return optimizedImage;
        }

        public static void SetHighQualityRendering(this Graphics g)
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        }

        /// <summary>
        /// Opens the color picker starting from selectedColor, or red if that is empty, and sets
        /// the title only when it is non-empty. Custom colors are loaded from settings and written
        /// back only on OK; cancel or a null result returns null.
        /// </summary>
        public static Color? ShowColorDialog(Control owner, Color selectedColor, IUserSettings settings, string title = "")
        {
            var dial = new ColorPickerDialog
                {
                    SelectedColorGdi = !selectedColor.IsEmpty ? selectedColor : Color.Red
                };
            if (!String.IsNullOrEmpty(title))
            {
                dial.Title = title;
            }

            dial.CustomColors = settings.CustomColors46;
            bool? show = dial.ShowFromWinForms(owner);
            if (show.HasValue && show.Value)
            {
                settings.CustomColors46 = dial.CustomColors;
                return dial.SelectedColorGdi;
            }

            return null;
        }

        /// <summary>
        /// When dataHelper.User is set and a stored user with the same UniqueId has a different
        /// Hash, copies Hash, Salt and PasswordHash onto the stored object. If there is no stored
        /// match or the Hash is equal, nothing changes.
        /// </summary>
        public static void ApplyUserCredentials(IDataLookupHelper dataHelper)
        {
            if (dataHelper.User != null)
            {
                User user = dataHelper.User;
                User dbUser = dataHelper.FindUser(user.UniqueId);

                if ((dbUser != null) && (user.Hash != dbUser.Hash))
                {
                    dbUser.Hash = user.Hash;
                    dbUser.Salt = user.Salt;
                    dbUser.PasswordHash = user.PasswordHash;
                }
            }
        }
        
        /// <summary>
        /// Creates a new settings factory on each call and returns the cloud URL from its auth
        /// settings.
        /// </summary>
        public static string GetZalvatroCloudUrl()
        {
            var cfgService = new Settings.CmSettingsFactory();
            var author = cfgService.CreateCloudAuthSettings();
            return author.ZalvatroCloudUrl;
        }

        private static Image CreateSvgImage(Stream stream)
        {
            // The MemoryStream is left open because a GDI+ Bitmap created from a stream needs that
            // stream for the bitmap's lifetime.
            using (var image = new MagickImage(stream, new MagickReadSettings{Format = MagickFormat.Svg}))
            {
                // The bitmap is read from a PNG copy, so the Magick image can be disposed here.
                return new Bitmap(new MemoryStream(image.ToByteArray(MagickFormat.Png)));
            }
        }
    }
}
