namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// What each preview controller's container (in-process WPF view, CP.Web browser, HSP process) holds for the
    /// preview: the zoom it shows the player at, and disposal of the view with the container.
    /// </summary>
    public interface IPlayerViewContainer : IDisposable
    {
        decimal Zoom { get; set; }
    }
}
