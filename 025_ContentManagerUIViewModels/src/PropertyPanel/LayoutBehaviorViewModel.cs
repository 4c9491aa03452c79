/*
 * Offers the four band layout behaviors in a combobox and disables the ones that clash with the
 * current paging behavior. UpdateFields clears the selection, reads "Paging Behavior" from
 * PropertySpec to set which options are selectable, then restores the selection from
 * PropertyObject, or "As Designed" when it is null. The public UpdateFromDependent overload also
 * accepts a paging value from outside. When that value disables the current choice, it moves the
 * selection to the first selectable option and reports the change through ParseError.
 */
using System;
using ContentManager.DataModel;
using ContentManager.UI.Shared.PropertyPanel;
using static ContentManager.DataModel.EventListContent;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class LayoutBehaviorViewModel : ComboboxViewModel<LiveDataBandTransverseLayoutBehavior>, IPropertyDependentViewModel
{
    protected override void CreateOptions()
    {
        CustomOptions = new[]
        {
            new ItemWrapper
            {
                Value = LiveDataBandTransverseLayoutBehavior.DesignedSize,
                DisplayName = "As Designed"
            },
            new ItemWrapper
            {
                Value = LiveDataBandTransverseLayoutBehavior.DesignedSizeTile,
                DisplayName = "Tile to Fill Vertically"
            },
            new ItemWrapper
            {
                Value = LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal,
                DisplayName = "Tile to Fill Horizontally"
            },
            new ItemWrapper
            {
                Value = LiveDataBandTransverseLayoutBehavior.Stretch,
                DisplayName = "Stretch to Fit"
            }
        };
        // Starts on "As Designed" until UpdateFields restores the stored value.
        _selectedOption = CustomOptions[0];
    }

    protected override void UpdateFields()
    {
        // Selectability is refreshed before the selection is restored, so the stored value is
        // matched against current rules. The previous object's selection is dropped first, so it is
        // neither checked nor pushed to this object.
        _selectedOption = null;
        UpdateFromDependent("Paging Behavior");
        if (PropertyObject != null)
        {
            // The cast requires PropertyObject to hold a boxed
            // LiveDataBandTransverseLayoutBehavior.
            _selectedOption = Find((LiveDataBandTransverseLayoutBehavior)PropertyObject);
        }
        else
        {
            _selectedOption = Find(LiveDataBandTransverseLayoutBehavior.DesignedSize);
        }
        base.UpdateFields();
    }

    private void UpdateFromDependent(string propertyName)
    {
        if (PropertySpec != null)
        {
            // Without a PropertySpec, selectability stays as it was last set.
            UpdateFromDependent(propertyName, PropertySpec.GetValue(propertyName));
        }
    }

    public void UpdateFromDependent(string propertyName, object propertyValue)
    {
        if (propertyName == "Paging Behavior")
        {
            // The value must be a boxed PagingType, or this cast throws.
            PagingType pagingType = (PagingType)propertyValue;
            foreach (ItemWrapper option in CustomOptions)
            {
                // For VerticalContinuous, only "Tile to Fill Vertically" is disabled. For
                // HorizontalContinuous, "Tile to Fill Horizontally" and "Stretch to Fit" are
                // disabled, which leaves "As Designed" and "Tile to Fill Vertically". Every other
                // paging type enables all four.
                if (pagingType == PagingType.VerticalContinuous)
                {
                    option.IsSelectable = option.Value != LiveDataBandTransverseLayoutBehavior.DesignedSizeTile;
                }
                else if (pagingType == PagingType.HorizontalContinuous)
                {
                    option.IsSelectable = option.Value != LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal
                                          && option.Value != LiveDataBandTransverseLayoutBehavior.Stretch;
                }
                else
                {
                    option.IsSelectable = true;
                }
            }
            // During UpdateFields the selection was cleared beforehand, so this branch only fires
            // for a live paging change made while an option is already chosen.
            if (Option != null && !Option.IsSelectable)
            {
                // DesignedSize is never disabled by any branch above, so at least one selectable
                // option remains to fall back on.
                Option = FirstSelectableOption;
                ParseError?.Invoke($"Layout Behavior and Paging Styles are incompatible.{Environment.NewLine}Your Layout Behavior has been changed to '{Option.DisplayName}'.");
            }
        }
    }
}
