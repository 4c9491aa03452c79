using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.UtilWpf;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Forms;

namespace ContentManager.UI.Wpf.Variables
{
	/// <summary>
	/// Interaction logic for VariablesReportDialog.xaml
	/// </summary>
	public partial class VariablesReportDialog : Window
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VariablesReportDialog"/> class.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <exception cref="ArgumentException">A view model must be supplied. - viewModel</exception>
		public VariablesReportDialog(VariablesReportViewModel viewModel) : this()
		{
			// Null is rejected with ArgumentException, before any fetch runs.
			DataContext = viewModel ?? throw new ArgumentException( "A view model must be supplied.", nameof( viewModel ) );
			// A null argument is passed on first load.
			viewModel.FetchResourcesAndVariables( null );
			
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="VariablesReportDialog"/> class from being created.
		/// </summary>
		private VariablesReportDialog()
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
	}
}
