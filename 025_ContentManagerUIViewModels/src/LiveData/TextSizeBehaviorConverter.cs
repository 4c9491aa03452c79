/*
 * Maps text size behaviors to display labels and back through two arrays matched by index; for
 * example, ShrinkToFit at index 1 pairs with "Shrink to fit".
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.LiveData;

public static class TextSizeBehaviorConverter
{
    private static readonly TextSizeBehavior[] _values =
    [
        TextSizeBehavior.Fixed,
        TextSizeBehavior.ShrinkToFit,
        TextSizeBehavior.GrowToFit,
    ];

    private static readonly string[] _displayValues =
    [
        "Fixed",
        "Shrink to fit",
        "Grow to fit"
    ];

    public static string DisplayValue(TextSizeBehavior value)
    {
        // A value missing from the array gives index -1, which throws IndexOutOfRangeException.
        return _displayValues[Array.IndexOf(_values, value)];
    }

    public static TextSizeBehavior Value(string displayValue)
    {
        return _values[Array.IndexOf(_displayValues, displayValue)];
    }
}
