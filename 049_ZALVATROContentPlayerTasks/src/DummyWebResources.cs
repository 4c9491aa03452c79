/*
 * Supplies placeholder web resources. DummyScreenshotter draws a PNG of the current local date and
 * time in a contrasting color on a random background. The image-cache classes hand out an empty
 * cached image whatever stream is given. The screenshot size is fixed at construction, and each
 * Write call picks a new background color and writes one image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using FontStyle = System.Drawing.FontStyle;
using System.IO;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.Cache;
using ZalvaTro.Base;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class DummyScreenshotter
    {
        private readonly Size _size;
        private readonly Random _random = new Random();

        /// <summary>
        /// A missing dimension (zero or negative) is derived at 4:3 with integer division. Width
        /// 800 alone gives height 600, height 600 alone gives width 800, and neither gives
        /// 1024x768.
        /// </summary>
        public DummyScreenshotter(int width, int height)
        {
            bool wConcrete = width > 0;
            bool hConcrete = height > 0;

            if (wConcrete && hConcrete)
            {
                _size.Width = width;
                _size.Height = height;
            }
            else if (wConcrete)
            {
                _size.Width = width;
                _size.Height = (width * 3) / 4;
            }
            else if (hConcrete)
            {
                _size.Height = height;
                _size.Width = (height * 4) / 3;
            }
            else
            {
                // default, pretend it's a squarish display
                _size.Width = 1024;
                _size.Height = 768;
            }
        }

        /// <summary>
        /// The stream is not closed and is left positioned after the PNG data; the caller keeps
        /// ownership of it.
        /// </summary>
        public void Write(Stream stream)
        {
            using (var bitmap = new Bitmap(_size.Width, _size.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                    var backgroundColor = RandomColor();
                    var rect = new Rectangle
                    {
                        Location = new Point(0, 0),
                        Size = _size
                    };

                    using (var backgroundBrush = new SolidBrush(backgroundColor))
                    {
                        g.FillRectangle(backgroundBrush, rect);
                    }

                    // The text color is the background hue rotated 180 degrees, with saturation
                    // and brightness kept. A gray background has zero saturation, so the text
                    // comes out in that same gray.
                    using (var textBrush = new SolidBrush(OppositeColor(backgroundColor)))
                    using (var textFormat = NowTextStringFormat())
                    using (var textFont = NowTextFont())
                    {
                        g.DrawString(NowText, textFont, textBrush, rect, textFormat);
                    }
                }

                bitmap.Save(stream, ImageFormat.Png);
            }
        }

        private StringFormat NowTextStringFormat()
        {
            return new StringFormat(StringFormat.GenericDefault)
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.None
            };
        }

        private Font NowTextFont()
        {
            return new Font(SystemFonts.DefaultFont.FontFamily,
                Convert.ToSingle(16f), FontStyle.Regular);
        }

        /// <summary>
        /// Read on each Write, so every image shows the time it was drawn, formatted by the current
        /// culture.
        /// </summary>
        private string NowText
        {
            get
            {
                var now = DateTime.Now;
                return now.ToLongDateString() + Environment.NewLine + now.ToLongTimeString();
            }
        }

        private Color RandomColor()
        {
            // The three-component FromArgb overload produces a fully opaque color.
            return Color.FromArgb(RandomByte(), RandomByte(), RandomByte());
        }

        private int RandomByte()
        {
            // Next(256) returns values from 0 through 255, the full channel range.
            return _random.Next(256);
        }

        private static Color OppositeColor(Color c)
        {
            float h = c.GetHue();
            float s = c.GetSaturation();
            float v = c.GetBrightness();

            // Example: hue 30 becomes 210, and hue 200 becomes 20 because (200 + 180) % 360 = 20.
            // The fractional part of the hue is dropped by the int cast.
            return ColorFromHsv((((int)h) + 180) % 360, s, v);
        }

        // https://stackoverflow.com/a/2280973/775287
        // https://stackoverflow.com/a/2270242/775287
        // https://stackoverflow.com/a/1626175/775287

        private static Color ColorFromHsv(double h, double s, double v)
        {
            int r, g, b;

            HsvToRgb(h, s, v, out r, out g, out b);

            return Color.FromArgb(r, g, b);
        }

        // Convert an HSV value to RGB
        // Input: h in [0,360] and s,v in [0,1] - Output: r,g,b in [0,255]
        private static void HsvToRgb(double h, double s, double v, out int r, out int g, out int b)
        {
            // Wraps the hue into [0, 360) by repeated steps of 360, so -30 becomes 330 and 720
            // becomes 0.
            for (; h < 0; h += 360) ;
            for (; h >= 360; h -= 360) ;

            double R, G, B;

            // Zero value gives black and zero saturation gives a gray of level v, both without the
            // sector math.
            if (v <= 0)
            {
                R = G = B = 0;
            }
            else if (s <= 0)
            {
                R = G = B = v;
            }
            else
            {
                // The hue is split into a 60-degree sector i and a fraction f within it. pv, qv
                // and tv are the low, falling and rising channel levels. Example: h=90, s=1, v=1
                // gives i=1, f=0.5, pv=0, qv=0.5 and tv=0.5, so case 1 yields RGB (0.5, 1, 0).
                double hf = h / 60.0;
                int i = (int)Math.Floor(hf);
                double f = hf - i;
                double pv = v * (1 - s);
                double qv = v * (1 - s * f);
                double tv = v * (1 - s * (1 - f));

                switch (i)
                {
                    // Red is the dominant color

                    case 0:
                        R = v;
                        G = tv;
                        B = pv;
                        break;

                    // Green is the dominant color

                    case 1:
                        R = qv;
                        G = v;
                        B = pv;
                        break;
                    case 2:
                        R = pv;
                        G = v;
                        B = tv;
                        break;

                    // Blue is the dominant color

                    case 3:
                        R = pv;
                        G = qv;
                        B = v;
                        break;
                    case 4:
                        R = tv;
                        G = pv;
                        B = v;
                        break;

                    // Red is the dominant color

                    case 5:
                        R = v;
                        G = pv;
                        B = qv;
                        break;

                    // Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to put these here.

                    case 6:
                        R = v;
                        G = tv;
                        B = pv;
                        break;
                    case -1:
                        R = v;
                        G = pv;
                        B = qv;
                        break;

                    // The color is not defined.

                    default:
                        R = G = B = v; // Just pretend its black/white
                        break;
                }
            }

            // Channels are scaled to 0-255 by truncation, so 0.5 becomes 127 because 127.5 is cut
            // down. Clamp then keeps any result inside the byte range.
            r = Clamp((int)(R * 255.0));
            g = Clamp((int)(G * 255.0));
            b = Clamp((int)(B * 255.0));
        }

        /// <summary>
        /// Clamp a value to 0-255
        /// </summary>
        private static int Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }
    }

    /// <summary>
    /// The properties are get-only and never assigned, so every instance carries their default
    /// values.
    /// </summary>
    internal class DummyCachedImage : ICachedImage
    {
        public object NativeImage { get; }
        public SizeI Size { get; }
        public bool MaybeAnimatedGif { get; }
    }
    internal class DummyCachedImageConverter : ICachedImageConverter
    {
        /// <summary>
        /// The stream and desired size are ignored; nothing is read from the stream.
        /// </summary>
        public ICachedImage Convert(Stream stream, SizeI? desiredSize)
        {
            return new DummyCachedImage();
        }
    }
    internal class DummyCachedImageConverterFactory : ICachedImageConverterFactory
    {
        public ICachedImageConverter CreateImageConverter()
        {
            return new DummyCachedImageConverter();
        }
    }


}
