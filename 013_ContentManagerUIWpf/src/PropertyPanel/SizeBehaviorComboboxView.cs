using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// A text field's size behaviour (fit, grow...) switched on beside its options.
/// </summary>
public class SizeBehaviorComboboxView : CheckedComboboxView
{
    public SizeBehaviorComboboxView(bool allowGrow) : base(new SizeBehaviorViewModel(allowGrow))
    {
        BoxBtn.Width = double.NaN;
    }
}
