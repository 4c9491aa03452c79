/*
 * Shared WinForms helpers. They cover status colors, text box key and newline handling, conversion
 * of a TextFormat into a GDI+ Font, image loading that rasterizes SVG through ImageMagick, and
 * centering a form over its parent.
 */
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ImageMagick;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.UI.Forms
{
    public static class UiUtil
    {
        public static readonly Color ErrorColor = Color.LightSalmon;
        public static readonly Color CautionColor = Color.Yellow;
        public static readonly Color OkColor = Color.PaleGreen;

       
        public static void TextBoxSelectAllText(TextBox textBox, KeyEventArgs e)
        {
            // Ctrl+A selects all text; a null text box is ignored, and the key event is not marked
            // handled.
            if (textBox != null && e.Control && e.KeyCode == Keys.A)
                textBox.SelectAll();
        }
        
        public static string TextForMultilineTextBox(string text)
        {
            // Strips carriage returns first, then turns each line feed into Environment.NewLine,
            // so both "a\r\nb" and "a\nb" end up with one break; null stays null.
            return text?.Replace("\r", string.Empty).Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// Builds style flags from the format's style, weight and decoration text. Italic or
        /// Oblique sets Italic, and each listed weight from Medium upward sets Bold, since a GDI+
        /// font has a single bold flag. Example: "SemiBold" with an "Underline" decoration gives
        /// Bold|Underline.
        /// </summary>
        public static Font FontFromTextFormat(TextFormat textFormat)
        {
            ZalvaTro.Base.FontStyle fontStyle = ZalvaTro.Base.FontStyle.Regular;
    
            string fstText = ContentManager.DataModel.TextFormatUtil.FontStyleTextFromTextFormat(textFormat);
            if (fstText.Equals("Italic", StringComparison.OrdinalIgnoreCase) || fstText.Equals("Oblique", StringComparison.OrdinalIgnoreCase))
                fontStyle |= ZalvaTro.Base.FontStyle.Italic;

            string fwText = ContentManager.DataModel.TextFormatUtil.FontWeightTextFromTextFormat(textFormat);
            if (fwText.Equals("Medium", StringComparison.OrdinalIgnoreCase)
                || fwText.Equals("DemiBold", StringComparison.OrdinalIgnoreCase) || fwText.Equals("SemiBold", StringComparison.OrdinalIgnoreCase)
                || fwText.Equals("Bold", StringComparison.OrdinalIgnoreCase)
                || fwText.Equals("ExtraBold", StringComparison.OrdinalIgnoreCase) || fwText.Equals("UltraBold", StringComparison.OrdinalIgnoreCase)
                || fwText.Equals("Black", StringComparison.OrdinalIgnoreCase) || fwText.Equals("Heavy", StringComparison.OrdinalIgnoreCase)
                || fwText.Equals("ExtraBlack", StringComparison.OrdinalIgnoreCase) || fwText.Equals("UltraBlack", StringComparison.OrdinalIgnoreCase))
            {
                fontStyle |= ZalvaTro.Base.FontStyle.Bold;
            }
            
            string tdText = ContentManager.DataModel.TextFormatUtil.TextDecorationsTextFromTextFormat(textFormat);
            if (!string.IsNullOrEmpty(tdText))
            {
                // Substring checks are used, so a decoration list naming both underline and
                // strikethrough sets both flags.
                if (tdText.Contains("UNDERLINE", StringComparison.OrdinalIgnoreCase))
                    fontStyle |= ZalvaTro.Base.FontStyle.Underline;

                if (tdText.Contains("STRIKETHROUGH", StringComparison.OrdinalIgnoreCase))
                    fontStyle |= ZalvaTro.Base.FontStyle.Strikeout;
            }

            var fontConverter = new FontConverter();
            // Only the family is taken from the font parsed from FamilyName; the size in points
            // and the style come from the text format.
            return new Font((fontConverter.ConvertFromString(textFormat.FamilyName) as Font).FontFamily, textFormat.SizeInPoints, ZalvaTro.UtilWpf.ViewModels.Fonts.TextFormatUtil.ConvertFromBaseStyleToSystemStyle(fontStyle), GraphicsUnit.Point);
        }
        
        public static Image ImageFromStream(Stream stream)
        {
            // SVG streams are rasterized; anything else goes to Image.FromStream.
            return Paths.IsSvg(stream) ? CreateSvgImage(stream) : Image.FromStream(stream);
        }

        private static Image CreateSvgImage(Stream stream)
        {
            var s = stream;
            var settings = new MagickReadSettings { Format = MagickFormat.Svg };
            using var image = new MagickImage(s, settings);
            // Renders the SVG to PNG bytes and wraps them in a Bitmap. The MagickImage is disposed
            // on return, but the MemoryStream is not, since a GDI+ bitmap needs its source stream
            // for its lifetime.
            return new Bitmap(new MemoryStream(image.ToByteArray(MagickFormat.Png)));
        }

        public static void CenterFormInParent(Form f, Form parent)
        {
            // A Manual start position is needed so the Location set below is honored when the form
            // is shown.
            f.StartPosition = FormStartPosition.Manual;
            var location = parent.Location;
            // Example: a parent at (100, 100) sized 800x600 and a form sized 400x200 give a
            // location of (300, 250); a form larger than its parent gets a negative offset.
            location.X += (parent.Width - f.Width) / 2;
            location.Y += (parent.Height - f.Height) / 2;
            f.Location = location;
        }
    }
}
