/*
 * Builds a data grid for a table parameter's default rows, adding one column for each entry of the
 * view model's Items, with the column kind chosen by the entry's ColumnType. Each column binds to
 * and is headed by the entry's Value, so that string is both the visible header and the row field
 * name. A checkbox handler writes row selection into a fixed field of the underlying row.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.UI.Wpf.Converters;
using NumberConverter = ContentManager.UI.Wpf.Converters.NumberToStringConverter;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public partial class TableDefaultValueEditorControl
{
    /// <summary>
    /// One converter instance serves every number column in all instances of this control.
    /// </summary>
    private static readonly NumberConverter NumberConverter = new();

    public TableDefaultValueEditorControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Columns are added once here, so items added to the view model later get no column.
    /// </summary>
    public TableDefaultValueEditorControl(TableParameterEditorViewModel viewModel) : this()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        foreach (var item in viewModel.Items)
        {
            DataGridColumn column = item.Type switch
            {
                ColumnType.boolean => new DataGridCheckBoxColumn { Binding = new Binding(item.Value) },
                ColumnType.date => new DataGridTextColumn { Binding = new Binding(item.Value) { Converter = new DateTimeConverter { FormatString = "d" } } },
                ColumnType.dateTime => new DataGridTextColumn { Binding = new Binding(item.Value) { Converter = new DateTimeConverter { FormatString = "G" } } },
                ColumnType.dropdown => new DataGridComboBoxColumn
                {
                    ItemsSource = item.DropdownItems,
                    DisplayMemberPath = "Value",
                    SelectedValuePath = "Value",
                    SelectedValueBinding = new Binding(item.Value)
                },
                ColumnType.number => new DataGridTextColumn { Binding = new Binding(item.Value) { Converter = NumberConverter } },
                _ => new DataGridTextColumn { Binding = new Binding(item.Value) }
            };

            column.Header = item.Value;
            // dateTime columns take twice the star width of the others; a text column beside a
            // dateTime column splits the width 1:2.
            column.Width = new DataGridLength(item.Type == ColumnType.dateTime ? 2 : 1, DataGridLengthUnitType.Star);

            SampleDataGrid.Columns.Add(column);
        }
    }

    private void CheckBox_OnClick(object sender, RoutedEventArgs e)
    {
        var cb = (CheckBox)sender;
        // Only a DataRowView row can hold the flag; on any other row the box is reset to
        // unchecked.
        if (cb.DataContext is DataRowView rowView)
            rowView["_zalvatro_Selected"] = cb.IsChecked.GetValueOrDefault();
        else
            cb.IsChecked = false;
    }
}
