/*
 * Lets the user choose the player status grid's columns. It works on the PlayerStatusViewModel
 * that the caller sets as DataContext and reports acceptance through DialogResult.
 */
using ZalvaTro.UtilWpf;
using System.Windows;
using ContentManager.UI.Wpf.Converters;
using ContentManager.UI.ViewModels.PlayerStatus;

namespace ContentManager.UI.Wpf.PlayerStatus
{
	/// <summary>
	/// Interaction logic for PlayerStatusColumnSelectionDialog.xaml
	/// </summary>
	public partial class PlayerStatusColumnSelectionDialog : Window
	{
		public PlayerStatusColumnSelectionDialog()
		{
			InitializeComponent();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// The cast throws if the caller did not set a PlayerStatusViewModel as DataContext
			// before showing the dialog.
			var viewModel = (PlayerStatusViewModel)this.DataContext;
			viewModel.CommitColumnSelections();
			// A true DialogResult is what makes the opening view rebuild its grid; closing any
			// other way leaves the result unset and the grid unchanged.
			DialogResult = true;
			Close();
		}
	}
}
