using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.Charts;

/// <summary>
/// Base for chart layout view models that keeps the required layout settings and passes their undo
/// manager on.
/// </summary>
public abstract class LayoutViewModelBase : ViewModelUndoBase {
    protected LayoutViewModelBase(LayoutSettings settings) : base(settings?.UndoManager) {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    protected LayoutSettings Settings { get; }
}
