/*
 * Shows interactivity buttons for a band row taken from PropertyObject as Row. ShowButtons and
 * EnableInteractivity read through Row, and InteractivityCommand forwards to Row's
 * SetRowInteractivityCommand.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class RowButtonsViewModel : BasePropertyViewModel
{
    public BandEditorViewModel Row
    {
        get;
        private set;
    }
    
    /// <summary>
    /// This and the members below dereference Row, so UpdateView must first have set it from a
    /// BandEditorViewModel.
    /// </summary>
    public bool ShowButtons => Row.CanSetRowInteractivity;

    public bool EnableInteractivity => Row.IsRowInteractivityEnabled;

    public IRelayCommand InteractivityCommand
    {
        get;
    }

    public RowButtonsViewModel()
    {
        InteractivityCommand = new RelayCommand(Interactivity);
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return null;
    }
    
    protected override void UpdateView()
    {
        // the only object this can be set to - no aggregation
        Row = PropertyObject as BandEditorViewModel;
        // Both are computed from Row, so they are raised after Row is replaced.
        OnPropertyChanged(nameof(ShowButtons));
        OnPropertyChanged(nameof(EnableInteractivity));
        base.UpdateView();
    }

    private void Interactivity()
    {
        Row.SetRowInteractivityCommand.Execute(null);
    }
}
