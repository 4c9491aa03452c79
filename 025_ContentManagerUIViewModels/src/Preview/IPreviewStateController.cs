namespace ContentManager.UI.ViewModels.Preview;

/// <summary>
/// Gives a preview controller a way to stop the preview owned by the view that started it.
/// </summary>
public interface IPreviewStateController
{
  /// <summary>
  /// Stop the preview panel.
  /// </summary>
  void StopPreview();
}
