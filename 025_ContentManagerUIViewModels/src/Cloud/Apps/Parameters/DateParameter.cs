/*
 * Date kind of parameter with the "cloud-date" format. A blank value is allowed; only text that
 * DateTime cannot parse is reported. On output the text is parsed again and rewritten as a
 * yyyy-MM-dd string.
 */
using System;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class DateParameter : ParameterBase
    {
        /// <summary>
        /// Four-digit year, then two-digit month and day, separated by dashes; any time of day is
        /// dropped on output.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd";
        
        public DateParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override string Format => "cloud-date";
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new DateParameterEditorViewModel(viewModel);

        public override void ValidateValue(ParameterValueViewModel value)
        {
            // Unlike BooleanParameter, a blank value is not an error here. Parsing follows the
            // current culture's date rules.
            if (!string.IsNullOrWhiteSpace(value.Value) && !DateTime.TryParse(value.Value, out _))
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
        }

        public override object ValueFromValueViewModel(ParameterValueViewModel value)
        {
            if (value.Value == null) throw new ArgumentException(nameof(value));
            
            // A failed parse leaves result at DateTime.MinValue, which is then formatted with
            // DateFormat instead of raising an error.
            DateTime.TryParse(value.Value, out var result);

            return result.ToString(DateFormat);
        }

        protected override VisibilityExpression CreateVisibilityExpression() => new StringVisibilityExpression(UndoManager);
    }
}
