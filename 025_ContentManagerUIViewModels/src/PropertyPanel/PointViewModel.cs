/*
 * Edits a point as two integer text boxes, Left for X and Right for Y, across one or more selected
 * items through a PointAggregator. A box shows empty when the selected values differ, and the
 * AllSelected flags drive the same-or-different indicator. Typing a valid number marks that axis
 * as shared, writes the value into the aggregator part and calls UpdateFromSource. Invalid text is
 * rejected by re-raising the text property. The label is returned only while ShowLabel is true.
 */
using ContentManager.UI.Shared.PropertyPanel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class PointViewModel : BasePropertyViewModel
{
    private bool _showLabel;

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new PointAggregator();
    }

    #region Left and Right properties

    public string LeftText
    {
        get
        {
            var ret = string.Empty;

            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                ret = GetText(ptrAgg.XPart);
            }

            return ret;
        }
        set
        {
            // User has typed in a value
            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                // With no PointAggregator in place, the typed value is dropped.
                SetText(ptrAgg.XPart, value, nameof(LeftText), nameof(AllSelectedLeftEqual));
            }
        }
    }

    public string RightText
    {
        get
        {
            var ret = string.Empty;

            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                ret = GetText(ptrAgg.YPart);
            }

            return ret;
        }
        set
        {
            // User has typed in a value
            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                SetText(ptrAgg.YPart, value, nameof(RightText), nameof(AllSelectedRightEqual));
            }
        }
    }

    public bool AllSelectedLeftEqual
    {
        get
        {
            // With no PointAggregator, the value counts as shared, so no different-values
            // indicator shows.
            var ret = true;
            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                ret = ptrAgg.XPart.AllSelectedHaveEqualValue;
            }

            return ret;
        }
    }

    public bool AllSelectedRightEqual
    {
        get
        {
            var ret = true;
            var ptrAgg = PropertyAggregator as PointAggregator;
            if (ptrAgg != null)
            {
                ret = ptrAgg.YPart.AllSelectedHaveEqualValue;
            }

            return ret;
        }
    }

    #endregion

    private static string GetText(PointPartAggregator ppa)
    {
        string ret = string.Empty;

        // Mixed values show as empty text rather than as the number the part happens to hold.
        if (ppa.AllSelectedHaveEqualValue)
        {
            ret = ppa.Value.ToString();
        }

        return ret;
    }

    private void SetText(PointPartAggregator ppa, string newValue, string propertyText, string propertyAllSame)
    {
        // only to set unique values or all the same - ignore the originals
        if (int.TryParse(newValue, out var newVal))
        {
            bool wasAllSame = ppa.AllSelectedHaveEqualValue;
            // The part is marked shared before the write, so the new number applies to every
            // selected item.
            ppa.AllSelectedHaveEqualValue = true;
            // Example: three items have X values of 10, 20 and 10, and the part holds 10 but is
            // mixed. Typing 10 leaves the Value setter seeing no change, so PartChanged is raised
            // here to still send 10 to the item at 20.
            if (!wasAllSame && ppa.Value == newVal)
            {
                // The part's setter sees no change when the number is the one it already holds,
                // yet the differing items must still take it.
                PropertyAggregator.PartChanged();
            }
            ppa.Value = newVal;
            UpdateFromSource();
            // If only the boolean changed as a result of the update we should signal
            // to redraw the different/same indicator we aggregate to the control.
            if (wasAllSame != ppa.AllSelectedHaveEqualValue)
            {
                // The flag is compared after UpdateFromSource runs, against the value captured
                // before the edit.
                OnPropertyChanged(propertyAllSame);
            }
        }
        else
        {
            // Unparseable text is not stored. Raising the text property makes the bound box
            // re-read the getter and show the previous number, or empty when the values are mixed.
            OnPropertyChanged(propertyText);
        }
    }

    #region Label Support

    public bool ShowLabel
    {
        get => _showLabel;
        set
        {
            SetProperty(ref _showLabel, value);
            // Label's getter depends on ShowLabel, so Label must be re-raised whenever ShowLabel
            // changes.
            OnPropertyChanged(nameof(Label));
        }
    }

    private string _label;

    public string Label
    {
        get => ShowLabel ? _label : "";
        set
        {
            _label = value;
            // The stored label changes even while hidden, and it appears once ShowLabel becomes
            // true.
            OnPropertyChanged(nameof(Label));
        }
    }

    #endregion

    protected override void UpdateView()
    {
        // The texts and flags are computed on read, so raising them here makes the view pull fresh
        // values from the aggregator.
        if (PropertyAggregator is PointAggregator)
        {
            OnPropertyChanged(nameof(LeftText));
            OnPropertyChanged(nameof(RightText));
            OnPropertyChanged(nameof(AllSelectedLeftEqual));
            OnPropertyChanged(nameof(AllSelectedRightEqual));
        }

        base.UpdateView();
    }
}
