using System.Collections.Generic;
using Xunit;
using ZalvaTro.PlayerViewWpf.Progressive;

namespace ZalvaTro.PlayerViewWpf.Tests
{
    /// <summary>
    /// The odometer font finds its digits, separator, decimal point and currency symbol in the font
    /// image's row of glyphs. (The font's images and the odometer's wheels are WPF types, which do
    /// not load under Mono; the glyph rule works on the image's pixels alone.)
    /// </summary>
    public class OdometerFontTests
    {
        [Fact]
        public void FindGlyphs_SplitsTheRowAtColumnsBlackOrTransparentFromTopToBottom()
        {
            const int width = 20, height = 3;
            var bgra = new byte[width * height * 4];
            void Paint(int x, int y, byte b, byte g, byte r, byte a)
            {
                int i = (y * width + x) * 4;
                bgra[i] = b; bgra[i + 1] = g; bgra[i + 2] = r; bgra[i + 3] = a;
            }

            // Columns 0-2 a glyph at the left edge; column 3 opaque black; 4-5 a glyph lit in one
            // row each; 6 transparent but coloured; 7-9 black; 10 a glyph lit only in the bottom
            // row; 11-16 empty; 17-19 a glyph at the right edge.
            foreach (var x in new[] { 0, 1, 2, 17, 18, 19 })
                for (int y = 0; y < height; ++y)
                    Paint(x, y, 128, 128, 128, 255);
            for (int y = 0; y < height; ++y)
            {
                Paint(3, y, 0, 0, 0, 255);
                Paint(6, y, 200, 200, 200, 0);
                for (int x = 7; x <= 9; ++x)
                    Paint(x, y, 0, 0, 0, 255);
            }
            Paint(4, 0, 0, 0, 90, 255);
            Paint(5, 2, 90, 0, 0, 40);
            Paint(10, 2, 0, 1, 0, 255);

            Assert.Equal(new List<(int, int)> { (0, 3), (4, 2), (10, 1), (17, 3) },
                OdometerFont.GlyphStrip.FindGlyphs(bgra, width, height));
        }
    }
}
