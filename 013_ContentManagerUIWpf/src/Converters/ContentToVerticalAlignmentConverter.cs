/*
 * Chooses a WPF vertical alignment from a System.Drawing ContentAlignment. It then switches to Top
 * when the text of the TextBlock passed as parameter would not fit its parent's height. The fit
 * test measures a detached copy of that TextBlock, so the bound control itself is not re-measured.
 * Converting back is not implemented.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Windows = System.Windows;
using WpfConverter = System.Windows.Data.IValueConverter;

namespace ContentManager.UI.Wpf.Converters
{
    public class ContentToVerticalAlignmentConverter : WpfConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var result = VerticalAlignment.Center;
            // Renaming "Middle" to "Center" lets the name's prefix match the WPF enum. MiddleLeft
            // becomes "CenterLeft" and matches Center, and BottomRight matches Bottom. A value
            // that is not a ContentAlignment throws on unboxing.
            var alignmentName = ((ContentAlignment) value).ToString()
                .Replace("Middle", "Center");
            
            foreach (VerticalAlignment valign in Enum.GetValues(typeof (VerticalAlignment)))
            {
                if (alignmentName.StartsWith(valign.ToString()))
                {
                    result = valign;
                }
            }

            // Top is already where overflowing text starts, so only Center and Bottom need the fit
            // check.
            if (result != VerticalAlignment.Top)
            {
                var textBlock = parameter as TextBlock;
                var parent = textBlock?.Parent as FrameworkElement;

                if (parent != null)
                {
                    var simulation = new TextBlock
                    {
                        BaselineOffset = textBlock.BaselineOffset,
                        FontFamily = textBlock.FontFamily,
                        FontSize = textBlock.FontSize,
                        FontStretch = textBlock.FontStretch,
                        FontStyle = textBlock.FontStyle,
                        FontWeight = textBlock.FontWeight,
                        IsHyphenationEnabled = textBlock.IsHyphenationEnabled,
                        LineHeight = textBlock.LineHeight,
                        LineStackingStrategy = textBlock.LineStackingStrategy,
                        Padding = textBlock.Padding,
                        Text = textBlock.Text,
                        TextDecorations = textBlock.TextDecorations,
                        TextEffects = textBlock.TextEffects,
                        TextTrimming = textBlock.TextTrimming,
                        TextWrapping = textBlock.TextWrapping
                    };

                    // The width is the parent's and the height is unbounded, so DesiredSize is the
                    // full height of the wrapped text. Before the parent is laid out its
                    // ActualHeight is 0, so any positive measured height picks Top.
                    simulation.Measure(new Windows.Size(parent.ActualWidth, double.MaxValue));
                    if (simulation.DesiredSize.Height > parent.ActualHeight)
                    {
                        result = VerticalAlignment.Top;
                    }
                }
            }     
            
            return result;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
