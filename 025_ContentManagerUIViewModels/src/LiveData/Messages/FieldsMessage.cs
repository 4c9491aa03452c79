/*
 * Base for messages about several field editors; a null sequence throws, but an empty sequence is
 * accepted and its items are not checked.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public abstract class FieldsMessage
    {
        protected FieldsMessage(IEnumerable<ViewModels.LiveData.Fields.FieldEditorViewModel> fields)
        {
            Fields = fields ?? throw new ArgumentNullException(nameof(fields));
        }

        public IEnumerable<ViewModels.LiveData.Fields.FieldEditorViewModel> Fields { get; }
    }
}
