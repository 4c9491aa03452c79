/*
 * Converts colors between RGB and HSV (hue, saturation, value) and builds a full ring of hues. RGB
 * input is in 0–255. HSV uses hue in degrees and saturation and value in 0–1. GenerateHsvSpectrum
 * calls ConvertHsvToRgb at even steps of hue to get the stops for a spectrum.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// Represents a color as hue, saturation, and value (brightness).
    /// </summary>
    internal struct HsvColor
    {
        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        public double H;
        public double S;
        public double V;
    }

    internal static class ColorUtilities
    {
        /// <summary>
        /// Converts RGB to HSV.
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="b">Blue</param>
        /// <param name="g">Green</param>
        /// <returns>An HSV color structure that represents the converted RGB data.</returns>
        public static HsvColor ConvertRgbToHsv(int r, int b, int g)
        {
            double delta, min;
            double h = 0, s, v;

            min = Math.Min(Math.Min(r, g), b);
            v = Math.Max(Math.Max(r, g), b);
            // Dividing by delta, a double, makes the hue steps below use floating-point division
            // even though the channels are ints.
            delta = v - min;

            if (v == 0.0)
                s = 0;
            else
                s = delta / v;

            // Grey has no hue, so H is 0 and the division by a zero delta is avoided.
            if (s == 0)
                h = 0.0;

            else
            {
                if (r == v)
                    h = (g - b) / delta;
                else if (g == v)
                    h = 2 + (b - r) / delta;
                else if (b == v)
                    h = 4 + (r - g) / delta;

                h *= 60;
                // Moves negative hues, such as those from magenta-red where b > g, into the range
                // 0–360.
                if (h < 0.0)
                    h = h + 360;
            }

            return new HsvColor()
            {
                H = h,
                S = s,
                V = v / 255
            };
        }

        /// <summary>
        /// Converts HSV to RGB.
        /// </summary>
        /// <param name="h">Hue</param>
        /// <param name="s">Saturation</param>
        /// <param name="v">Value</param>
        /// <returns>A Color structure that represents the converted HSV data.</returns>
        public static Color ConvertHsvToRgb(double h, double s, double v)
        {
            double r, g, b;

            // With no saturation, every channel equals the value, which gives grey.
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                double f, hTemp, p, q, t;
                int i;

                // A hue of exactly 360 is treated as 0, so it does not land in the sixth sector.
                if (h == 360)
                    hTemp = 0;
                else
                    hTemp = h / 60;

                // i is the 60-degree sector and f is the position inside it. p, q and t are the
                // low, falling and rising channel levels. For example, h = 90, s = 1, v = 1 gives
                // i = 1, f = 0.5, p = 0 and q = t = 0.5, which comes out as (127, 255, 0).
                i = (int)Math.Truncate(hTemp);
                f = hTemp - i;

                p = v * (1.0 - s);
                q = v * (1.0 - (s * f));
                t = v * (1.0 - (s * (1.0 - f)));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    // Sector 5 and any other value of i fall here.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // Alpha is always opaque. Casting to byte truncates, so 0.5 × 255 becomes 127.
            return Color.FromArgb(0xff, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Generates a spectrum of HSV colors.
        /// </summary>
        /// <returns>A list of colors for a 360 degree spectrum of hues at maximum saturation and value.</returns>
        public static List<Color> GenerateHsvSpectrum()
        {
            List<Color> colors = new List<Color>(8);

            // Produces 29 hues, from 0 to 336 degrees in 12-degree steps, at full saturation and
            // value.
            for (int i = 0; i < 29; i++)
            {
                colors.Add(ColorUtilities.ConvertHsvToRgb(i * 12, 1, 1));
            }

            // Ends with red again, which gives 30 colors, so a gradient built from this list wraps
            // back to where it started.
            colors.Add(ColorUtilities.ConvertHsvToRgb(0, 1, 1));

            return colors;
        }
    }
}
