/*
 * Chooses a frame background from two bound values: a background cached image first, otherwise the
 * frame's back color. The image is converted with stretch and no parameter, so it is never
 * cropped. Fewer than two values, or neither value usable, gives the default brush for the
 * parameter.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.UI.Wpf.Controls;

namespace ContentManager.UI.Wpf.LiveData.Converters;

public class FrameToBackBrushConverter : IMultiValueConverter
{
   public object? Convert(object?[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
   {
      if (values.Length > 1)
      {
         // Sanitize treats UnsetValue as null, so unresolved bindings fall through to the next
         // case.
         if (Sanitize(values[0]) is { } backgroundImageCachedImage)
         {
            // A non-null first value that isn't a cached image converts to null here rather than
            // falling back to the frame color.
            return new CachedImageToBrushConverter(stretch: true)
               .Convert(backgroundImageCachedImage, targetType, null, culture) as TileBrush;
         }
         else if (Sanitize(values[1]) is EventListLabelFrame frame)
         {
            return new CustomColorToBrushConverter().Convert(frame.BackColor, targetType, parameter, culture);
         }
      }

      return CustomColorToBrushConverter.CreateDefaultBrush(parameter);
   }

   public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
   {
      // One UnsetValue per source binding, so no source is updated.
      return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
   }

   private static object? Sanitize(object? value)
   {
      return value == null || value == DependencyProperty.UnsetValue ? null : value;
   }
}
