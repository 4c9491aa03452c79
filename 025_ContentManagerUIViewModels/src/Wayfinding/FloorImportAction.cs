namespace ContentManager.UI.ViewModels.Wayfinding;

/// <summary>
/// Represents an action taken while importing a floor label to the model.
/// </summary>
public enum FloorImportAction
{
  /// <summary>
  /// No label exists.
  /// </summary>
  Ignore,
  /// <summary>
  /// Adding new labels.
  /// </summary>
  Append,
  /// <summary>
  /// Replacing existing labels.
  /// </summary>
  Replace
}
