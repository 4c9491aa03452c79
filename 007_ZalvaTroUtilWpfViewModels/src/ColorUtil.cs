using System.Drawing;
using ContentManager.Util;

namespace ZalvaTro.UtilWpf.ViewModels;

/// <summary>
/// Color utility class.
/// </summary>
///<remarks>
/// For reference please see:
/// * http://support.microsoft.com/kb/307185
/// </remarks>
public static class ColorUtil
{
    /// <summary>
    ///     Converts a <see cref="Color" /> into a <see cref="System.Windows.Media.Color" />
    /// </summary>
    /// <param name="c"> The color to convert. </param>
    /// <returns> A <see cref="System.Windows.Media.Color" /> equivalent of the passed <see cref="Color" /> </returns>
    public static System.Windows.Media.Color Convert(Color c)
    {
        // Channels are copied one to one; any known-colour or name identity of the System.Drawing
        // colour is not carried over.
        return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
    }

    /// <summary>
    ///     Converts a <see cref="System.Windows.Media.Color" /> into a <see cref="Color" />
    /// </summary>
    /// <param name="c"> The color to convert. </param>
    /// <returns> A <see cref="Color" /> equivalent of the passed <see cref="System.Windows.Media.Color" /> </returns>
    public static Color Convert(System.Windows.Media.Color c)
    {
        // The result is never a named or known colour, so it does not compare equal to a named
        // colour such as Color.Red even with the same ARGB.
        return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
    }

    /// <summary>
    ///     Return the inverse color
    /// </summary>
    /// <param name="c"> The color to invert. </param>
    /// <returns> </returns>
    public static System.Windows.Media.Color Inverse(System.Windows.Media.Color c)
    {
        // Alpha is kept and each colour channel is mirrored, e.g. R = 30 becomes 225.
        return System.Windows.Media.Color.FromArgb(c.A, (byte) (255 - c.R), (byte) (255 - c.G), (byte) (255 - c.B));
    }

    /// <summary>
    ///     Converts a <see cref="Color" /> to its Uint value.
    /// </summary>
    /// <param name="c">The color to convert. </param>
    /// <returns>The Uint value of the <see cref="Color" />.</returns>
    public static uint ColorToUint(System.Windows.Media.Color c)
    {
        unchecked
        {
            // Packs as 0xAARRGGBB, e.g. A=0x80, R=0x12, G=0x34, B=0x56 gives 0x80123456. A shifted
            // by 24 can set the int sign bit. The mask with the long 0xffffffffL drops the sign
            // extension, so the cast keeps the same 32 bits.
            return (uint) (((c.A << 24) | (c.R << 16) |
                            (c.G << 8) | (c.B)) & 0xffffffffL);
        }
    }

    /// <summary>
    ///     Converts an UINT value to its <see cref="Color" /> value.
    /// </summary>
    /// <param name="value">The UINT to convert.</param>
    /// <returns> The <see cref="Color" /> of the passed uint.</returns>
    public static System.Windows.Media.Color UintToColor(uint value)
    {
        // Reverses ColorToUint: 0x80123456 gives A=0x80, R=0x12, G=0x34, B=0x56.
        return System.Windows.Media.Color.FromArgb(
            (byte) ((value >> 24) & 0xFF),
            (byte) ((value >> 16) & 0xFF),
            (byte) ((value >> 8) & 0xFF),
            (byte) (value & 0xFF));
    }

    /// <summary>
    ///     Convert the color to a string, the format is #Alpha Red Green Blue.
    /// </summary>
    /// <param name="c"> The color to convert to a string. </param>
    /// <returns>
    ///     A representation of the <see cref="Color" />, a prepended # and the Alpha,
    ///     Red, Green, and Blue values in hex format.
    /// </returns>
    public static string ColorToString(System.Windows.Media.Color c)
    {
        // Uses the invariant culture and eight hex digits, alpha first, e.g. opaque red gives
        // "#FFFF0000".
        return string.Format(I18n.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
    }

    /// <summary>
    /// Blend two Colors.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns>A new Color.</returns>
    /// <seealso href="http://stackoverflow.com/a/820180/299696" />
    public static System.Windows.Media.Color BlendColors(System.Windows.Media.Color a, System.Windows.Media.Color b)
    {
        byte a1 = a.A;
        byte a2 = b.A;
        byte r1 = a.R;
        byte r2 = b.R;
        byte g1 = a.G;
        byte g2 = b.G;
        byte b1 = a.B;
        byte b2 = b.B;

        // Colour a is laid over b. Example: a1=128, a2=255 gives 128 + 255*127/255 = 255. Integer
        // division truncates each term.
        byte A = (byte) (a1 + a2 * (255 - a1) / 255);
        // 65025 is 255*255, so both alpha factors are normalised. Each term is at most a1 and
        // 255-a1, so the sum never exceeds 255 and the byte cast cannot wrap. Example: r1=255,
        // a1=128, r2=0 gives 128.
        byte R = (byte) ((r1 * a1 / 255) + (r2 * a2 * (255 - a1) / 65025));
        byte G = (byte) ((g1 * a1 / 255) + (g2 * a2 * (255 - a1) / 65025));
        byte B = (byte) ((b1 * a1 / 255) + (b2 * a2 * (255 - a1) / 65025));

        return System.Windows.Media.Color.FromArgb(A, R, G, B); // blended Color
    }

    /// <summary>
    /// Converts any transparent (alpha == 0) color to <see cref="System.Drawing.Color.Transparent"/>.
    /// </summary>
    /// <param name="color"></param>
    /// <returns>A color type that is fully transparent or user passed value.</returns>
    public static System.Drawing.Color AsTransparent(System.Drawing.Color color)
    {
        // Only alpha decides. ARGB(0,255,0,0) becomes Transparent, while alpha 1 is returned
        // unchanged.
        if (color.A != 0) return color;
        return System.Drawing.Color.FromKnownColor(KnownColor.Transparent);
    }
}
