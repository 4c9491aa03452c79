/*
 * Converts a System.Drawing.Color into a frozen SolidColorBrush, falling back to a default brush
 * when the value is null or fully transparent. The fallback looks at the parameter: a
 * MoveResizeContent with a tile-brush background gets a copy mapped in absolute units to its own
 * viewbox, one with a default color gets that color, and anything else gets the shared dark gray
 * brush.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ContentManager.UI.Wpf.Controls;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.LiveData.Converters;

public class CustomColorToBrushConverter : IValueConverter
{
   /// <summary>
   /// Shared by every instance and by FrameToBackBrushConverter through CreateDefaultBrush.
   /// </summary>
   public static Brush DefaultBrush = Brushes.DarkGray;
   /// <summary>
   /// Matches the default relative Viewbox of a TileBrush, used to spot a brush with no viewbox
   /// set.
   /// </summary>
   private static Rect EmptyRect = new Rect(0, 0, 1, 1);

   public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
   {
      if (value != null)
      {
         // The value must be a System.Drawing.Color; any other type makes this cast throw.
         Color backgroundColor = ColorUtil.Convert((System.Drawing.Color)value);
         // Alpha 0 means fully transparent, which also takes the default brush.
         if (backgroundColor.A != 0)
         {
            var brush = new SolidColorBrush(backgroundColor);
            if (brush.CanFreeze)
            {
               brush.Freeze();
            }
            return brush;
         }
      }

      return CreateDefaultBrush(parameter);
   }

   public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
   {
      throw new NotImplementedException();
   }

   internal static Brush CreateDefaultBrush(object? parameter)
   {
      if (parameter is MoveResizeContent target)
      {
         if (target.DefaultBackgroundImage is TileBrush)
         {
            // Cloning gives a modifiable copy, so the target's own default brush is never changed.
            if (target.DefaultBackgroundImage.CloneCurrentValue() is TileBrush brush)
            {
               // Make sure the viewbox and viewport units are relative to container.
               brush.ViewboxUnits = BrushMappingMode.Absolute;
               brush.ViewportUnits = BrushMappingMode.Absolute;

               // When an empty rect is specified, assume an image is to be drawn in the entire container.
               if (brush.Viewbox == EmptyRect)
               {
                  // Update the default viewbox to include the width and height.
                  brush.Viewbox = new Rect(
                     target.Viewbox.Location,
                     target.Viewbox.Size);
               }
               else
               {
                  // Example: brush viewbox (10,20,50,50) with target viewbox at X=100, Y=40
                  // becomes (110,60,50,50).
                  brush.Viewbox = Rect.Offset(brush.Viewbox, target.Viewbox.X, target.Viewbox.Y);
               }

               // The tile covers the target viewbox size from the origin.
               brush.Viewport = new Rect(new Point(), target.Viewbox.Size);

               if (brush.CanFreeze)
               {
                  brush.Freeze();
               }

               return brush;
            }
         }
         else if (target.DefaultBackgroundColor != null)
         {
            return target.DefaultBackgroundColor;
         }
      }

      return DefaultBrush;
   }
}
