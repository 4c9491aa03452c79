/*
 * Converts font style values between System.Drawing.FontStyle and the base FontStyle enum by plain
 * casts, which keep each underlying numeric value unchanged.
 */
using System.Drawing;
using BaseFontStyle = ZalvaTro.Base.FontStyle;

namespace ZalvaTro.UtilWpf.ViewModels.Fonts
{
    public static class TextFormatUtil
    {
        public static BaseFontStyle ConvertFromSystemStyleToBaseStyle(FontStyle style)
        {
            // The cast copies the number without checking it against defined members, so combined
            // flag bits pass through as they are.
            return (BaseFontStyle) style;
        }

        public static System.Drawing.FontStyle ConvertFromBaseStyleToSystemStyle(BaseFontStyle style)
        {
            return (System.Drawing.FontStyle) style;
        }
    }
}
