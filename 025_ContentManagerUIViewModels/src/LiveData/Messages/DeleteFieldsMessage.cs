/*
 * Message naming several field editors to delete; a null sequence throws ArgumentNullException.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class DeleteFieldsMessage : FieldsMessage
    {
        public DeleteFieldsMessage(IEnumerable<ViewModels.LiveData.Fields.FieldEditorViewModel> fields)
            : base(fields)
        {
        }
    }
}
