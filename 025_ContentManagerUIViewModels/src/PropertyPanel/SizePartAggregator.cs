/*
 * Represents one dimension, width or height, of a SizeAggregator's Size. It reads and writes that
 * field on the parent directly and records whether every selected item shares the value. Update
 * copies a source part, while Aggregate narrows this part with another item's. Each returns
 * whether the shown state changed.
 */
namespace ContentManager.UI.ViewModels.PropertyPanel;

public class SizePartAggregator
{
    private readonly SizeAggregator _sizeAggregator;

    public enum PartEnum
    {
        Width,
        Height
    }

    private PartEnum PartType { get; }

    public SizePartAggregator(SizeAggregator aggregator, PartEnum part, bool allSelectedAreEqual)
    {
        _sizeAggregator = aggregator;
        PartType = part;
        AllSelectedHaveEqualValue = allSelectedAreEqual;
    }

    public int Value
    {
        // The part gets Size's value
        get => PartType == PartEnum.Width ? _sizeAggregator.Size.Width : _sizeAggregator.Size.Height;
        // The part sets the size value.
        set
        {
            if (value != Value)
            {
                if (PartType == PartEnum.Width)
                {
                    // Size is a public struct field on the parent, so this assignment changes it
                    // in place.
                    _sizeAggregator.Size.Width = value;
                }
                else
                {
                    _sizeAggregator.Size.Height = value;
                }

                // The parent is only notified when the number actually changes.
                _sizeAggregator?.PartChanged();
            }
        }
    }

    public bool AllSelectedHaveEqualValue { get; set; }

    public bool Update(SizePartAggregator wrapper)
    {
        return Update(wrapper.Value, wrapper.AllSelectedHaveEqualValue);
    }

    private bool Update(int newValue, bool allEqual)
    {
        bool ret = false;

        // When both the old and new states are mixed, nothing visible changes, so the result stays
        // false. Going from a shared 200 to a shared 240 returns true.
        if (allEqual || AllSelectedHaveEqualValue)
        {
            ret = (AllSelectedHaveEqualValue != allEqual || Value != newValue);
        }

        AllSelectedHaveEqualValue = allEqual;
        // The number is copied even when it is mixed, so later comparisons have a value.
        Value = newValue;
        return ret;
    }

    public bool Aggregate(SizePartAggregator part)
    {
        bool ret = false;
        if (AllSelectedHaveEqualValue || part.AllSelectedHaveEqualValue)
        {
            ret = (AllSelectedHaveEqualValue != part.AllSelectedHaveEqualValue || Value != part.Value);
        }
        // This keeps its own Value and only narrows the flag. A shared 200 combined with a shared
        // 240 becomes mixed and returns true.
        AllSelectedHaveEqualValue = AllSelectedHaveEqualValue && part.AllSelectedHaveEqualValue && (Value == part.Value);
        return ret;
    }
}
