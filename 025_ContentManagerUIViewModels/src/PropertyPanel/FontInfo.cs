/*
 * Holds a font description as a family name, a point size and the WPF stretch, style, weight and
 * decoration texts, and converts it to a GDI+ Font. Equals compares the string fields without
 * regard to case, and GetHashCode builds its hash to pair with that comparison. ToGdiFont parses
 * the WPF texts through FontUtil and folds the results into one GDI style before building the
 * font.
 */
using System;
using System.Drawing;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using TextFormatUtil = ZalvaTro.UtilWpf.ViewModels.Fonts.TextFormatUtil;

namespace ContentManager.UI.ViewModels.PropertyPanel
	{
	    public class FontInfo
        {

		    public FontInfo()
		    { }

		    /// <summary>
		    /// Stores every argument as given, with no parsing or checking. The parameterless
		    /// constructor instead keeps the defaults Arial and 9 points and leaves the four WPF
		    /// texts null.
		    /// </summary>
		    public FontInfo(string familyName, double fontSizeInPoints, string wpfStretch, string wpfStyle, string wpfWeight, string wpfDecorations)
            {
		        FamilyName = familyName;
		        SizeInPoints = fontSizeInPoints;
		        WpfStretch = wpfStretch;
		        WpfStyle = wpfStyle;
		        WpfWeight = wpfWeight;
		        WpfDecorations = wpfDecorations;
            }

            public string FamilyName { get; set; } = "Arial";

            public double SizeInPoints { get; set; } = 9;
            
            public string WpfStretch { get; set; }
            
            public string WpfStyle { get; set; }
            
            public string WpfWeight { get; set; }
            
            public string WpfDecorations { get; set; }
            
            /// <summary>
            /// The type test comes first, so a null argument or one of another type returns false
            /// before the reference check. Strings are compared with ordinal ignore-case, so "Bold"
            /// and "bold" match, while SizeInPoints must be exactly the same double.
            /// </summary>
            public override bool Equals(object obj)
            {
	            FontInfo other = obj as FontInfo;
	            if (other == null)
                {
		            return false;
                }
                if (ReferenceEquals(this, obj))
                {
		            return true;
                }

                return
	                PropertiesMatch(FamilyName, other.FamilyName) &&
		            SizeInPoints == other.SizeInPoints &&
		            PropertiesMatch(WpfStretch, other.WpfStretch) &&
		            PropertiesMatch(WpfStyle, other.WpfStyle) &&
		            PropertiesMatch(WpfWeight, other.WpfWeight) &&
		            PropertiesMatch(WpfDecorations, other.WpfDecorations);
            }
            
            /// <summary>
            /// Every string comparison in Equals goes through here, so all of them use the same
            /// ordinal ignore-case rule.
            /// </summary>
            private static bool PropertiesMatch(string value1, string value2)
            {
	            return Text.StringsMatch(value1, value2, StringComparison.OrdinalIgnoreCase);
            }
            
            /// <summary>
            /// Uses the case-insensitive hash helper for each string field to pair with the
            /// ignore-case comparison in Equals, and hashes SizeInPoints as a plain value.
            /// </summary>
            public override int GetHashCode() // overridden to calm warning
            {
	            return HashHelper.GetHashCode(
		            HashHelper.GetFuzzyCaseInsensitiveHashCode(FamilyName),
		            SizeInPoints,
		            HashHelper.GetFuzzyCaseInsensitiveHashCode(WpfStretch),
		            HashHelper.GetFuzzyCaseInsensitiveHashCode(WpfStyle),
		            HashHelper.GetFuzzyCaseInsensitiveHashCode(WpfWeight),
		            HashHelper.GetFuzzyCaseInsensitiveHashCode(WpfDecorations)
	            );
            }
            
            /// <summary>
            /// With the defaults this gives "Arial, 9 pt". The WPF fields are not shown.
            /// </summary>
            public override string ToString()
            {
	            return FamilyName + ", " + SizeInPoints + " pt";
            }
            
            /// <summary>
            /// Any weight heavier than Normal sets Bold. For example, SemiBold (600) and Medium
            /// (500) both exceed Normal (400). Both Italic and Oblique map to Italic.
            /// </summary>
            public Font ToGdiFont()
            {
	            ZalvaTro.Base.FontStyle gdiStyle = ZalvaTro.Base.FontStyle.Regular;
	            if (FontUtil.FontWeightFromText(WpfWeight) > System.Windows.FontWeights.Normal)
	            {
		            gdiStyle |= ZalvaTro.Base.FontStyle.Bold;
	            }

	            var wpfStyle = FontUtil.FontStyleFromText(WpfStyle);
	            if (wpfStyle == System.Windows.FontStyles.Italic || wpfStyle == System.Windows.FontStyles.Oblique)
	            {
		            gdiStyle |= ZalvaTro.Base.FontStyle.Italic;
	            }

	            System.Windows.TextDecorationCollection decorations = FontUtil.TextDecorationsFromText(WpfDecorations);
	            // Only Underline and Strikethrough locations have GDI+ equivalents. Baseline and
	            // OverLine decorations are dropped, and a null collection adds nothing.
	            if (decorations != null)
	            {
		            foreach (var decoration in decorations)
		            {
			            switch (decoration.Location)
			            {
				            case System.Windows.TextDecorationLocation.Underline:
					            gdiStyle |= ZalvaTro.Base.FontStyle.Underline;
					            break;

				            case System.Windows.TextDecorationLocation.Strikethrough:
					            gdiStyle |= ZalvaTro.Base.FontStyle.Strikeout;
					            break;
			            }
		            }
	            }

	            // The converter only supplies the FontFamily for FamilyName. Size and style come
	            // from this object, with the size measured in points.
	            FontConverter converter = new FontConverter();
	            Font gdiFont = new Font(
		            (converter.ConvertFromString(FamilyName) as Font).FontFamily,
		            (float)SizeInPoints,
		            TextFormatUtil.ConvertFromBaseStyleToSystemStyle(gdiStyle),
		            GraphicsUnit.Point);
	            return gdiFont;
            }
        }
    }
