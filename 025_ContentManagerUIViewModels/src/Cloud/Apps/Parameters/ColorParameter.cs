/*
 * Color kind of parameter, marked with the "cloud-color" format. Validation needs a non-blank
 * value that starts with '#' and is exactly 7 or 9 characters long. The 7-character form is
 * widened with an "FF" pair, and then Forms.ColorFromText decides whether the text is a color.
 * Visibility rules for colors reuse string pattern matching.
 */
using System.Drawing;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using ContentManager.Util;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class ColorParameter : ParameterBase
    {
        public ColorParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override string Format => "cloud-color";

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new ColorParameterEditorViewModel(viewModel);
        
        public override void ValidateValue(ParameterValueViewModel value)
        {
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
                return;
            }

            // Any other shape, such as "12AB34" or "#ABC", goes straight to the else branch as
            // invalid.
            if (value.Value[0] == '#' && (value.Value.Length == 7 || value.Value.Length == 9))
            {
                //Adding FF to what is passed in, so that color received in the Json is same even if our UI doesn't have opacity included. 
                var colorValue = value.Value.Length == 7 ? $"{value.Value[0]}FF{value.Value.Substring(1)}" : value.Value;
                // Both outcomes count as invalid: Color.Empty returned, or any exception thrown by
                // the conversion. So malformed hex never escapes validation as an exception.
                try
                {
                    var color = Forms.ColorFromText(colorValue);

                    if (color == Color.Empty)
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
                }
                catch
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
                }
            }
            else
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
        }

        protected override VisibilityExpression CreateVisibilityExpression() => new StringVisibilityExpression(UndoManager);
    }
}
