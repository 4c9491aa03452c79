/*
 * Turns a TextFormat into WPF font settings. The constructor stores the qualified family name, the
 * size converted from points to pixels, and text forms of stretch, style, weight and decorations.
 * The family, stretch, style and weight are converted from those texts on first read and then
 * cached. TextDecorations is converted again on every read. The parameterless constructor leaves
 * every text null and FontSize at zero.
 */
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    public class WpfFontInfo
    {
        public WpfFontInfo()
        {
        }

        public WpfFontInfo(ContentManager.DataModel.TextFormat tf, IPlayerContext context)
        {
            // The family name is qualified against the player context before it is stored, so
            // FontFamily later builds from this qualified name.
            FontFamilyName = FontUtil.QualifyFamilyName(tf.FamilyName, context);
            FontSize = ContentManager.Util.Forms.PointsToPixels(tf.SizeInPoints);
            FontStretchText = ContentManager.DataModel.TextFormatUtil.FontStretchTextFromTextFormat(tf);
            FontStyleText = ContentManager.DataModel.TextFormatUtil.FontStyleTextFromTextFormat(tf);
            FontWeightText = ContentManager.DataModel.TextFormatUtil.FontWeightTextFromTextFormat(tf);
            TextDecorationsText = ContentManager.DataModel.TextFormatUtil.TextDecorationsTextFromTextFormat(tf);
        }

        public double FontSize { get; }

        public System.Windows.Media.FontFamily FontFamily
        {
            get
            {
                if (_fontFamily == null)
                {
                    _fontFamily = new System.Windows.Media.FontFamily(FontFamilyName);
                }
                return _fontFamily;
            }
        }

        /// <summary>
        /// A nullable cache is used because the struct has no null value to mark "not yet
        /// converted". The same holds for FontStyle and FontWeight.
        /// </summary>
        public System.Windows.FontStretch FontStretch
        {
            get
            {
                if (!_fontStretch.HasValue)
                {
                    _fontStretch = FontUtil.FontStretchFromText(FontStretchText);
                }
                return _fontStretch.Value;
            }
        }

        public System.Windows.FontStyle FontStyle
        {
            get
            {
                if (!_fontStyle.HasValue)
                {
                    _fontStyle = FontUtil.FontStyleFromText(FontStyleText);
                }
                return _fontStyle.Value;
            }
        }

        public System.Windows.FontWeight FontWeight
        {
            get
            {
                if (!_fontWeight.HasValue)
                {
                    _fontWeight = FontUtil.FontWeightFromText(FontWeightText);
                }
                return _fontWeight.Value;
            }
        }

        /// <summary>
        /// Nothing is cached here, so each read makes a fresh conversion from the stored text.
        /// </summary>
        public System.Windows.TextDecorationCollection TextDecorations
        {
            get
            {
                return FontUtil.TextDecorationsFromText(TextDecorationsText);
            }
        }

        private string FontFamilyName { get; }

        private string FontStretchText { get; }

        private string FontStyleText { get; }

        private string FontWeightText { get; }

        private string TextDecorationsText { get; }

        private System.Windows.Media.FontFamily _fontFamily;
        private System.Windows.FontStretch? _fontStretch;
        private System.Windows.FontStyle? _fontStyle;
        private System.Windows.FontWeight? _fontWeight;
    }
}
