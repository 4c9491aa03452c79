/*
 * Dialog for a parameter's visibility expression: it takes its title from the parameter's full
 * title and shows a JSON editor bound to that expression in the PlaceHolder area.
 */
using System;
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Apps;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public partial class ParameterVisibilityEditorDialog
{
    public ParameterVisibilityEditorDialog()
    {
        InitializeComponent();
    }

    public ParameterVisibilityEditorDialog(IParameterEditorViewModel viewModel) : this()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        Title = $"{viewModel.ViewModel.FullTitle} Visibility";
        var control = new JsonEditorControl { DataContext = viewModel.ViewModel.VisibilityExpression };
        PlaceHolder.Content = control;
    }
}
