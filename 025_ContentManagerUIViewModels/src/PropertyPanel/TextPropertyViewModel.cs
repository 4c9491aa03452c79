using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// The view model that Data ticker controls in the UI should use.
/// </summary>
public class TextPropertyViewModel : BasePropertyViewModel
{
    /// <inheritdoc />
    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new StringAggregator();
    }

    /// <summary>
    /// The text this control has. If in the aggregate the control has more than one text this value will be an empty
    /// string.
    /// </summary>
    public string Text
    {
        get
        {
            return PropertyAggregator is StringAggregator texAggregator
                ? texAggregator.Text
                : string.Empty
            ;
        }
        set
        {
            if(PropertyAggregator is StringAggregator texAggregator)
            {
                bool allSelectedValueIsChangingTo = texAggregator.AllSelectedHaveEqualValue;
                texAggregator.Text = value;

                if(allSelectedValueIsChangingTo != texAggregator.AllSelectedHaveEqualValue)
                {
                    OnPropertyChanged(nameof(AllSelectedEqual));
                }
            }
        }
    }

    public IFieldsRetriever? Retriever => (PropertyAggregator as StringAggregator)?.Retriever;

    /// <summary>
    /// If <see langword="true"/>, than all the "text" values are the same. Otherwise, at least one of the "text" values is different and what is displayed shows uniqueness.
    /// </summary>
    public bool AllSelectedEqual
    {
        get
        {
            // When the aggregator is of another type, the values count as equal, so no mixed state
            // is shown.
            return PropertyAggregator is not StringAggregator texAggregator || texAggregator.AllSelectedHaveEqualValue;
        } 
    }
    
    /// <inheritdoc />
    protected override void UpdateView()
    {
        if(PropertyAggregator is StringAggregator)
        {
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(AllSelectedEqual));
            // Retriever is read through the aggregator, so it has to be raised here for bindings
            // to pick up a retriever that Aggregate or Update replaced.
            OnPropertyChanged(nameof(Retriever));
        }

        base.UpdateView();
    }
}
