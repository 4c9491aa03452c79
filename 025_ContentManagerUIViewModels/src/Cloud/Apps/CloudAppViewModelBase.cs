using ZalvaTro.Contracts;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
  using System;
  using Infragistics.Undo;
  using ContentManager.DataModel;
  using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
  using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;

  /// <summary>
  /// A base view model for editors and designers. This type includes sub-view models types that subscribe to the parent undo manager.
  /// </summary>
  public abstract class CloudAppViewModelBase : ViewModelUndoBase
  {
    /// <summary>
    /// Initializes a new <see cref="CloudAppViewModelBase"/> instance.
    /// </summary>
    /// <param name="settings">Must have similar or inherited type settings as parent type.</param>
    protected CloudAppViewModelBase(CloudAppSettings settings)
      : base(settings?.UndoManager)
    {
      // The null-conditional in the base call lets the base constructor run before this check, so
      // a null settings argument still ends in an ArgumentNullException here.
      this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>
    /// Gets the application <see cref="CloudAppSettings"/> object.
    /// </summary>
    public CloudAppSettings Settings { get; }

    /// <summary>
    /// Gets the <see cref="UndoManager.CanUndo"/> value of the settings undo manager.
    /// </summary>
    public bool IsDirty => Settings.UndoManager.CanUndo;
  }
}
