namespace ContentManager.UI.ViewModels.Apps;

/// <summary>
/// This interface defines the properties and methods that are necessary to provide image dimensions
/// for a specific image file.
/// </summary>
public interface IImageDimensionsProvider
{
   /// <summary>
   /// Both dimensions are returned through out parameters for the image at path.
   /// </summary>
   void GetImageDimensions(string path, out double width, out double height);
}
