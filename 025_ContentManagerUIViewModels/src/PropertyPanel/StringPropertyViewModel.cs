using ContentManager.UI.Shared.ComponentModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// ViewModel for the controls made up of label-value-pairs where the values are text strings.
/// </summary>
public class StringPropertyViewModel : BasePropertyViewModel
{
    /// <inheritdoc />
    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new StringAggregator();
    }

    /// <summary>
    /// The text the control is using for its "value".
    /// </summary>
    public string Text
    {
        get 
        {
            var returnValue = string.Empty;
            if(PropertyAggregator is StringAggregator texAggregator)
            {
                returnValue = texAggregator.Text;
            }

            return returnValue;
        }
        set
        { 
            if(PropertyAggregator is StringAggregator texAggregator)
            {
                
                // Holds the flag before the edit so AllSelectedEqual is raised only when it
                // actually flips.
                var allSelectedValueIsChangingTo = texAggregator.AllSelectedHaveEqualValue;
                texAggregator.Text = value;

                if(allSelectedValueIsChangingTo != texAggregator.AllSelectedHaveEqualValue)
                {
                    OnPropertyChanged(nameof(AllSelectedEqual));
                }
            }
        }
    }

    /// <summary>
    /// If <see langword="true"/>, than all the "text" values are the same. Otherwise, at least one of the "text" values is different and what is displayed shows uniqueness.
    /// </summary>
    public bool AllSelectedEqual
    {
        get
        {
            bool returnValue = true;
            if(PropertyAggregator is StringAggregator texAggregator)
            {
                returnValue = texAggregator.AllSelectedHaveEqualValue;
            }
            return returnValue;
        } 
    }

    string _label;

    /// <summary>
    /// The current text to use in the label control visually paired with the "value".
    /// </summary>
    public string Label
    {
        get => _label;
        set
        {
            _label  = value;
            OnPropertyChanged(nameof(Label));
        }
    }

    /// <inheritdoc />
    protected override void UpdateView()
    {
        // Label, Text and AllSelectedEqual are refreshed only while a StringAggregator is present.
        if(PropertyAggregator is StringAggregator)
        {
            PropertySpec? spec = PropertySpec?.PropertySpecByName(PropertyName);
            Label = spec?.Description;
            if(string.IsNullOrEmpty(Label))
            {
                // Blank padding instead of an empty string keeps the label column width when the
                // spec has no description.
                Label = "        ";
            }
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(AllSelectedEqual));
        }
        base.UpdateView();
    }
}
