// Stand-in for CefSharp's DevTools page types (not served by any registry): the screenshot image format.
namespace CefSharp.DevTools.Page
{
    public enum CaptureScreenshotFormat
    {
        Png,
    }
}
