using System;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Deployment
{
	/// <summary>
	/// Event arguments for requesting the close of a <see cref="FolderBrowseDialog"/>.
	/// </summary>
	public class FolderBrowseDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="FolderBrowseDialogEventArgs"/>.
		/// </summary>
		/// <param name="viewModel">The view model raising the event.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public FolderBrowseDialogEventArgs(FolderBrowseDialogViewModel viewModel)
		{
			// Throws on null, so ViewModel is never null. DialogResult stays null until a handler
			// sets it.
			ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		/// <summary>
		/// Gets the view model raising the event.
		/// </summary>
		public FolderBrowseDialogViewModel ViewModel { get; private set; }

		/// <summary>
		/// Gets or sets the dialog result.
		/// </summary>
		public Boolean? DialogResult { get; set; }
	}
}
