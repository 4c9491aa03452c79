using ContentManager.Util;
using System;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
	/// <summary>
	/// Event arguments for requesting the close of a <see cref="ItemBrowseDialog"/>.
	/// </summary>
	public class ItemBrowseDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="ItemBrowseDialogEventArgs"/>.
		/// </summary>
		/// <param name="viewModel">The view model raising the event.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public ItemBrowseDialogEventArgs(ItemBrowseDialogViewModel viewModel)
		{
			// Throws on null, so ViewModel is never null. DialogResult stays null until a handler
			// sets it.
			ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		/// <summary>
		/// Gets the view model raising the event.
		/// </summary>
		public ItemBrowseDialogViewModel ViewModel { get; private set; }

		/// <summary>
		/// Gets or sets the dialog result.
		/// </summary>
		public Boolean? DialogResult { get; set; }
	}
}
