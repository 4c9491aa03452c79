/*
 * Shows the import-locations window as a dialog that ends when its view model sends a
 * CloseDialogMessage on the view model's MessengerId token. The message's DialogResult becomes the
 * window's result. The constructor registers for that message and OnClosed unregisters it, because
 * the shared strong-reference messenger would otherwise keep holding the window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.ViewModels.Wayfinding;
using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Wayfinding;

/// <summary>
/// Interaction logic for ImportLocationsDialog.xaml
/// </summary>
public partial class ImportLocationsDialog : Window
{
	public ImportLocationsViewModel? ViewModel { get => DataContext as ImportLocationsViewModel; set => DataContext = value; }

	public ImportLocationsDialog()
	{
		InitializeComponent();
		// The handler receives the window as r, so the lambda captures nothing from this instance.
		Messenger.Register<ImportLocationsDialog, CloseDialogMessage, Guid>( this, ViewModel.MessengerId, ( r, m ) => r.HandleCloseMessage( m ) );
	}

	private void HandleCloseMessage( CloseDialogMessage msg )
	{
		DialogResult = msg.DialogResult;
	}

	protected override void OnClosed( EventArgs e )
	{
		Messenger.UnregisterAll( this );
		base.OnClosed( e );
	}

	private static CommunityToolkit.Mvvm.Messaging.StrongReferenceMessenger Messenger { get => CommunityToolkit.Mvvm.Messaging.StrongReferenceMessenger.Default; }

	public bool? ShowFromWinForms( System.Windows.Forms.Control control )
	{
		return this.ShowDialogFromWinForms(control);
	}
}
