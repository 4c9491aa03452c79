/*
 * Generates a PNG image of a solid random background with the current local date and time drawn in
 * the center. The text is drawn in a color whose hue is rotated half a turn from the background.
 * The constructor fixes the size once and fills in a missing dimension from a 4:3 ratio. Write
 * draws a fresh image on each call, so consecutive images differ in color and timestamp. The
 * private helpers read the background's hue, saturation and brightness, rotate the hue, and
 * rebuild an RGB color from those values.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace ContentPlayerService
{
    internal class DummyScreenshotter
    {
        private readonly Random _random = new Random();
        /// <summary>
        /// Size is a struct, so the constructor can set its fields even though this field is
        /// readonly.
        /// </summary>
        private readonly Size _size;

        /// <summary>
        /// Values of zero or below count as missing. Width 800 with height 0 gives 800 by 600, and
        /// width 0 with height 600 gives 800 by 600. Both missing gives 1024 by 768. Integer
        /// division truncates, so width 10 alone gives height 7.
        /// </summary>
        public DummyScreenshotter(int width, int height)
        {
            var hasWidth = width > 0;
            var hasHeight = height > 0;
            if (hasWidth && hasHeight)
            {
                _size.Width = width;
                _size.Height = height;
            }
            else if (hasWidth)
            {
                _size.Width = width;
                _size.Height = width * 3 / 4;
            }
            else if (hasHeight)
            {
                _size.Height = height;
                _size.Width = height * 4 / 3;
            }
            else
            {
                _size.Width = 1024;
                _size.Height = 768;
            }
        }

        public void Write(Stream stream)
        {
            // 24-bit RGB has no alpha channel, so the saved PNG has no transparency.
            using (var image = new Bitmap(_size.Width, _size.Height, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(image))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    var bgColor = RandomColor();
                    var imageRectangle = new Rectangle(new Point(0, 0), _size);
                    using (Brush bgBrush = new SolidBrush(bgColor))
                    {
                        g.FillRectangle(bgBrush, imageRectangle);
                    }
                    using (Brush textBrush = new SolidBrush(OppositeColor(bgColor)))
                    using (var textStringFormat = NowTextStringFormat())
                    using (var textFont = NowTextFont())
                    {
                        g.DrawString(NowText, textFont, textBrush, imageRectangle, textStringFormat);
                    }
                }
                // The image is saved after the Graphics object is disposed so all drawing has
                // reached the bitmap; the caller's stream is left open.
                image.Save(stream, ImageFormat.Png);
            }
        }

        private StringFormat NowTextStringFormat()
        {
            var format = new StringFormat(StringFormat.GenericDefault);
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.None;
            return format;
        }

        private Font NowTextFont()
        {
            // The size is fixed at 16 points whatever the image size, so on small images the text
            // may not fit.
            return new Font(SystemFonts.DefaultFont.FontFamily, 16, FontStyle.Regular);
        }

        private string NowText
        {
            get
            {
                var now = DateTime.Now;
                // The long date and long time follow the current culture and appear on two lines.
                return now.ToLongDateString() + Environment.NewLine + now.ToLongTimeString();
            }
        }

        private Color RandomColor()
        {
            return Color.FromArgb(RandomByte(), RandomByte(), RandomByte());
        }

        private int RandomByte()
        {
            // The upper bound is exclusive, giving values from 0 to 255.
            return _random.Next(256);
        }

        private static Color OppositeColor(Color c)
        {
            // Get a System.Drawing.Color from a hue value... 
            var hue = c.GetHue();
            var saturation = c.GetSaturation();
            var brightness = c.GetBrightness();
            // The hue is truncated to whole degrees before rotating. For example, hue 200.7
            // becomes 200, and (200 + 180) % 360 gives 20.
            var opHue = ((int) hue + 180)%360;
            return ColorFromHsv(opHue, saturation, brightness);
        }

        /// <summary>
        ///  Create a Color using the specified hue, saturation and value.
        /// </summary>
        private static Color ColorFromHsv(double h, double s, double v)
        {
            int r, g, b;
            HsvToRgb(h, s, v, out r, out g, out b);
            // Alpha is fixed at 255, so the color is fully opaque.
            return Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        ///  Convert HSV to RGB
        /// </summary>
        private static void HsvToRgb(double h, double s, double v,
                                     out int r, out int g, out int b)
        {
            while (h < 0) h += 360;
            while (h >= 360) h -= 360;

            double r1, g1, b1;
            // A value of zero gives black and a saturation of zero gives gray at level v, and both
            // skip the sector math.
            if (v <= 0)
            {
                r1 = g1 = b1 = 0;
            }
            else if (s <= 0)
            {
                r1 = g1 = b1 = v;
            }
            else
            {
                // The hue circle is split into six 60-degree sectors: i picks the sector and f is
                // the position within it. For example, h 200 gives hf 3.33, i 3 and f 0.33, so
                // blue is full, green drops through qv and red sits at pv.
                var hf = h/60.0;
                var i = (int) Math.Floor(hf);
                var f = hf - i;
                var pv = v*(1 - s);
                var qv = v*(1 - s*f);
                var tv = v*(1 - s*(1 - f));
                switch (i)
                {
                        // Red is the dominant color
                    case 0:
                        r1 = v;
                        g1 = tv;
                        b1 = pv;
                        break;

                        // Green is the dominant color

                    case 1:
                        r1 = qv;
                        g1 = v;
                        b1 = pv;
                        break;

                        // The RGB roles are changed but the remainder is the same
                        // as case 0
                    case 2:
                        r1 = pv;
                        g1 = v;
                        b1 = tv;
                        break;

                        // The RGB roles are changed but the remainder is the same
                        // as cases 1
                    case 3:
                        r1 = pv;
                        g1 = qv;
                        b1 = v;
                        break;

                        // Roles are different but remainder is the same
                    case 4:
                        r1 = tv;
                        g1 = pv;
                        b1 = v;
                        break;

                        // Roles are different but remainder is the same
                    case 5:
                        r1 = v;
                        g1 = pv;
                        b1 = qv;
                        break;

                        // All the same as case 0
                    case 6:
                        r1 = v;
                        g1 = tv;
                        b1 = pv;
                        break;

                        // Included to catch negative values of h
                    case -1:
                        r1 = v;
                        g1 = pv;
                        b1 = qv;
                        break;

                        // default included to avoid compiler warnings
                    default:
                        r1 = g1 = b1 = v;
                        break;
                }
            }
            // The multiplication truncates toward zero, and Clamp holds each channel within 0 to
            // 255 if a component lies outside 0 to 1; v 1.0 gives 255.
            r = Clamp((int) (r1*255.0));
            g = Clamp((int) (g1*255.0));
            b = Clamp((int) (b1*255.0));
        }

        /// <summary>
        ///     Clamp a value to 0-255
        /// </summary>
        private static int Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }
    }
}
