using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// The band's layout behaviour across the layout, switched on beside its options.
/// </summary>
public class LayoutBehaviorComboboxView : CheckedComboboxView
{
    public LayoutBehaviorComboboxView() : base(new LayoutBehaviorViewModel())
    {
        BoxBtn.Width = double.NaN;
    }
}
