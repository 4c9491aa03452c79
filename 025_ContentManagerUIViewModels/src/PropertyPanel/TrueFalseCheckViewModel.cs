using ContentManager.UI.Shared.ComponentModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// A view model that encapsulates controls that deal with "Boolean" type values.
/// </summary>
public class TrueFalseCheckViewModel : BasePropertyViewModel
{
    bool _isChecked;

    string _label;

    /// <inheritdoc />
    protected override IPropertyAggregator? CreateNewAggregator()
    {
        // Has no aggregator; the checked value goes straight through PropertyObject.
        return null;
    }

    /// <summary>
    /// If <see langword="true"/>, then the control that is bound to this property is "checked". If <see langword="false"/>, the
    /// control is unchecked.
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            SetProperty(ref _isChecked, value);
            // Every toggle writes the value and pushes it to the source right away.
            PropertyObject = value;
            PushToSource();
        }
    }

    /// <summary>
    /// The text that is displayed visually paired with the <see cref="IsChecked"/> property.
    /// </summary>
    public string Label
    {
        get { return _label; }
        set
        {
            SetProperty(ref _label, value);
        }
    }


    /// <inheritdoc />
    protected override void UpdateView()
    {
        // Writes the backing field via SetProperty so the view is notified, while the IsChecked
        // setter, which would push the value back to the source, is bypassed. The cast throws when
        // PropertyObject is null or not a bool.
        SetProperty(ref _isChecked, (bool)PropertyObject, nameof(IsChecked));
        PropertySpec? spec = PropertySpec?.PropertySpecByName(PropertyName);
        Label = spec?.Description;
        if(string.IsNullOrEmpty(Label))
        {
            Label = "        ";
        }
        base.UpdateView();
    }

}
