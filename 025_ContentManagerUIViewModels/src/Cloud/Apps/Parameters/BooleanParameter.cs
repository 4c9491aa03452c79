/*
 * Boolean kind of app parameter. It supplies its editor and visibility expression, checks that a
 * value is present and parses as a boolean, and turns the stored text into a bool for output.
 * Validation adds messages to the value view model instead of throwing.
 */
using System;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class BooleanParameter : ParameterBase
    {
        public BooleanParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        protected override string Type => "boolean";
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new BooleanParameterEditorViewModel(viewModel);

        public override void ValidateValue(ParameterValueViewModel value)
        {
            // A blank value gets only the required-default message, and the return skips the parse
            // check, so one message appears, not two.
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
                return;
            }

            if (!bool.TryParse(value.Value, out _))
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
        }

        public override object ValueFromValueViewModel(ParameterValueViewModel value)
        {
            if (value.Value == null) throw new ArgumentException(nameof(value));
            // The parse result is ignored, so text that does not parse yields false rather than an
            // error; ValidateValue is what reports such text.
            bool.TryParse(value.Value, out var result);

            return result;
        }

        protected override VisibilityExpression CreateVisibilityExpression() => new BooleanVisibilityExpression(UndoManager);
    }
}
