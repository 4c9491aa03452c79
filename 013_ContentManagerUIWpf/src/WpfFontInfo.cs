/*
 * Holds a text format's font settings in WPF terms for the font dialog. The constructor turns a
 * TextFormat into a qualified family name, a pixel size, and text forms of stretch, style, weight
 * and decorations. Family, stretch, style and weight parse their text on first read and cache the
 * result. TextDecorations is parsed again on every read. The parameterless constructor leaves
 * every value unset.
 */
using System.Drawing.Text;
using System.Windows;
using System.Windows.Media;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Fonts;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ContentManager.DataModel;
using ContentManager.UI.Wpf.Dialogs;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf;

public class WpfFontInfo
{
    private FontFamily _fontFamily;
    private FontStretch? _fontStretch;
    private FontStyle? _fontStyle;
    private FontWeight? _fontWeight;

    public WpfFontInfo() { }

    public WpfFontInfo(TextFormat tf, IPlayerContext context)
    {
        FontFamilyName = FontUtil.QualifyFamilyName(tf.FamilyName, context);
        // Stored in pixels; DialogFactory converts it back to points for the chooser.
        FontSize = ContentManager.Util.Forms.PointsToPixels(tf.SizeInPoints);
        FontStretchText = ContentManager.DataModel.TextFormatUtil.FontStretchTextFromTextFormat(tf);
        FontStyleText = ContentManager.DataModel.TextFormatUtil.FontStyleTextFromTextFormat(tf);
        FontWeightText = ContentManager.DataModel.TextFormatUtil.FontWeightTextFromTextFormat(tf);
        TextDecorationsText = ContentManager.DataModel.TextFormatUtil.TextDecorationsTextFromTextFormat(tf);
    }

    public double FontSize { get; }

    public FontFamily FontFamily => _fontFamily ??= new FontFamily(FontFamilyName);

    public FontStretch FontStretch => _fontStretch ??= FontUtil.FontStretchFromText(FontStretchText);

    public FontStyle FontStyle => _fontStyle ??= FontUtil.FontStyleFromText(FontStyleText);

    public FontWeight FontWeight => _fontWeight ??= FontUtil.FontWeightFromText(FontWeightText);

    /// <summary>
    /// Not cached: FontUtil is called on each read.
    /// </summary>
    public TextDecorationCollection TextDecorations => FontUtil.TextDecorationsFromText(TextDecorationsText);

    private string FontFamilyName { get; }
    private string FontStretchText { get; }
    private string FontStyleText { get; }
    private string FontWeightText { get; }
    private string TextDecorationsText { get; }
}
