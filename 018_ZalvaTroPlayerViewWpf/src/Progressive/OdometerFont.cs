using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalvaTro.Download.Cache;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Progressive;

/// <summary>
/// The odometer's bitmap font, read from the cached odometer font image: one row of glyphs, left
/// to right the digits 0 to 9, the separator, the decimal point and the currency symbol. The image
/// is a mask: columns that are black (or transparent) from top to bottom stand between the glyphs.
/// Every odometer type draws from the same row of glyphs.
/// </summary>
public class OdometerFont
{
    private const int SEPARATOR_GLYPH = 10;
    private const int DECIMAL_GLYPH = 11;
    private const int CURRENCY_GLYPH = 12;
    private const int GLYPH_COUNT = 13;

    private readonly BitmapSource[] _glyphs = new BitmapSource[GLYPH_COUNT];
    private readonly Rect[] _glyphRects = new Rect[GLYPH_COUNT];

    /// <param name="returnvalue">0 when the font is read; -1 when the document holds no image; -2
    /// when the image holds fewer glyphs than the font needs.</param>
    public OdometerFont(CachedDocument odoFontDoc, Odometer.OdometerType odotype, byte framesperdigit, out int returnvalue)
    {
        var image = odoFontDoc == null ? null : WpfImageConverter.SourceFrom(odoFontDoc) as BitmapSource;
        if (image == null)
        {
            Logger.Warn("Odometer font: the cached odometer font holds no image.");
            returnvalue = -1;
            return;
        }

        var pixels = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
        int width = pixels.PixelWidth, height = pixels.PixelHeight;
        var bgra = new byte[width * height * 4];
        pixels.CopyPixels(bgra, width * 4, 0);

        var spans = GlyphStrip.FindGlyphs(bgra, width, height);
        if (spans.Count < GLYPH_COUNT)
        {
            Logger.Warn($"Odometer font: {spans.Count} glyphs found, {GLYPH_COUNT} needed (0-9, separator, decimal, currency).");
            returnvalue = -2;
            return;
        }

        // The digits share one cell, as wide as the widest digit and centred on each digit, so
        // every wheel has the same width (OdoDigit takes its size from digit 0).
        int digitWidth = 0;
        for (int i = 0; i < 10; ++i)
            digitWidth = Math.Max(digitWidth, spans[i].Width);

        for (int i = 0; i < GLYPH_COUNT; ++i)
        {
            int x = spans[i].Start, w = spans[i].Width;
            if (i < 10)
            {
                x = Math.Max(0, Math.Min(width - digitWidth, x + w / 2 - digitWidth / 2));
                w = digitWidth;
            }
            var glyph = new CroppedBitmap(pixels, new Int32Rect(x, 0, w, height));
            glyph.Freeze();
            _glyphs[i] = glyph;
            _glyphRects[i] = new Rect(0, 0, w, height);
        }
        returnvalue = 0;
    }

    public void GetDigit(int digit, out Rect rect, out BitmapSource bmp) => GetGlyph(digit, out rect, out bmp);

    public void GetSeperator(out Rect rect, out BitmapSource bmp) => GetGlyph(SEPARATOR_GLYPH, out rect, out bmp);

    public void GetDecimal(out Rect rect, out BitmapSource bmp) => GetGlyph(DECIMAL_GLYPH, out rect, out bmp);

    public void GetCurrencySymbol(out Rect rect, out BitmapSource bmp) => GetGlyph(CURRENCY_GLYPH, out rect, out bmp);

    private void GetGlyph(int glyph, out Rect rect, out BitmapSource bmp)
    {
        rect = _glyphRects[glyph];
        bmp = _glyphs[glyph];
    }

    /// <summary>
    /// Finds the glyphs of the font image's row (kept apart from WPF's image types).
    /// </summary>
    internal static class GlyphStrip
    {
        /// <summary>
        /// The glyphs' column spans, left to right, in Bgra32 pixels (rows top to bottom). A
        /// column is blank when each of its pixels is black or transparent; a glyph is a run of
        /// columns that are not blank.
        /// </summary>
        public static List<(int Start, int Width)> FindGlyphs(byte[] bgra, int width, int height)
        {
            var glyphs = new List<(int Start, int Width)>();
            int start = -1;
            for (int x = 0; x <= width; ++x)
            {
                bool blank = x == width || IsBlankColumn(bgra, width, height, x);
                if (!blank && start < 0)
                {
                    start = x;
                }
                else if (blank && start >= 0)
                {
                    glyphs.Add((start, x - start));
                    start = -1;
                }
            }
            return glyphs;
        }

        private static bool IsBlankColumn(byte[] bgra, int width, int height, int x)
        {
            for (int y = 0; y < height; ++y)
            {
                int i = (y * width + x) * 4;
                if (bgra[i + 3] != 0 && (bgra[i] | bgra[i + 1] | bgra[i + 2]) != 0)
                    return false;
            }
            return true;
        }
    }
}
