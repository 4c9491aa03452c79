using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalvaTro.Base;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// A downloaded image as WPF holds it: the image source,
/// its size in pixels, and whether it may be an animated GIF. Also says how each background slot stretches its image.
/// </summary>
public class WpfCachedImage : ICachedImage
{
    public WpfCachedImage(ImageSource? source, bool maybeAnimatedGif)
    {
        NativeImage = source;
        MaybeAnimatedGif = maybeAnimatedGif;
        Size = source switch
        {
            BitmapSource bitmap => new SizeI(bitmap.PixelWidth, bitmap.PixelHeight),
            null => new SizeI(0, 0),
            _ => new SizeI((int)source.Width, (int)source.Height)
        };
    }

    public object? NativeImage { get; }

    public SizeI Size { get; }

    public bool MaybeAnimatedGif { get; }

    /// <summary>
    /// Template, region and content backgrounds fill their area; a live data background keeps its own size, drawn
    /// from the top left.
    /// </summary>
    public static Stretch StretchFromType(CachedImageType type)
    {
        return type == CachedImageType.LiveDataBackground ? Stretch.None : Stretch.Fill;
    }
}
