/*
 * Hosts the published web URL list and carries out the view model's requests that need UI: message
 * boxes, the URL display window, the variables and create-web-sign dialogs, and the WinForms
 * deployment dialog. The view model raises events whose argument objects this window fills with
 * the user's choices, so results flow back through those same objects. Closing through the view
 * model marks the dialog as accepted. Any close is refused while the view model reports IsBusy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Variables;
using ContentManager.UI.ViewModels.WebSigns;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.UtilWpf;
using FormsMessageBox = System.Windows.Forms.MessageBox;
using FormsDialogResult = System.Windows.Forms.DialogResult;

namespace ContentManager.UI.Wpf.WebSigns;

/// <summary>
/// Interaction logic for PublishedWebUrls.xaml
/// </summary>
public partial class PublishedWebUrls : Window
{
	private IUserSettings UserSettings { get; }
	private IContentCreator ContentCreator { get; }
	private IListBehaviorControlFactory ListBehaviorControlFactory { get; }

	public PublishedWebUrls(
		PublishedWebUrlsViewModel viewModel,
		IUserSettings userSettings,
		IContentCreator contentCreator,
		IListBehaviorControlFactory listBehaviorControlFactory )
	{
		InitializeComponent();

		UserSettings = userSettings;
		ContentCreator = contentCreator;
		ListBehaviorControlFactory = listBehaviorControlFactory;

		viewModel.ShowMessageRequested += ViewModel_ShowMessageBox;
		viewModel.ShowUrlDisplayDialogRequested += ViewModel_ShowUrlDisplayDialogRequested;
		viewModel.ShowVariablesDialogRequested += ViewModel_ShowVariablesDialogRequested;
		viewModel.ShowCreateWebSignDialogRequested += ViewModel_ShowCreateWebSignDialogRequested;
		viewModel.ShowPublishDialogRequested += ViewModel_ShowPublishDialogRequested;
		viewModel.Closing += ViewModel_Closing;

		DataContext = viewModel;
		_webUrlDataGrid.SourceUpdated += WebUrlDataGrid_SourceUpdated;
		// The first grid column is shown only for a cloud database.
		_webUrlDataGrid.Columns[0].Visibility = viewModel.IsZalvatroCloudDatabase ? Visibility.Visible : Visibility.Collapsed;
	}

	private void WebUrlDataGrid_SourceUpdated( object sender, DataTransferEventArgs e )
		=> (DataContext as PublishedWebUrlsViewModel)?.NotifyDataGridUpdated();

	private void ViewModel_ShowPublishDialogRequested( object sender, ShowPublishDialogEventArgs e )
	{
		// Opens the deployment dialog in sign-publish mode, modal and owned by this window through
		// its Win32 handle; its outcome is not read.
		var winForm = new Forms.Deployment.DeploymentDialog(
			e.DataHelper,
			e.Player.DeploymentId,
			e.Player,
			e.Options,
			null,
			ZalvaTro.Deploy.DeploymentMode.SignPublish,
			UserSettings );

		winForm.ShowDialog( this.GetIWin32Window() );
	}

	private void ViewModel_ShowCreateWebSignDialogRequested( object sender, ShowCreateWebSignDialogEventArgs e )
	{
		var viewModel = new CreateWebSignDialogViewModel( e.Players, e.Aliases, e.DataHelper );
		var dialog = new CreateWebSignDialog( viewModel, UserSettings, ContentCreator, ListBehaviorControlFactory ) { Owner = this };
		var result = dialog.ShowDialog();
		// A cancelled or closed dialog returns false or null, leaving e unchanged, so the
		// requester receives no web sign.
		if( result is true )
		{
			e.Result = result.Value;

			var item = new DataModel.WebSign
			{
				Alias = viewModel.Alias,
				AnalyticsId = viewModel.AnalyticsID,
				PlayerId = viewModel.SelectedPlayer.UniqueId,
				Parameters = viewModel.Parameters,
			};

			e.WebSign = item;
			e.Player = viewModel.SelectedPlayer;
		}
	}

	private void ViewModel_ShowVariablesDialogRequested( object sender, ShowVariablesDialogEventArgs e )
	{
		var viewModel = new UISettings( e.Context, UserSettings, ContentCreator, ListBehaviorControlFactory );
		// The using declaration disposes the WinForms dialog when this handler returns, after its
		// Variables have been read.
		using var variablesDialog = new Forms.Variables.VariablesDialog( viewModel, new DialogFactory() ) { Text = e.Text, Variables = e.Variables };
		variablesDialog.ShowDialog();
		// Only OK copies the edited variables back; any other result leaves e.Variables and
		// e.Result as they were.
		if( variablesDialog.DialogResult == FormsDialogResult.OK )
		{
			e.Variables = variablesDialog.Variables;
			e.Result = true;
		}
	}

	private void ViewModel_ShowUrlDisplayDialogRequested( object sender, ShowUrlDisplayDialogEventArgs e )
	{
		// Only an absolute URL is shown; a relative or malformed one, such as "signs/1", gets an
		// error box instead.
		if( Uri.TryCreate( e.Url, UriKind.Absolute, out _ ) )
		{
			var urlDisplayDialog = new UrlDisplayDialog( e.Title, e.Url ) { Owner = this };
			// Show, not ShowDialog, leaves this window usable while the URL window is open.
			urlDisplayDialog.Show();
		}
		else
		{
			MessageBox.Show( 
				this,
				"The Content Player for Web URL is invalid. Please ensure that the URL is correct in the database settings.",
				"Invalid Sign URL",
				MessageBoxButton.OK,
				MessageBoxImage.Error );
		}
	}

	private void ViewModel_ShowMessageBox( object sender, ShowMessageBoxEventArgs e )
	{
		MessageBox.Show( this, e.Message, e.Caption, MessageBoxButton.OK );
	}

	private void ViewModel_Closing( object? sender, EventArgs e )
	{
		DialogResult = true;
		Close();
	}

	public bool? ShowFromWinForms( System.Windows.Forms.Control control )
	{
		return this.ShowDialogFromWinForms( control, true );
	}

	private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
	{
		// Cancels every close while the view model is busy, including the one that
		// ViewModel_Closing starts.
		if( DataContext is PublishedWebUrlsViewModel viewModel )
			e.Cancel = viewModel.IsBusy;
	}
}
