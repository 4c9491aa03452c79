/*
 * Visibility expression for parameter types that cannot drive visibility. Any non-blank expression
 * text is reported as unsupported. NeedParseJson always returns false, so the base Validate never
 * parses and no items are ever added.
 */
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class NullVisibilityExpression : VisibilityExpression
    {
        public NullVisibilityExpression(UndoManager undoManager) : base(undoManager)
        { }

        protected override bool NeedParseJson(ParameterValueViewModel value)
        {
            if (!string.IsNullOrWhiteSpace(value.Value))
                value.AddMessage(ValidationMessages.Get(ValidationMessage.VisibilityNotSupported));

            return false;
        }

        protected override void ValidateLocal(ParameterValueViewModel value)
        { }
    }
}
