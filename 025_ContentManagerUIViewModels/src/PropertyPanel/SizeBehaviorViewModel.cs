/*
 * Offers the TextSizeBehavior values in a combobox, leaving out Grow unless allowGrow is set, and
 * edits them across selections through a SizeBehaviorAggregate. UpdateFields shows no selection
 * when the selected items differ. Choosing an option writes SizeBehavior, which marks every item
 * as sharing it and signals the change. AllSelectedEqual is re-raised whenever that shared state
 * flips.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class SizeBehaviorViewModel : ComboboxViewModel<TextSizeBehavior>
{
    private readonly bool _allowGrow;

    public SizeBehaviorViewModel(bool allowGrow)
    {
        _allowGrow = allowGrow;
        // The options depend on _allowGrow, which is only assigned in this constructor, so they
        // are built again here.
        CreateOptions();
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new SizeBehaviorAggregate(TextSizeBehavior.Wrap, true);
    }

    protected override void CreateOptions()
    {
        var iw = new List<ItemWrapper>();
        foreach (TextSizeBehavior behavior in Enum.GetValues(typeof(TextSizeBehavior)))
        {
            if (behavior != TextSizeBehavior.Grow || _allowGrow)
            {
                iw.Add( new ItemWrapper{Value = behavior, DisplayName = TextSizeBehaviorConverter.DisplayValue(behavior)} );
            }
        }
        CustomOptions = iw.ToArray();
        // The first enum value that is not filtered out is the default choice.
        _selectedOption = CustomOptions[0];
    }

    public bool AllSelectedEqual
    {
        get
        {
            var ret = true;
            // Are they bot the same
            if (PropertyAggregator is SizeBehaviorAggregate ptrAgg)
            {
                ret = ptrAgg.AllSelectedHaveEqualValue;
            }
            return ret;
        }
    }
    public override ItemWrapper Option
    {
        get => base.Option;
        set
        {
            // Without a SizeBehaviorAggregate, the selection is not stored at all.
            if (PropertyAggregator is SizeBehaviorAggregate ptrAgg)
            {
                bool curEqual = ptrAgg.AllSelectedHaveEqualValue;
                _selectedOption = value;
                if (_selectedOption != null)
                {
                    // Example: items are mixed and the user picks Wrap. The setter sees the flag
                    // is false, sets it true and calls PartChanged, and the flag flip then raises
                    // AllSelectedEqual.
                    ptrAgg.SizeBehavior = _selectedOption.Value;
                }
                // Indicator may need to change
                if (curEqual != ptrAgg.AllSelectedHaveEqualValue)
                {
                    OnPropertyChanged(nameof(AllSelectedEqual));
                }
            }
        }
    }

    protected override void UpdateFields()
    {
        if (PropertyAggregator is SizeBehaviorAggregate ptrAgg)
        {
            // A null selection leaves the combobox blank while the selected items differ.
            _selectedOption = ptrAgg.AllSelectedHaveEqualValue ? Find(ptrAgg.SizeBehavior) : null;
            OnPropertyChanged(nameof(AllSelectedEqual));
        }
        base.UpdateFields();
    }
}
