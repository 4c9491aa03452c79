/*
 * Base for messages about a single field editor; the constructor throws on null, so ViewModel is
 * never null.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public abstract class FieldMessage
    {
        public ViewModels.LiveData.Fields.FieldEditorViewModel ViewModel { get; }

        protected FieldMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel)
        {
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }
    }
}
