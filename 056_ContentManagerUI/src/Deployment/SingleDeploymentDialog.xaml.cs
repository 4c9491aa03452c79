/*
 * Hosts DeploymentDialogViewModel in a window. It gives the view model a dispatcher-backed
 * SynchronizeContext and starts deployment once the window loads. It cancels the deployment
 * whenever the window closes, shows view-model errors in a message box, and closes the window with
 * the dialog result the view model requests.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ContentManager.Util;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Deployment
{
	public partial class SingleDeploymentDialog : Window
	{
		public SingleDeploymentDialog()
		{
			InitializeComponent();
		}

		public SingleDeploymentDialog(DeploymentDialogViewModel viewModel)
			: this()
		{
			DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
			// This must be set before Loaded fires, because StartAsync throws when
			// SynchronizeContext is null.
			viewModel.SynchronizeContext = new DispatcherContext(Dispatcher);
			Loaded += Dialog_Loaded;
			Closing += Dialog_Closing;
			viewModel.Error += ViewModel_Error;
			viewModel.CloseRequested += ViewModel_CloseRequested;
		}

		private async void Dialog_Loaded(object sender, RoutedEventArgs e)
		{
			await (DataContext as DeploymentDialogViewModel).StartAsync();
		}

		/// <summary>
		/// Any kind of close cancels the deployment; the view model ignores a repeated Cancel.
		/// </summary>
		private void Dialog_Closing(object sender, CancelEventArgs e)
		{
			(DataContext as DeploymentDialogViewModel).Cancel();
		}

		private void ViewModel_Error(object sender, FieldEventArgs<string> e)
		{
			Dispatcher.Invoke(() => MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Stop));
		}

		private void ViewModel_CloseRequested(object sender, FieldEventArgs<bool> e)
		{
			Dispatcher.Invoke(
				() =>
				{
					(DataContext as DeploymentDialogViewModel).CloseRequested -= ViewModel_CloseRequested;
					// WPF allows DialogResult to be set only on a window opened with ShowDialog.
					DialogResult = e.Value;
					Close();
				}
			);
		}
	}
}
