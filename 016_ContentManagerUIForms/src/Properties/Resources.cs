using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace ContentManager.UI.Forms.Properties
{
    /// <summary>
    /// The images and icon the forms use. The project's resource file is not in the tree, so each
    /// is drawn here as a small 16x16 glyph. Like a resource lookup, every read gives a new object.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap AlignLeft => Draw(g => Bars(g, 2, 13, 2, 9, 2, 13));
        internal static Bitmap AlignCenter => Draw(g => Bars(g, 2, 13, 4, 11, 2, 13));
        internal static Bitmap AlignRight => Draw(g => Bars(g, 2, 13, 6, 13, 2, 13));
        internal static Bitmap ChooseColorImage => Draw(g =>
        {
            g.FillRectangle(Brushes.Red, 1, 1, 7, 7);
            g.FillRectangle(Brushes.Lime, 8, 1, 7, 7);
            g.FillRectangle(Brushes.Blue, 1, 8, 7, 7);
            g.FillRectangle(Brushes.Yellow, 8, 8, 7, 7);
        });
        internal static Bitmap DeleteHS => Draw(g =>
        {
            using var pen = new Pen(Color.Firebrick, 2);
            g.DrawLine(pen, 3, 3, 12, 12);
            g.DrawLine(pen, 12, 3, 3, 12);
        });
        internal static Bitmap DownArrow => Draw(g => g.FillPolygon(Brushes.Black, new[] { new Point(4, 6), new Point(12, 6), new Point(8, 11) }));
        internal static Bitmap Error => Draw(g =>
        {
            g.FillEllipse(Brushes.Red, 1, 1, 14, 14);
            using var pen = new Pen(Color.White, 2);
            g.DrawLine(pen, 5, 5, 10, 10);
            g.DrawLine(pen, 10, 5, 5, 10);
        });
        internal static Bitmap FontImage => Draw(g =>
        {
            using var pen = new Pen(Color.Black, 2);
            g.DrawLines(pen, new[] { new Point(2, 14), new Point(8, 2), new Point(14, 14) });
            g.DrawLine(pen, 5, 9, 11, 9);
        });
        internal static Bitmap Folder => Draw(g =>
        {
            g.FillRectangle(Brushes.Goldenrod, 1, 3, 6, 3);
            g.FillRectangle(Brushes.Gold, 1, 5, 14, 9);
        });
        internal static Bitmap NewDocumentHS => Draw(g =>
        {
            g.FillRectangle(Brushes.White, 3, 1, 10, 14);
            g.DrawRectangle(Pens.Gray, 3, 1, 10, 14);
        });
        internal static Bitmap RightArrow => Draw(g => g.FillPolygon(Brushes.Black, new[] { new Point(6, 4), new Point(6, 12), new Point(11, 8) }));
        internal static Bitmap Upload => Draw(g =>
        {
            g.FillPolygon(Brushes.SteelBlue, new[] { new Point(8, 1), new Point(14, 8), new Point(2, 8) });
            g.FillRectangle(Brushes.SteelBlue, 6, 8, 4, 7);
        });
        internal static Bitmap addIcon => Draw(g =>
        {
            g.FillRectangle(Brushes.Green, 7, 2, 2, 12);
            g.FillRectangle(Brushes.Green, 2, 7, 12, 2);
        });
        internal static Bitmap removeIcon => Draw(g => g.FillRectangle(Brushes.Firebrick, 2, 7, 12, 2));
        internal static Bitmap cm_ico_16x16_edit => Draw(g =>
        {
            using var pen = new Pen(Color.DarkSlateGray, 3);
            g.DrawLine(pen, 3, 13, 13, 3);
        });
        internal static Bitmap cm_ico_16x16_zoomin => Draw(g => Magnifier(g, true));
        internal static Bitmap cm_ico_16x16_zoomout => Draw(g => Magnifier(g, false));
        internal static Bitmap cmd_help_info_icon => Draw(g =>
        {
            g.FillEllipse(Brushes.RoyalBlue, 1, 1, 14, 14);
            g.FillRectangle(Brushes.White, 7, 3, 2, 2);
            g.FillRectangle(Brushes.White, 7, 6, 2, 7);
        });

        /// <summary>The application icon: a 16x16 blue square.</summary>
        internal static Icon ContentManagerClient
        {
            get
            {
                using var bitmap = Draw(g => g.FillRectangle(Brushes.SteelBlue, 1, 1, 14, 14));
                return IconFrom(bitmap);
            }
        }

        /// <summary>The strings the forms look up by key (Properties/Strings.resx).</summary>
        internal static System.Resources.ResourceManager ResourceManager { get; } =
            new System.Resources.ResourceManager("ContentManager.UI.Forms.Properties.Strings", typeof(Resources).Assembly);

        private static Bitmap Draw(System.Action<Graphics> paint)
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                paint(g);
            }
            return bitmap;
        }

        /// <summary>Three horizontal bars at y = 3, 8 and 13, each given as its left and right x.</summary>
        private static void Bars(Graphics g, params int[] ends)
        {
            using var pen = new Pen(Color.Black, 2);
            for (int i = 0; i < 3; i++)
            {
                g.DrawLine(pen, ends[2 * i], 3 + 5 * i, ends[2 * i + 1], 3 + 5 * i);
            }
        }

        private static void Magnifier(Graphics g, bool plus)
        {
            using var pen = new Pen(Color.Black, 2);
            g.DrawEllipse(pen, 1, 1, 10, 10);
            g.DrawLine(pen, 10, 10, 14, 14);
            g.DrawLine(pen, 4, 6, 8, 6);
            if (plus)
                g.DrawLine(pen, 6, 4, 6, 8);
        }

        /// <summary>Writes the bitmap as a one-image .ico (32-bit DIB with an all-clear AND mask) and loads it.</summary>
        private static Icon IconFrom(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            int maskStride = ((w + 31) / 32) * 4;
            int imageSize = 40 + w * h * 4 + maskStride * h;
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.ASCII, leaveOpen: true))
            {
                // ICONDIR and its single ICONDIRENTRY.
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write((byte)w);
                writer.Write((byte)h);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(imageSize);
                writer.Write(6 + 16);
                // BITMAPINFOHEADER; the height counts the XOR and AND images together.
                writer.Write(40);
                writer.Write(w);
                writer.Write(h * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(w * h * 4 + maskStride * h);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                // BGRA rows, bottom-up.
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        writer.Write(c.B);
                        writer.Write(c.G);
                        writer.Write(c.R);
                        writer.Write(c.A);
                    }
                }
                writer.Write(new byte[maskStride * h]);
            }
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
