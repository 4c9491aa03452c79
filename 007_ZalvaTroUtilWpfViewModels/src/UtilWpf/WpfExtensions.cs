using System.Windows.Media;
using System.Windows.Media.Imaging;
using ContentManager.DataModel;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// Conversions MapPlayerView calls as extension methods: a stored line dash style to a WPF
/// dash style, and an image's size in pixels.
/// </summary>
public static class WpfExtensions
{
    public static DashStyle FormsDashStyleToWpf(this LineDashStyle style)
    {
        switch (style)
        {
            case LineDashStyle.Dash:
                return DashStyles.Dash;
            case LineDashStyle.Dot:
                return DashStyles.Dot;
            case LineDashStyle.DashDot:
                return DashStyles.DashDot;
            case LineDashStyle.DashDotDot:
                return DashStyles.DashDotDot;
            default:
                return DashStyles.Solid;
        }
    }

    /// <summary>Width in pixels for a bitmap, else the image's width in device-independent units.</summary>
    public static double GetPixelWidth(this ImageSource image)
    {
        return image is BitmapSource bitmap ? bitmap.PixelWidth : image.Width;
    }

    /// <summary>Height in pixels for a bitmap, else the image's height in device-independent units.</summary>
    public static double GetPixelHeight(this ImageSource image)
    {
        return image is BitmapSource bitmap ? bitmap.PixelHeight : image.Height;
    }
}
