/*
 * Edits a width and height pair for a multi-selection through a SizeAggregator, exposing width as
 * LeftText and height as RightText. Each text shows the part's number only while every selected
 * item shares it, and is empty otherwise. Setting a text parses an integer, writes it to the part
 * and marks that part as shared across the selection. UpdateView refreshes the label from the
 * property spec and raises notifications for all four bound values before the base update.
 */
using ContentManager.UI.Shared.ComponentModel;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class SizeViewModel : BasePropertyViewModel
{
    /// <summary>
    /// Every getter and setter below checks for a SizeAggregator. With any other aggregator the
    /// getters return "" or true and the setters do nothing.
    /// </summary>
    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new SizeAggregator();
    }

    public string LeftText
    {
        get
        {
            var returnValue = string.Empty;
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                returnValue = GetText(aggregator.WidthPart);
            }

            return returnValue;
        }
        set
        {
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                SetText(aggregator.WidthPart, value, nameof(LeftText), nameof(AllSelectedLeftEqual));
            }
        }
    }

    public string RightText
    {
        get
        {
            var returnValue = string.Empty;
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                returnValue = GetText(aggregator.HeightPart);
            }

            return returnValue;
        }
        set
        {
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                SetText(aggregator.HeightPart, value, nameof(RightText), nameof(AllSelectedRightEqual));
            }
        }
    }
    public bool AllSelectedLeftEqual
    {
        get
        {
            var returnValue = true;
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                returnValue = aggregator.WidthPart.AllSelectedHaveEqualValue;
            }

            return returnValue;
        }
    }
    public bool AllSelectedRightEqual
    {
        get
        {
            var returnValue = true;
            if(PropertyAggregator is SizeAggregator aggregator)
            {
                returnValue = aggregator.HeightPart.AllSelectedHaveEqualValue;
            }

            return returnValue;
        }
    }

    private static string GetText(SizePartAggregator ppa)
    {
        // A mixed selection shows a blank box. For example, widths 100 and 200 give "".
        return ppa.AllSelectedHaveEqualValue ? ppa.Value.ToString() : string.Empty;
    }

    private void SetText(SizePartAggregator ppa, string newValue, string propertyText, string propertyAllSame)
    {
        if(int.TryParse(newValue, out int value))
        {
            // Holds the part's state from before this edit: true if the selection already agreed.
            bool allEqualWasChanged = ppa.AllSelectedHaveEqualValue;
            ppa.AllSelectedHaveEqualValue = true;
            // For example, if the selection mixes 100 and 200, the part holds 100 and the user
            // types 100, this branch is taken.
            if(!allEqualWasChanged && ppa.Value == value)
            {
                // The part's setter sees no change when the number is the one it already holds,
                // yet the differing items must still take it.
                PropertyAggregator.PartChanged();
            }
            ppa.Value = value;
            // This only fires when the part goes from mixed to shared, because the flag was just
            // forced to true.
            if(allEqualWasChanged != ppa.AllSelectedHaveEqualValue)
            {
                OnPropertyChanged(propertyAllSame);
            }
        }
        else
        {
            // For example, "12.5" or an empty box fails int.TryParse, so nothing is stored.
            OnPropertyChanged(propertyText); //not a valid number; restore the old one.
        }
    }

    bool _showLabel;
    string _label;
    
    public bool ShowLabel
    {
        get { return _showLabel; }
        set
        {
            SetProperty(ref _showLabel, value);
            // Label's getter reads ShowLabel, so it must be re-announced whenever the flag
            // changes.
            OnPropertyChanged(nameof(Label));
        }
    }


    public string Label
    {
        // Hiding the label keeps _label, so showing it again brings the same text back.
        get { return ShowLabel ? _label : ""; }
        set
        {
            _label = value;
            OnPropertyChanged(nameof(Label));
        }
    }


    protected override void UpdateView()
    {
        string? label  = PropertySpec?.PropertySpecByName(PropertyName)?.Description;

        if(string.IsNullOrEmpty(label))
        {
            // A missing or empty description becomes a single space.
            label = " ";
        }

        Label = label;
        // The size notifications are raised only for a SizeAggregator, but the label is refreshed
        // either way.
        if (PropertyAggregator is SizeAggregator)
        {
            OnPropertyChanged(nameof(LeftText));
            OnPropertyChanged(nameof(RightText));
            OnPropertyChanged(nameof(AllSelectedLeftEqual));
            OnPropertyChanged(nameof(AllSelectedRightEqual));
        }

        base.UpdateView();
    }
}
