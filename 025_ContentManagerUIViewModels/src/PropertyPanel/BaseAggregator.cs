using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// ChangeModel and ChangeView act as signals, not stored state. Their getters always return false,
/// and any assignment raises PropertyChanged under that property's name. PartChanged raises
/// ChangeModel unless the suppress flag is set.
/// </summary>
public abstract class BaseAggregator : IPropertyAggregator, INotifyPropertyChanged
{
    public abstract void Update(IPropertyAggregator newValue);
    public abstract void Aggregate(IPropertyAggregator combineObject);
    public event PropertyChangedEventHandler PropertyChanged;

    public bool ChangeModel { get => false; set => OnPropertyChanged(); }
    public bool ChangeView { get => false; set => OnPropertyChanged(); }

    /// <summary>
    /// Subclasses set this while copying or merging so that PartChanged stays quiet.
    /// </summary>
    protected bool UpdatingFromSourceSoNoSignalViewChange { get; set; }

    public virtual void PartChanged()
    {
        if (!UpdatingFromSourceSoNoSignalViewChange)
            ChangeModel = true;
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
