/*
 * Turns a cached image into a frozen ImageBrush for binding. When the parameter carries container
 * size and viewbox information, the image is first drawn into a bitmap the size of the container,
 * using the stretch that matches its image type, and that bitmap is cropped to the viewbox, so the
 * brush shows only that region of the image as laid out in the whole container. Without such a
 * parameter the native image is used as is. Non-cached input and failed crops both yield null.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static Logging;
using ContentManager.UI.ViewModels.LiveData;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.LiveData.Converters;

public class CachedImageToBrushConverter : IValueConverter
{
   /// <summary>
   /// True makes the final brush fill its target; false, the default, draws the image at its own
   /// size.
   /// </summary>
   private readonly bool _stretch;

   public CachedImageToBrushConverter()
   {
   }

   public CachedImageToBrushConverter(bool stretch)
   {
      _stretch = stretch;
   }

   public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
   {
      if (value is WpfCachedImage cachedImage)
      {
         // If the native image is not an ImageSource this is null, and the brush is built without
         // an image.
         ImageSource? imageSource = cachedImage.NativeImage as ImageSource;

         if (parameter is BackgroundImageConvertInfo convertInfo)
         {
            try
            {
               // Create a brush to draw with.
               ImageBrush imageBrush = new ImageBrush(imageSource)
               {
                  AlignmentX = AlignmentX.Left,
                  AlignmentY = AlignmentY.Top,
                  Stretch = WpfCachedImage.StretchFromType(convertInfo.ImageType),
                  TileMode = TileMode.None
               };

               // Create a bitmap with the same size as the container allowing for all possible image placements.
               var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                  convertInfo.ContainerSize.Width,
                  convertInfo.ContainerSize.Height,
                  96,
                  96,
                  PixelFormats.Pbgra32);

               // Draw the image as it would be displayed in the container.
               var visual = new DrawingVisual();
               // Disposing the drawing context closes it, which must happen before the visual is
               // rendered into the bitmap.
               using (DrawingContext drawingContext = visual.RenderOpen())
               {
                  drawingContext.DrawRectangle(imageBrush, null, new Rect(
                     0,
                     0,
                     convertInfo.ContainerSize.Width,
                     convertInfo.ContainerSize.Height));
               }
               // The bitmap is 96 DPI, so its pixels match device-independent units; a zero-size
               // container makes the bitmap constructor throw, which the catch turns into null.
               bitmap.Render(visual);

               // Crop this bitmap and use it as the image source.
               var crop = new System.Windows.Media.Imaging.CroppedBitmap(bitmap, new(
                  convertInfo.Viewbox.X,
                  convertInfo.Viewbox.Y,
                  convertInfo.Viewbox.Width,
                  convertInfo.Viewbox.Height));
               // Example: a 200x100 container with viewbox (50,0,100,100) yields a 100x100 image
               // of the container's middle; freezing makes it immutable and shareable.
               crop.Freeze();
               imageSource = crop;
            }
            catch (Exception e)
            {
               Logger.Debug($"Error cropping image: {convertInfo}.", e);
               return null;
            }
         }

         ImageBrush brush = new(imageSource)
         {
            AlignmentX = AlignmentX.Left,
            AlignmentY = AlignmentY.Top,
            Stretch = _stretch ? Stretch.Fill : Stretch.None,
            TileMode = TileMode.None,
         };

         if (brush.CanFreeze)
         {
            brush.Freeze();
         }

         return brush;
      }

      return null;
   }

   /// <summary>
   /// Conversion is one way; UnsetValue tells the binding no value is produced.
   /// </summary>
   public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
   {
      return DependencyProperty.UnsetValue;
   }
}
