/*
 * Turns a double-click on a group row into the view model's EditCommand, passing that row's bound
 * item; nothing happens unless DataContext is a GroupListViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Admin;

public partial class GroupListControl
{
    public GroupListControl()
    {
        InitializeComponent();
    }

    private void DataGridRow_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (DataContext is ContentManager.UI.ViewModels.Cloud.Admin.GroupListViewModel viewModel)
        {
            viewModel.EditCommand.Execute(((FrameworkElement)sender).DataContext);
        }
    }
}
