/*
 * Asks to change a field editor's item type to FieldType; both values are fixed when the message
 * is created.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangeFieldTypeMessage : FieldMessage
{
    public ChangeFieldTypeMessage(FieldEditorViewModel viewModel, FieldItemType fieldType)
        : base(viewModel)
    {
        FieldType = fieldType;
    }

    public FieldItemType FieldType
    {
        get;
    }
}
