/*
 * Represents one axis, X or Y, of a PointAggregator's Point. It reads and writes that field on the
 * parent directly and records whether every selected item shares the value. Update copies a source
 * part's value and flag, while Aggregate folds another item's part into this one. Each returns
 * whether the shown state changed.
 */
namespace ContentManager.UI.ViewModels.PropertyPanel;

public class PointPartAggregator
{
    private readonly PointAggregator _pointAggregator;

    public enum PartEnum
    {
        X,
        Y
    }

    private PartEnum PartType { get; }

    public PointPartAggregator(PointAggregator aggregator, PartEnum part, bool allSelectedAreEqual)
    {
        _pointAggregator = aggregator;
        PartType = part;
        AllSelectedHaveEqualValue = allSelectedAreEqual;
    }

    public int Value
    {
        // The part gets Point's value
        get => PartType == PartEnum.X ? _pointAggregator.Point.X : _pointAggregator.Point.Y;
        // The part sets the point value.
        set
        {
            if (value != Value)
            {
                if (PartType == PartEnum.X)
                {
                    // Point is a public struct field on the parent, so this assignment changes the
                    // parent's stored Point in place.
                    _pointAggregator.Point.X = value;
                }
                else
                {
                    _pointAggregator.Point.Y = value;
                }

                // The parent is only notified when the number actually changes.
                _pointAggregator?.PartChanged();
            }
        }
    }

    public bool AllSelectedHaveEqualValue { get; set; }

    public bool Update(PointPartAggregator wrapper)
    {
        return Update(wrapper.Value, wrapper.AllSelectedHaveEqualValue);
    }

    private bool Update(int newValue, bool allEqual)
    {
        bool ret = false;

        // We are updating our value from selected property.
        if (allEqual || AllSelectedHaveEqualValue) // if new values are different OR old values were different
        {
            // When both the old and new states are mixed, the result stays false whatever the
            // numbers are, because mixed values show no number. Going from shared 5 to shared 7
            // returns true.
            ret = (AllSelectedHaveEqualValue != allEqual || Value != newValue);
        }

        AllSelectedHaveEqualValue = allEqual;
        // The value is copied even when it is mixed, so the part still holds a number for later
        // comparisons.
        Value = newValue;
        return ret;
    }

    public bool Aggregate(PointPartAggregator part)
    {
        bool ret = false;
        if (AllSelectedHaveEqualValue || part.AllSelectedHaveEqualValue)
        {
            ret = (AllSelectedHaveEqualValue != part.AllSelectedHaveEqualValue || Value != part.Value);
        }
        // This keeps its own Value and only narrows the flag. A shared 5 combined with a shared 7
        // becomes mixed and returns true, while a shared 5 combined with a shared 5 stays shared
        // and returns false.
        AllSelectedHaveEqualValue = AllSelectedHaveEqualValue && part.AllSelectedHaveEqualValue && (Value == part.Value);
        return ret;
    }
}
