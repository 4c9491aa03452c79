/*
 * Holds either a zoom scale or a fit flag; Fit returns a new instance on each call, with ZoomScale
 * left at zero.
 */
namespace ContentManager.UI.ViewModels.Messages;

public class ZoomMessage
{
    private ZoomMessage()
    {
    }

    public ZoomMessage(double zoomScale)
    {
        ZoomScale = zoomScale;
    }

    /// <summary>
    ///     Gets a fit message.
    /// </summary>
    public static ZoomMessage Fit => new()
    {
        IsFit = true
    };

    public double ZoomScale { get; }

    public bool IsFit { get; private set; }
}
