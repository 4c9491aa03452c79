/*
 * Offers four paging styles in a combobox with a check state, and disables the styles that clash
 * with the current band layout behavior. UpdateFields clears the selection, reads "Band Layout
 * Behavior" from PropertySpec to set selectability, and then sets IsChecked and the selection from
 * PropertyObject. The public UpdateFromDependent overload also accepts layout values from outside.
 * When the current choice becomes disabled, it silently moves the selection to the first
 * selectable option.
 */
using static ContentManager.DataModel.EventListContent;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class PagingBehaviorViewModel : ComboboxViewModel<PagingType>, IPropertyDependentViewModel
{
    protected override PagingType NoneValue => PagingType.None;
    protected override PagingType DefaultValue => PagingType.Horizontal;

    protected override void CreateOptions()
    {
        CustomOptions = new[]
        {
            new ItemWrapper {Value = PagingType.Horizontal, DisplayName = "Horizontal Swipe"},
            new ItemWrapper {Value = PagingType.Vertical, DisplayName = "Vertical Swipe"},
            new ItemWrapper {Value = PagingType.HorizontalContinuous, DisplayName = "Horizontal Scroll (Continuous)"},
            new ItemWrapper {Value = PagingType.VerticalContinuous, DisplayName = "Vertical Scroll (Continuous)"}
        };
        _selectedOption = CustomOptions[0];
    }

    protected override void UpdateFields()
    {
        // Disabled choices are set from the band layout first, so the restored selection can be
        // checked against them. The previous object's selection is dropped first, so it is
        // neither checked nor pushed to this object.
        _selectedOption = null;
        UpdateFromDependent("Band Layout Behavior");
        if (PropertyObject is PagingType pt)
        {
            // PagingType.None shows as unchecked, and every other paging type shows as checked.
            SetProperty(ref _isChecked, pt != PagingType.None, nameof(IsChecked));
            _selectedOption = Find(pt);
        }
        else
        {
            // A PropertyObject that is not a PagingType, including null, leaves the box unchecked
            // with no selection.
            SetProperty(ref _isChecked, false, nameof(IsChecked));
            _selectedOption = null;
        }

        base.UpdateFields();
    }

    private void UpdateFromDependent(string propertyName)
    {
        if (PropertySpec != null)
        {
            UpdateFromDependent(propertyName, PropertySpec.GetValue(propertyName));
        }
    }

    public void UpdateFromDependent(string propertyName, object propertyValue)
    {
        if (propertyName == "Band Layout Behavior")
        {
            // The value must be a boxed LiveDataBandTransverseLayoutBehavior, or this cast throws.
            LiveDataBandTransverseLayoutBehavior layout = (LiveDataBandTransverseLayoutBehavior)propertyValue;
            foreach (ItemWrapper item in CustomOptions)
            {
                // These are the same pairs that LayoutBehaviorViewModel blocks from its side.
                // DesignedSizeTile disables "Vertical Scroll (Continuous)", while
                // DesignedSizeTileHorizontal or Stretch disables "Horizontal Scroll (Continuous)".
                if (layout == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile)
                {
                    item.IsSelectable = item.Value != PagingType.VerticalContinuous;
                }
                else if (layout == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal
                         || layout == LiveDataBandTransverseLayoutBehavior.Stretch)
                {
                    item.IsSelectable = item.Value != PagingType.HorizontalContinuous;
                }
                else
                {
                    item.IsSelectable = true;
                }
            }
        }
        // This check runs for any property name and reports no message. Horizontal and Vertical
        // Swipe are never disabled, so a selectable fallback always exists.
        if (Option != null && !Option.IsSelectable)
        {
            Option = FirstSelectableOption;
        }
    }
}
