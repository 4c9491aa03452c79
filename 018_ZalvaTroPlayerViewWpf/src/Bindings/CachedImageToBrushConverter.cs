/*
 * Turns a cached image document into an ImageBrush for WPF bindings. The brush is anchored
 * top-left without tiling and stretched according to the CachedImageType fixed at construction. A
 * null document, a strategy that is not an ImageStrategy, or a failed brush build all give null,
 * and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;

namespace ZalvaTro.PlayerViewWpf.Bindings
{
  public class CachedImageToBrushConverter : IValueConverter
  {
    public CachedImageToBrushConverter(CachedImageType imageType)
    {
      Type = imageType;
    }

    public CachedImageType Type { get; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A value that is not a CachedDocument throws here; a null value passes through and gives a
      // null brush.
      return BrushFromImage((CachedDocument)value, Type);
    }

    public static ImageBrush BrushFromImage(CachedDocument cachedImage, CachedImageType type)
    {
      return (cachedImage != null) ? BrushFromImage(cachedImage.Strategy as ImageStrategy, type) : null;
    }

    public static ImageBrush BrushFromImage(ImageStrategy strategy, CachedImageType type)
    {
      var imageBrush = (strategy != null) ? WpfImageConverter.BrushFrom(strategy) : null;

      if (imageBrush != null)
      {
        imageBrush.TileMode = TileMode.None;
        imageBrush.AlignmentX = AlignmentX.Left;
        imageBrush.AlignmentY = AlignmentY.Top;
        imageBrush.Stretch = UtilWpf.WpfCachedImage.StretchFromType(type);
      }

      return imageBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // UnsetValue tells the binding that no source value is produced.
      return DependencyProperty.UnsetValue;
    }
  }
}
