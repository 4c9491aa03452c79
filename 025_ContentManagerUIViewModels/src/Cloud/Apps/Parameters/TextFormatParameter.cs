using Infragistics.Undo;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    /// <summary>
    /// Parameter that is rendered as a text format editor.
    /// </summary>
    public class TextFormatParameter : ParameterBase
    {
        #region [Constructors]

        /// <summary>
        /// Creates a new instance of <see cref="TextFormatParameter"/>.
        /// </summary>
        /// <param name="undoManager">UndoManager that is responsible for this parameter.</param>
        public TextFormatParameter(UndoManager undoManager)
            : base(undoManager)
        { }

        #endregion [Constructors]

        #region [Methods]

        /// <summary>
        /// Creates an editor view model for the specified view model.
        /// </summary>
        /// <param name="viewModel">Parameter view model to create editor for.</param>
        /// <returns>Parameter editor view model.</returns>
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel)
        {
            return new TextFormatParameterEditorViewModel(viewModel);
        }

        /// <summary>
        /// Gets the format for this parameter.
        /// </summary>
        /// <remarks>
        /// Typically values include various multi-line text input formats.
        /// </remarks>
        public override string Format => "cloud-font-format";

        #endregion [Methods]
    }
}
