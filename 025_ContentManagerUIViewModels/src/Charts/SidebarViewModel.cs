/*
 * Sidebar of the chart layout dialog, holding sort and filter editors built on the same layout
 * settings as the dialog. Init and Cleanup forward to both editors before the base class runs its
 * own step. A null dialog view model makes the base constructor receive null settings and throw
 * ArgumentNullException.
 */
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.Charts;

public class SidebarViewModel : LayoutViewModelBase {
    public SidebarViewModel(LayoutDialogViewModel layoutViewModel) : base(layoutViewModel?.Settings) {
        ViewModel = layoutViewModel ?? throw new ArgumentNullException(nameof(layoutViewModel));
        SortViewModel = new SortEditorViewModel(layoutViewModel.Settings);
        FilterViewModel = new FilterEditorViewModel(layoutViewModel.Settings);
    }

    public LayoutDialogViewModel ViewModel { get; }
    public SortEditorViewModel SortViewModel { get; }
    public FilterEditorViewModel FilterViewModel { get; }

    public override void Init() {
        SortViewModel.Init();
        FilterViewModel.Init();
        base.Init();
    }

    public override void Cleanup() {
        SortViewModel.Cleanup();
        FilterViewModel.Cleanup();
        base.Cleanup();
    }
}
