/*
 * Parameter holding a link to an external font, with its own editor and the
 * "cloud-font-external-url" format; its value is passed through as the raw string.
 */
using System;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    internal class ExternalFontUrlParameter : ParameterBase
    {
        public ExternalFontUrlParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new ExternalFontUrlParameterEditorViewModel(viewModel);

        public override object ValueFromValueViewModel(ParameterValueViewModel value)
        {
            if (value.Value == null)
            {
                // Only null is rejected; an empty string is returned as is.
                throw new ArgumentException(nameof(value));
            }
            return value.Value;
        }

        public override string Format => "cloud-font-external-url";
    }
}
