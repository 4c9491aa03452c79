using System;

using CommunityToolkit.Mvvm.Input;

using ContentManager.UI.Shared.Settings;
using ContentManager.Util;

using ZalvaTro.UtilWpf.ViewModels;

using ZALVATRO.CloudClient;


namespace ContentManager.UI.ViewModels.Cloud.Deployment
{
	/// <summary>
	/// Represents a view model to use when displaying a dialog containing a <see cref="FolderBrowseViewModel"/>.
	/// </summary>
	public class FolderBrowseDialogViewModel : MvvmViewModelBase, IDisposable
	{

		private Boolean _isDisposed;

		/// <summary>
		/// Creates a new instance of <see cref="FolderBrowseDialogViewModel"/>
		/// </summary>
		/// <param name="settings">Cloud access settings</param>
		/// <param name="itemId">Id of item to select</param>
		public FolderBrowseDialogViewModel(CloudAccessSettings settings, String itemId = null)
		{
			// The settings argument is dereferenced here, so it must not be null.
			IFetchFoldersClient client = CloudClientFactory.CreateDeploymentClient(settings.BaseUrl, settings.TokenContainer, settings.CompanyId);
			// The itemId is passed on as the item to select.
			this.ControlViewModel = new FolderBrowseViewModel(client, itemId, null);

			this.OkCommand = new RelayCommand(Accept);
			this.CancelCommand = new RelayCommand(Cancel);
		}

		/// <summary>
		/// Gets the view model that's displayed in the dialog.
		/// </summary>
		public FolderBrowseViewModel ControlViewModel { get; private set; }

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
			// Cleanup runs before the close event, so CloseRequested handlers see the control view
			// model already cleaned up.
			this.Cleanup();
			OnCloseRequested(FieldEventArgs.Create(true));
		}

		private void Cancel()
		{
			this.Cleanup();
			OnCloseRequested(FieldEventArgs.Create(false));
		}

		/// <summary>
		/// Releases all the resources used by the current instance of the <see cref="FolderBrowseViewModel"/> class.
		/// </summary>
		public override void Cleanup()
		{
			// The child is cleaned up before the base class.
			this.ControlViewModel.Cleanup();
			base.Cleanup();
		}

		/// <summary> 
		/// Releases the unmanaged resources used by the current instance of the
		/// <see cref="FolderBrowseDialogViewModel"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">Indicates if managed resources should be released.</param>
		protected virtual void Dispose(Boolean disposing)
		{
			// Repeated Dispose calls do nothing after the first.
			if (!_isDisposed)
			{
				if (disposing)
				{
					this.ControlViewModel.Dispose();
				}

				_isDisposed = true;
			}
		}

		/// <summary> 
		/// Releases all the resources used by the current instance of the <see cref="FolderBrowseViewModel"/> class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			// Suppresses finalization of this instance after disposal.
			GC.SuppressFinalize(this);
		}
	}
}
