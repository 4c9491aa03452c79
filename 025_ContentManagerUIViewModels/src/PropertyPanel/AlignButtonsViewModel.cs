/*
 * Forwards the chosen FieldAlignment from AlignCommand to AlignButtonsAggregator.Align, which
 * raises AlignmentRequested. The buttons are enabled only while the aggregator reports a multiple
 * selection.
 */
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.PropertyPanel;
/// <summary>
/// "autolayout" buttons on legacy ui, the auto align elements
/// </summary>
public class AlignButtonsViewModel : BasePropertyViewModel
{

    public AlignButtonsViewModel()
    {
        AlignCommand = new RelayCommand<FieldAlignment>(Align);
    }

    public IRelayCommand AlignCommand { get; }

    private void Align(FieldAlignment alignment)
    {
        AlignButtonsAggregator aggregator = PropertyAggregator as AlignButtonsAggregator;
    if (aggregator != null)
    {
        aggregator.Align(alignment);
    }
}
    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new AlignButtonsAggregator(false);
    }

    public bool EnableButtons
    {
        get
        {
            var agg = PropertyAggregator as AlignButtonsAggregator;
            // False for a null aggregator or one created with isMultiple false, such as the
            // default.
            return agg != null && agg.IsMultiple;
        }
    }

    protected override void UpdateView()
    {
        OnPropertyChanged(nameof(EnableButtons));
        base.UpdateView();
    }
}
