/*
 * Code-behind for the filter panel. It exposes the expander's open state and opens WinForms
 * dialogs that are modal to the WPF window. Confirmed results are written back: a new built-in
 * goes to the FilterEditorViewModel, and an edited built-in or value goes to the clicked row's
 * FieldItemFilterViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ContentManager.UI.Forms.LiveData;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ZalvaTro.UtilWpf;
using UserControl = System.Windows.Controls.UserControl;

namespace ContentManager.UI.Wpf.LiveData;

public partial class FilterEditor : UserControl
{
    internal const string ExpanderSettingName = "Filter";

    public FilterEditor()
    {
        InitializeComponent();
    }

    public bool IsExpanded
    {
        get => ((Expander)Content).IsExpanded;
        set => ((Expander)Content).IsExpanded = value;
    }

    /// <summary>
    /// Wraps the hosting WPF window as an IWin32Window, so that each WinForms dialog is owned by
    /// it.
    /// </summary>
    private IWin32Window FormsWindow => Presentation.GetIWin32Window(Presentation.GetParentWindow(this));

    private void BuiltinButton_Click(object sender, RoutedEventArgs e)
    {
        using var form = new BuiltinDialog
        {
            Text = "Use Built-in Filter",
            UsedInFilter = true
        };
        
        // Only an OK result adds the chosen built-in; cancelling changes nothing.
        if (form.ShowDialog(FormsWindow) == DialogResult.OK)
            ((FilterEditorViewModel)DataContext).AddBuiltin(form.Builtin);
    }

    private void Builtin_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The clicked element's DataContext is the filter row. The dialog starts from that row's
        // current built-in.
        var viewModel = (FieldItemFilterViewModel)((FrameworkElement)sender).DataContext;
        using var form = new BuiltinDialog
        {
            Text = "Use Built-in Filter",
            Builtin = viewModel.Builtin,
            UsedInFilter = true,
        };
        if (form.ShowDialog(FormsWindow) == DialogResult.OK) viewModel.Builtin = form.Builtin;
    }

    private void DateValue_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var viewModel = (FieldItemFilterViewModel) ((FrameworkElement) sender).DataContext;
        using var form = new FilterRuleValueDialog {Value = viewModel.Value};
        // The row keeps its old value unless the dialog returns OK.
        if (form.ShowDialog(FormsWindow) == DialogResult.OK) viewModel.Value = form.Value;
    }
}
