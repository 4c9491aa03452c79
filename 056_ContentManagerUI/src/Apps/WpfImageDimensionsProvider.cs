namespace ContentManager.UI.Apps
{
    using ContentManager.UI.ViewModels.Apps;

    /// <summary>
    /// Obtains image dimensions using WPF.
    /// </summary>
    public class WpfImageDimensionsProvider
        : IImageDimensionsProvider
    {
        /// <summary>
        /// Gets the width and height of the image at the specified path.
        /// </summary>
        /// <param name="path">The path of the image.</param>
        /// <param name="width">Receives the image width.</param>
        /// <param name="height">Receives the image height.</param>
        public void GetImageDimensions( string path, out double width, out double height )
        {
            // Delegates to the shared WPF helper so view models can get dimensions through
            // IImageDimensionsProvider without depending on WPF.
            ZalvaTro.UtilWpf.Presentation.GetImageDimensions( path, out width, out height );
        }
    }
}
