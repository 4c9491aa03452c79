using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;

namespace ContentManager.UI.Forms
{
    /// <summary>
    /// The caller owns the dialog and disposes it after ShowDialog returns.
    /// </summary>
    public interface ITextFormatDialog : IDisposable
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets a list of available size behaviors to display in the TextSizeBehavior combobox.
        /// </summary>
        IEnumerable<TextSizeBehavior> AvailableSizeBehaviors { get; set; }

        /// <summary>
        /// Gets or sets the text format to show in the form.
        /// </summary>
        TextFormat TextFormat { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the dialog modally with the specified owner.
        /// </summary>
        DialogResult ShowDialog(IWin32Window owner);
        #endregion
    }

    /// <summary>
    /// Each dialog returned by Create is IDisposable, so the caller is responsible for disposing
    /// it.
    /// </summary>
    public interface ITextFormatDialogFactory
    {
        #region Methods
        /// <summary>
        /// Creates an <see cref="ITextFormatDialog"/> using the specified <see cref="UISettings"/> and <see cref="IDialogFactory"/>.
        /// </summary>
        ITextFormatDialog Create(UISettings uiSettings, IDialogFactory dialogFactory);
        #endregion
    }
}
