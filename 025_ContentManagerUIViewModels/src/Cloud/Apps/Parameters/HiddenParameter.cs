/*
 * Parameter that keeps the base editor, type and visibility behaviour, and whose only rule is that
 * its value must be non-blank.
 */
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class HiddenParameter : ParameterBase
    {
        public HiddenParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override void ValidateValue(ParameterValueViewModel value)
        {
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
            }
        }
    }
}
