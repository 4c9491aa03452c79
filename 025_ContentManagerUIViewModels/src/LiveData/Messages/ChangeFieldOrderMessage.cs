/*
 * Asks to change a field editor's stacking order; BringToFront chooses the direction.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangeFieldOrderMessage : FieldMessage
{
    public bool BringToFront { get; }

    public ChangeFieldOrderMessage(FieldEditorViewModel viewModel, bool bringToFront)
        : base(viewModel)
    {
        BringToFront = bringToFront;
    }
}
