/*
 * A user list whose row double-click edits a user: the clicked row's DataContext is passed to the
 * list view model's EditCommand.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.Cloud.Admin
{
    /// <summary>
    /// Interaction logic for UserListControl.xaml
    /// </summary>
    public partial class UserListControl
    {
        public UserListControl()
        {
            this.InitializeComponent();
        }

        private void DataGridRow_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // If the control's DataContext is not a UserListViewModel, the double-click does
            // nothing.
            if (DataContext is UserListViewModel viewModel)
            {
                viewModel.EditCommand.Execute(((FrameworkElement)sender).DataContext);
            }
        }
    }
}
