/*
 * Message carrying a field editor to copy, with a flag for a format copy; a null editor throws.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class CopyFieldMessage : FieldMessage
    {
        public CopyFieldMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel, bool isFormat)
            : base(viewModel)
        {
            IsFormat = isFormat;
        }

        public bool IsFormat { get; }
    }
}
