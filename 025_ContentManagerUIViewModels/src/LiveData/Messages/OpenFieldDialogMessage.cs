/*
 * Message naming a dialog to open for a field editor; the editor must be non-null, but the dialog
 * name may be null.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class OpenFieldDialogMessage : FieldMessage
    {
        public string DialogName { get; }

        public OpenFieldDialogMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel, string dialogName)
            : base(viewModel)
        {
            DialogName = dialogName;
        }
    }
}
