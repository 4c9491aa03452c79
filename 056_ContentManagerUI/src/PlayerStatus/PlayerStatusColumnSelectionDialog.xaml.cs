/*
 * Column selection dialog: OK commits the column choices on the PlayerStatusViewModel set as
 * DataContext, then closes with a true result.
 */
using System.Windows;

namespace ContentManager.UI.PlayerStatus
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
			var viewModel = (PlayerStatusViewModel)DataContext;
			viewModel.CommitColumnSelections();
			DialogResult = true;

			Close();
		}
	}
}
