/*
 * Hosts an EditGroupViewModel as its DataContext and closes with a true dialog result once the
 * view model raises CloseRequested, unsubscribing first so the handler runs only once.
 */
using System;
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Admin;

namespace ContentManager.UI.Wpf.Cloud.Admin;

public partial class GroupDialog
{
    public GroupDialog(EditGroupViewModel viewModel) : this()
    {
        if (viewModel == null)
            throw new ArgumentException("A view model must be supplied.", nameof(viewModel));

        DataContext = viewModel;

        viewModel.CloseRequested += ViewModel_CloseRequested;
    }

    /// <summary>
    /// Private, so callers must pass a view model; the public constructor chains here to load the
    /// XAML before setting DataContext.
    /// </summary>
    private GroupDialog()
    {
        InitializeComponent();
    }

    private void ViewModel_CloseRequested(object sender, EventArgs e)
    {
        if (sender is EditGroupViewModel viewModel)
        {
            viewModel.CloseRequested -= ViewModel_CloseRequested;
            DialogResult = true;
            Close();
        }
    }
}
