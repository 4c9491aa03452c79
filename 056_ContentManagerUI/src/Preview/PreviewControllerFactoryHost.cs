namespace ContentManager.UI.Preview
{
    /// <summary>
    /// The preview controller factory the program's start hands in (014's in-process factory over its cache folder):
    /// the Windows Forms preview windows make their controllers with it.
    /// </summary>
    public static class PreviewControllerFactoryHost
    {
        public static ZALVATRO.WpfPlayerPreview.PreviewControllerFactory HostedFactory { get; set; }
    }
}
