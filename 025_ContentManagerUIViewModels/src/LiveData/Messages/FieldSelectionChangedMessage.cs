/*
 * Message that a field's selection changed, carrying the field editor and a band editor; a null
 * for either one throws.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class FieldSelectionChangedMessage : FieldMessage
    {
        public FieldSelectionChangedMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel, BandEditorViewModel bandViewModel)
            : base(viewModel)
        {
            BandViewModel = bandViewModel ?? throw new ArgumentNullException(nameof(bandViewModel));
        }

        public BandEditorViewModel BandViewModel { get; }
    }
}
