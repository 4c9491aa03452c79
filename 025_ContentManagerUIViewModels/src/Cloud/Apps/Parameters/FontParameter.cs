/*
 * Font-choice parameter that uses a dedicated editor and the "cloud-font" format in the schema,
 * and requires a non-blank value.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class FontParameter : ParameterBase
    {
        public FontParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override string Format => "cloud-font";

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new FontParameterEditorViewModel(viewModel);

        public override void ValidateValue(ParameterValueViewModel value)
        {
            // A whitespace-only value counts as missing and adds DefaultRequired.
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
            }
        }
    }
}
