/*
 * Message naming one field editor to delete; a null editor throws.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class DeleteFieldMessage : FieldMessage
    {
        public DeleteFieldMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
