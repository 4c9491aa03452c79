using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.UtilWpf;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Wpf.Variables
{
	/// <summary>
	/// Interaction logic for AddReportingVariablesDialog.xaml
	/// </summary>
	public partial class AddReportingVariablesDialog : Window
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AddReportingVariablesDialog"/> class.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <exception cref="ArgumentException">A view model must be supplied. - viewModel</exception>
		public AddReportingVariablesDialog( AddReportingVariablesViewModel viewModel ) : this()
		{
			// Null is rejected with ArgumentException rather than ArgumentNullException, as the
			// XML docs state.
			DataContext = viewModel ?? throw new ArgumentException( "A view model must be supplied.", nameof( viewModel ) );
			// Data is fetched in the constructor, before the dialog is shown.
			viewModel.FetchResourcesAndVariables();
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="AddReportingVariablesDialog"/> class from being created.
		/// </summary>
		private AddReportingVariablesDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog from win forms.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <returns></returns>
		public bool? ShowFromWinForms( Control control )
		{
			return this.ShowDialogFromWinForms(control);
		}

		private void OkButton_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult also closes the modal dialog.
			DialogResult = true;
		}
	}
}
