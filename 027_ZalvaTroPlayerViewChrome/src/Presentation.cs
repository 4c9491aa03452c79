using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// The WPF presentation helper ImageCapturer calls (ZalvaTro.UtilWpf.Presentation is in no part of the tree):
/// only its GDI+ to WPF bitmap conversion, kept internal so a shared public one elsewhere does not clash.
/// </summary>
internal static class Presentation
{
    /// <summary>
    /// Copies a GDI+ bitmap, alpha included, into a frozen WPF bitmap that no longer depends on it, so the
    /// caller may dispose the GDI+ bitmap and use the result on any thread.
    /// </summary>
    public static BitmapSource GdiBitmapToWpf(System.Drawing.Bitmap bitmap)
    {
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        stream.Position = 0;

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
