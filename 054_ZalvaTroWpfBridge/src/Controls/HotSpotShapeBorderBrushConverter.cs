/*
 * Chooses a hot-spot Border's outline brush from whether its view model is selected and whether
 * another hot spot overlaps it. One shared instance serves every MultiBinding, with values
 * arriving as IsSelected and then OverlappingHotSpot.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ZalvaTro.WpfBridge.Controls
{
    internal class HotSpotShapeBorderBrushConverter : IMultiValueConverter
    {
        private static HotSpotShapeBorderBrushConverter _instance;

        private HotSpotShapeBorderBrushConverter()
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        internal static HotSpotShapeBorderBrushConverter Instance => _instance ??= new HotSpotShapeBorderBrushConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isSelected = (bool) values[0];
            var overlappingViewModel = (HotSpotViewModel) values[1];

            return ValuesToBrush(isSelected, overlappingViewModel);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue for both bindings leaves the source properties unchanged.
            return new[] {DependencyProperty.UnsetValue, DependencyProperty.UnsetValue};
        }

        public static Brush ValuesToBrush(bool isSelected, HotSpotViewModel overlappingViewModel)
        {
            // Selected with an overlap gives red, and selected alone gives the dark system control
            // colour. Any unselected hot spot is transparent, whether it overlaps or not.
            if (isSelected)
            {
                if (overlappingViewModel is not null)
                {
                    return Brushes.Red;
                }

                return SystemColors.ControlDarkDarkBrush;
            }
            
            return Brushes.Transparent;
        }
    }
}
