/*
 * Checked combobox backed by a new PagingBehaviorViewModel, with its button auto-sized through a
 * NaN width.
 */
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.Wpf.PropertyPanel;
public class PagingBehaviorComboboxView : CheckedComboboxView
{
    public PagingBehaviorComboboxView() : base(new PagingBehaviorViewModel())
    {
        BoxBtn.Width = double.NaN;
    }
}
