/*
 * Window that shows the published web URLs and carries out the UI requests its view model raises
 * as events: message boxes, the URL display window, the variables dialog, the create-web-sign
 * dialog and the deployment dialog. Results of the modal dialogs are written back into the event
 * args, where the view model reads them after raising the event. The window also raises the view
 * model's IsValid after grid edits, and it refuses to close while the view model is busy.
 */
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Shared;
using ContentManager.DataModel;
using ContentManager.UI.Deployment;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Variables;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf;
using GalaSoft.MvvmLight;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;

namespace ContentManager.UI.WebSigns {
	/// <summary>
	/// Interaction logic for PublishedWebUrls.xaml
	/// </summary>
	public partial class PublishedWebUrls {
		#region Constructors

		public PublishedWebUrls(PublishedWebUrlsViewModel viewModel) {
			InitializeComponent();

			viewModel.ShowMessageRequested += ViewModel_ShowMessageBox;

			viewModel.ShowUrlDisplayDialogRequested += ViewModel_ShowUrlDisplayDialogRequested;

			viewModel.ShowVariablesDialogRequested += ViewModel_ShowVariablesDialogRequested;

			viewModel.ShowCreateWebSignDialogRequested += ViewModel_ShowCreateWebSignDialogRequested;

			viewModel.ShowPublishDialogRequested += ViewModel_ShowPublishDialogRequested;

			viewModel.Closing += ViewModel_Closing;
			DataContext = viewModel;
			_webUrlDataGrid.SourceUpdated += WebUrlDataGrid_SourceUpdated;
			// The first grid column is visible only when the view model's cloud-database flag is
			// set. Hidden keeps the column's space in the layout instead of collapsing it.
			_webUrlDataGrid.Columns[0].Visibility = viewModel.IsZalvatroCloudDatabase ? Visibility.Visible : Visibility.Hidden;
		}

		#endregion

		#region Event Handlers

		private void WebUrlDataGrid_SourceUpdated(object sender, DataTransferEventArgs e) {
			var viewModel = DataContext as PublishedWebUrlsViewModel;
			// IsValid is raised after each binding write-back from the grid, so anything bound to
			// it re-evaluates the edited rows.
			viewModel?.RaisePropertyChanged(nameof(viewModel.IsValid));
		}

		private void ViewModel_ShowPublishDialogRequested(object sender, ShowPublishDialogEventArgs e) {
			var dataHelper = e.DataHelper;
			var player = e.Player;
			var deploymentDialog = new DeploymentDialog(dataHelper, player.DeploymentId, player, e.Options, null, DeploymentMode.Player);
			deploymentDialog.ShowDialog(this.GetIWin32Window());
		}

		private void ViewModel_ShowCreateWebSignDialogRequested(object sender, ShowCreateWebSignDialogEventArgs e) {
			var vm = new CreateWebSignDialogViewModel(e.Players, e.Aliases, e.DataHelper);
			var dialog = new CreateWebSignDialog(vm) { Owner = this };
			var result = dialog.ShowDialog();
			// Cancelling or closing the dialog leaves the args untouched. On OK, the new sign and
			// the chosen player are returned through them.
			if (result != null && result.Value) {
				e.Result = result.Value;
				var webSign = new WebSign() {
					Alias = vm.Alias,
					AnalyticsId = vm.AnalyticsID,
					PlayerId = vm.SelectedPlayer.UniqueId,
					Parameters = vm.Parameters,
				};
				e.WebSign = webSign;
				e.Player = vm.SelectedPlayer;
			}
		}

		private void ViewModel_ShowVariablesDialogRequested(object sender, ShowVariablesDialogEventArgs e) {
			using (var dialog = new VariablesDialog(e.Context) { Text = e.Text, Variables = e.Variables }) {
				dialog.ShowDialog();
				if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK) {
					// Variables and Result are set only on OK, so a cancelled dialog leaves the
					// caller's variables in place.
					e.Variables = dialog.Variables;
					e.Result = true;
				}
			}
		}

		private void ViewModel_ShowUrlDisplayDialogRequested(object sender, ShowUrlDisplayDialogEventArgs e) {
			//Test the validity of the URL
			if (Uri.TryCreate(e.Url, UriKind.Absolute, out _)) {
				//turn over to the dynamic urls UrlDisplayDialog
				var dialog = new UrlDisplayDialog(e.Title, e.Url) { Owner = this };
				// Show is used instead of ShowDialog, so the URL window stays open without
				// blocking this one.
				dialog.Show();
			} else {
				System.Windows.MessageBox.Show(this,
					$"The Content Player for Web URL is invalid. Please ensure that the URL is correct in the database settings.",
					"Invalid Sign URL",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		private void ViewModel_ShowMessageBox(object sender, ShowMessageBoxEventArgs e) {
			System.Windows.MessageBox.Show(this, e.Message, e.Caption, MessageBoxButton.OK);
		}

		private void ViewModel_Closing(object sender, EventArgs e) {
			DialogResult = true;
			Close();
		}

		#endregion

		public bool? ShowFromWinForms(System.Windows.Forms.Control control) {
			// Unlike the point appearance dialog, this call disables the WinForms owner while the
			// window is open.
			return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control, disableOwnerWhileOpen: true);
		}

		#region UI Event Handlers

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			var viewModel = DataContext as PublishedWebUrlsViewModel;
			if (viewModel != null) {
				//Cancel the closing if a background action is in progress
				e.Cancel = viewModel.IsBusy;
			}
		}

		#endregion
	}
}
