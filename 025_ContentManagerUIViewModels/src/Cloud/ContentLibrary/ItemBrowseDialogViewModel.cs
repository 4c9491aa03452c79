using System;
using System.IO;

using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.Shared.Settings;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
	/// <summary>
	/// Represents a view model to use when displaying a dialog containing a <see cref="ItemBrowseViewModel"/>.
	/// </summary>
	public class ItemBrowseDialogViewModel : MvvmViewModelBase, IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="ItemBrowseDialogViewModel"/>
		/// </summary>
		/// <param name="showOnlyFolders">Indicates that item types should be limited to folders.</param>
		/// <param name="settings">Cloud access settings</param>
		public ItemBrowseDialogViewModel(Boolean showOnlyFolders, CloudAccessSettings settings)
		{
			this.ControlViewModel = new ItemBrowseViewModel(showOnlyFolders, settings);

			this.OkCommand = new RelayCommand(Accept);
			this.CancelCommand = new RelayCommand(Cancel);
		}

		/// <summary>
		/// Gets the view model that's displayed in the dialog.
		/// </summary>
		public ItemBrowseViewModel ControlViewModel { get; private set; }

		/// <summary>
		/// Gets the command for accepting the selection made in the dialog.
		/// </summary>
		public IRelayCommand OkCommand { get; private set; }

		/// <summary>
		/// Gets the command for closing the dialog, discarding any changes that have been made.
		/// </summary>
		public IRelayCommand CancelCommand { get; private set; }

		/// <summary>
		/// Occurs in the view model has requested the close of the dialog.
		/// </summary>
		public event EventHandler<FieldEventArgs<Boolean>> CloseRequested;

		/// <summary>
		/// Raises the <see cref="CloseRequested"/> event with the specified arguments.
		/// </summary>
		/// <param name="e">The specified event arguments.</param>
		protected void OnCloseRequested(FieldEventArgs<Boolean> e)
		{
			CloseRequested?.Invoke(this, e);
		}

		private void Accept()
		{
			// While the selection is invalid, OK does nothing and the dialog stays open without
			// cleanup.
			if (this.ControlViewModel.IsValid)
			{
				this.Cleanup();
				OnCloseRequested(FieldEventArgs.Create(true));
			}
		}

		private void Cancel()
		{
			// Cancel always cleans up and closes, whatever the selection.
			this.Cleanup();
			OnCloseRequested(FieldEventArgs.Create(false));
		}

		/// <summary>
		/// Releases all the resources used by the current instance of the <see cref="ItemBrowseViewModel"/> class.
		/// </summary>
		public override void Cleanup()
		{
			// The child is cleaned up before the base class.
			this.ControlViewModel.Cleanup();
			base.Cleanup();
		}

		/// <summary> 
		/// Releases all the resources used by the current instance of the <see cref="ItemBrowseViewModel"/> class.
		/// </summary>
		public void Dispose()
		{
			// There is no disposed flag here, so every call is passed on to the control view
			// model.
			this.ControlViewModel.Dispose();
		}
	}
}
