/*
 * Lists the typefaces a font property may offer for its selected family. It returns all of them
 * normally, but only normal-stretch regular and bold faces when the font is for HTML. It returns
 * null without a selected family and writes nothing back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using ContentManager.UI.ViewModels.PropertyPanel;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class FontTypefacesConverter : WpfConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var font = value as FontPropertyViewModel;
            if (font?.SelectedFontFamily == null)
            {
                return null;
            }

            if (!font.ForHtml)
            {
                return font.SelectedFontFamily.FamilyTypefaces;
            }

            // FontWeights.Normal and Regular are both weight 400, so this filter keeps the 400 and
            // Bold (700) faces. Italic and oblique styles are not filtered out.
            return font.SelectedFontFamily.FamilyTypefaces
                .Where(t => t.Stretch == FontStretches.Normal
                            && (t.Weight == FontWeights.Normal
                                || t.Weight == FontWeights.Regular
                                || t.Weight == FontWeights.Bold))
                .ToArray();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return WpfBinding.UnsetValue;
        }

        #endregion
    }
}
