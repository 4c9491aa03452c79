/*
 * Replaces a fully transparent solid brush with a drawing of a thin red diagonal line, so a
 * transparent color still shows. Every other value passes through.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class DisplayBrushConverter : WpfConverter
    {
        private static readonly Brush Transparent;

        static DisplayBrushConverter()
        {
            Transparent = new DrawingBrush(
                new GeometryDrawing(Brushes.Red, new Pen(Brushes.Red, 0.1),
                    new LineGeometry(new Point(0, 1), new Point(6, 0))));
            // A frozen brush cannot be modified and can be shared across threads, so one static
            // instance serves every use.
            Transparent.Freeze();
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            if (brush != null)
            {
                // The match is exact on Colors.Transparent (#00FFFFFF). Another zero-alpha color
                // such as #00000000 keeps its own brush.
                return brush.Color == Colors.Transparent
                    ? Transparent
                    : brush;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
