/*
 * Resolves a font name to a font family. It prefers the custom fonts given at construction over a
 * system font of the same name. Converting back writes nothing to the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class FontFamilyConverter : WpfConverter
    {
        #region IValueConverter Members

        private readonly List<FontFamilyExtended> _customFonts;

        /// <summary>
        /// A null list becomes empty, so Convert can search it without a null check.
        /// </summary>
        public FontFamilyConverter(List<FontFamilyExtended> customFonts)
        {
            // Allow content custom fonts
            _customFonts = customFonts ?? new List<FontFamilyExtended>();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must be a string or null, or this cast throws. The first custom font whose
            // DisplayName matches ignoring case wins, skipping null entries and names. Failing
            // that, WPF's own FontFamilyConverter builds a FontFamily, so the result is either a
            // FontFamilyExtended or a FontFamily.
            var fontName = (string)value;

            // Allow content custom fonts
            return _customFonts.Find(f => f?.DisplayName != null
                                           && f.DisplayName
                                               .Equals(fontName,
                                                   StringComparison
                                                       .CurrentCultureIgnoreCase)) ??
                   new System.Windows.Media.FontFamilyConverter().ConvertFromString(fontName);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return WpfBinding.UnsetValue;
        }

        #endregion
    }
}
