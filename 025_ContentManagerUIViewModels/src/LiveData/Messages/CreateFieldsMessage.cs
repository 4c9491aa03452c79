/*
 * Message carrying a set of field editors together with a band editor; a null sequence or a null
 * band throws ArgumentNullException.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class CreateFieldsMessage : FieldsMessage
    {
        public BandEditorViewModel BandViewModel { get; }

        public CreateFieldsMessage(IEnumerable<ViewModels.LiveData.Fields.FieldEditorViewModel> fields, BandEditorViewModel bandViewModel)
            : base(fields)
        {
            BandViewModel = bandViewModel ?? throw new ArgumentNullException(nameof(bandViewModel));
        }
    }
}
