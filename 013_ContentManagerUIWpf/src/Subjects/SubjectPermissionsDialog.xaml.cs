using ContentManager.UI.ViewModels.Subjects;
using ContentManager.UI.Forms;
using ZalvaTro.UtilWpf;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Wpf.Subjects
{
	/// <summary>
	/// Interaction logic for SubjectPermissionsDialog.xaml
	/// </summary>
	public partial class SubjectPermissionsDialog : Window
	{
		private SubjectPermissionsViewModel ViewModel { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SubjectPermissionsDialog"/> class.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <exception cref="ArgumentException">A view model must be supplied. - viewModel</exception>
		public SubjectPermissionsDialog( SubjectPermissionsViewModel viewModel ) : this()
		{
			// Checked before any handler is attached, so a null never leaves a half-wired dialog.
			if( viewModel == null )
				throw new ArgumentException( "A view model must be supplied.", nameof( viewModel ) );

			DataContext = viewModel;
			ViewModel = viewModel;

			viewModel.Closing += viewModel_Closing;
			viewModel.ShowFileDialogRequested += viewModel_ShowFileDialogRequested;
			viewModel.ExportCompleted += viewModel_ExportCompleted;

			// Runs last, after the handlers are attached, so events raised by Find are already
			// handled.
			ViewModel.Find();
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="SubjectPermissionsDialog"/> class from being created.
		/// </summary>
		private SubjectPermissionsDialog()
		{
			InitializeComponent();
		}

		private void viewModel_Closing( object sender, EventArgs e )
		{
			// Handlers are detached so the view model no longer holds this window after it closes.
			var viewModel = (SubjectPermissionsViewModel)sender;

			viewModel.Closing -= viewModel_Closing;
			viewModel.ShowFileDialogRequested -= viewModel_ShowFileDialogRequested;
			viewModel.ExportCompleted -= viewModel_ExportCompleted;

			Close();
		}

		private void viewModel_ShowFileDialogRequested( object sender, EventArgs e )
		{
			string filepath = string.Empty;
			// ExportFilePath is set only when the save dialog returns true; on cancel it keeps its
			// earlier value.
			if( ExportToCsvUtils.ShowSaveFileDialog( "Export Permissions", "Permissions", out filepath ) == true )
				ViewModel.ExportFilePath = filepath;
		}

		private void viewModel_ExportCompleted( object sender, EventArgs e )
		{
			System.Windows.MessageBox.Show( this, "Export completed successfully.", "Export to CSV", MessageBoxButton.OK );
		}

		/// <summary>
		/// Shows the dialog from win forms.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <returns></returns>
		public bool? ShowFromWinForms( Control control )
		{
			// false is passed here, unlike the other dialogs that use the default.
			return this.ShowDialogFromWinForms(control, false);
		}
	}
}
