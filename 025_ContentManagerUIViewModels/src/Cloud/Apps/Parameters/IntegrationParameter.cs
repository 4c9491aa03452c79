/*
 * Parameter tagged with the "cloud-if-connection-alias" format and given a string-based visibility
 * expression; its values get no checks of their own.
 */
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class IntegrationParameter : ParameterBase
    {
        public IntegrationParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override string Format => "cloud-if-connection-alias";

        protected override Visibility.VisibilityExpression CreateVisibilityExpression() => new Visibility.StringVisibilityExpression(UndoManager);
    }
}
