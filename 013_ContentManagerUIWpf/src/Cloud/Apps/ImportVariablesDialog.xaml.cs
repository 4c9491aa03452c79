/*
 * Modal window listing variables from a ParameterImportViewModel. Name and value check boxes write
 * their state straight into each row's VariablesReportItem, and the window closes with the result
 * when the view model raises CloseVariablesRequested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.ViewModels.Variables;
using ContentManager.Util;


namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
/// Interaction logic for ImportVariablesDialog.xaml
/// </summary>
public partial class ImportVariablesDialog : Window
{
  public ImportVariablesDialog()
  {
    InitializeComponent();
  }

  public ImportVariablesDialog(ParameterImportViewModel viewModel)
    : this()
  {
    DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

    viewModel.CloseVariablesRequested += ViewModel_CloseVariablesRequested;
  }

  private void ViewModel_CloseVariablesRequested(object sender, FieldEventArgs<bool> e)
  {
    DialogResult = e.Value;
    Close();
  }

  protected override void OnClosed(EventArgs e)
  {
    // DataContext must still be the view model passed to the constructor, or this cast throws.
    var viewModel = (ParameterImportViewModel)DataContext;
    viewModel.CloseVariablesRequested -= ViewModel_CloseVariablesRequested;
    base.OnClosed(e);
  }

  private void NameCheckBox_Click(object sender, RoutedEventArgs e)
  {
    // GetValueOrDefault turns an indeterminate (null) check state into false before storing it in
    // the row item.
    var checkbox = (CheckBox)sender;
    ((VariablesReportItem)checkbox.DataContext).IsSelected = checkbox.IsChecked.GetValueOrDefault();
  }

  private void ValueCheckBox_Click(object sender, RoutedEventArgs e)
  {
    var checkbox = (CheckBox)sender;
    ((VariablesReportItem)checkbox.DataContext).IsValueSelected = checkbox.IsChecked.GetValueOrDefault();
  }

}
