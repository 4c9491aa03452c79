/*
 * Edits a table parameter in two parts. Items holds the column definitions, and the SampleData
 * DataTable holds the default rows, with a hidden boolean selection column added first. Loading
 * the definition rebuilds both Items and the table's columns. Loading the default value then
 * converts the JSON rows into DataTable rows by column name. Every row change or delete in
 * SampleData serializes all rows back into DefaultValue. The insert and delete commands, and the
 * IsSelected check box, act directly on the table and so trigger the same rewrite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Logging;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.Util;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.Base;
using TableParameter = ContentManager.UI.ViewModels.Cloud.Apps.Parameters.TableParameter;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class TableParameterEditorViewModel : ItemsParameterEditorViewModelBase<ColumnItemViewModel>
{
    /// <summary>
    ///     Name of the column that indicates whether or not the row is selected.
    /// </summary>
    public const string SelectedColumnName = "_zalvatro_Selected";

    private string? _customName;
    private bool _isSelected;

    /// <summary>
    /// Columns are the selection column plus one column for each distinct, non-blank column-item
    /// name. They are rebuilt only in SetStateFromDefinition.
    /// </summary>
    public DataTable SampleData { get; } = new();

    public TableParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
        InsertRowCommand = new RelayCommand<int>(InsertRow);
        DeleteRowsCommand = new RelayCommand(DeleteRows);

        // Both events go to the same handler. Adding, editing or removing any row rewrites the
        // whole default-value JSON, unless a state load is in progress.
        SampleData.RowChanged += SampleData_RowChanged;
        SampleData.RowDeleted += SampleData_RowChanged;
    }

    public override string DefinitionMessage => "Add rows in Default Value";

    public override bool HasJsonDefaultValue => true;

    public override double DefaultValueWidth => 600;

    public override double DefaultValueHeight => 400;

    public IRelayCommand InsertRowCommand { get; }

    public IRelayCommand DeleteRowsCommand { get; }

    public string? CustomName
    {
        get => _customName;
        // Whitespace-only input is stored as null.
        set => SetProperty(ref _customName, ZalvaTro.Base.Text.AsNullIfWhiteSpace(value));
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Rows are touched only when the value actually changes. Each cell write raises
            // RowChanged, so the default-value JSON is rewritten once per row.
            if (SetProperty(ref _isSelected, value))
            {
                foreach (DataRowView rowView in SampleData.DefaultView)
                {
                    rowView[SelectedColumnName] = value;
                }
            }
        }
    }

    public static IEnumerable<ColumnTypeViewModel> AllColumnTypes { get; } =
    [
        new ColumnTypeViewModel(ColumnType.boolean, "Checkbox"),
        new ColumnTypeViewModel(ColumnType.date, "Date"),
        new ColumnTypeViewModel(ColumnType.dateTime, "Date & Time"),
        new ColumnTypeViewModel(ColumnType.dropdown, "Dropdown"),
        new ColumnTypeViewModel(ColumnType.media, "Media"),
        new ColumnTypeViewModel(ColumnType.number, "Number"),
        new ColumnTypeViewModel(ColumnType.text, "Text"),
        new ColumnTypeViewModel(ColumnType.time, "Time")
    ];

    public override void Cleanup()
    {
        // The table is reset and disposed before the base cleanup runs.
        SampleData.Reset();
        SampleData.Dispose();
        
        base.Cleanup();
    }

    protected override void Add()
    {
        // A new column starts with the text type and no name, so it gets no DataTable column until
        // it is named and the definition is reloaded.
        Items.Add(new ColumnItemViewModel { Type = ColumnType.text });
    }

    private void InsertRow(int index)
    {
        // -1 means append to end.
        if (index >= 0 && index < SampleData.Rows.Count)
        {
            // Indexes from 0 to Count-1 insert before that row. For example, with 3 rows, index 1
            // becomes the second row, while 3 or -1 appends.
            SampleData.Rows.InsertAt(SampleData.NewRow(), index);
        }
        else
        {
            SampleData.Rows.Add(SampleData.NewRow());
        }
    }

    private void DeleteRows()
    {
        // Selected rows are collected first, so the DefaultView being enumerated is not changed
        // during the loop.
        List<DataRow> toDelete = [];
        foreach (DataRowView rowView in SampleData.DefaultView)
        {
            // The pattern check treats DBNull or false as not selected.
            if (rowView[SelectedColumnName] is true)
            {
                toDelete.Add(rowView.Row);
            }
        }

        toDelete.ForEach(r => SampleData.Rows.Remove(r));

        // This clears the header check box. If it is already false, SetProperty reports no change
        // and no rows are touched.
        IsSelected = false;
    }

    protected override void SetDefinitionFromState()
    {
        // Columns are serialized in Items order, together with the optional CustomName.
        ViewModel.Definition.Value = TableParameter.CreateJson(
            Items.Select(i => i.ToDefinition()).ToList(), CustomName);
    }

    protected override void SetStateFromDefinition()
    {
        // Both are cleared before the type check, so a parameter that is not a table leaves the
        // editor with no items and no columns.
        Items.Clear();
        SampleData.Columns.Clear();

        if (ViewModel.AppParameter is not TableParameter parameter)
        {
            return;
        }

        CustomName = parameter.CustomName;
        Items.AddRange(parameter.ColumnDefinitions.Select(ColumnItemViewModel.FromDefinition));

        // BeginInit and EndInit group the column additions into one initialization of the table.
        SampleData.BeginInit();
        try
        {
            // The selection column is added first and defaults to false. SetStateFromDefaultValue
            // relies on this column order when it builds each row array.
            DataColumn col = SampleData.Columns.Add(SelectedColumnName, typeof(bool));
            col.DefaultValue = false;

            foreach (ColumnItemViewModel item in Items)
            {
                // Blank names get no column. A duplicate name gets only one column, typed by the
                // first item. For example, two items named Price give a single column with the
                // first item's type.
                if (!string.IsNullOrWhiteSpace(item.Value) && !SampleData.Columns.Contains(item.Value))
                {
                    col = SampleData.Columns.Add(item.Value, TypeFromColumnType(item.Type));
                    // Only boolean columns and dropdown columns with a non-blank default get an
                    // explicit default. All other columns keep their existing DefaultValue.
                    col.DefaultValue = item.Type switch
                    {
                        ColumnType.boolean => item.BooleanDefaultValue,
                        ColumnType.dropdown when !string.IsNullOrWhiteSpace(item.DropdownDefaultValue) => item.DropdownDefaultValue,
                        _ => col.DefaultValue
                    };
                }
            }
        }
        finally
        {
            SampleData.EndInit();
        }

        // The base logic runs only after Items and the table columns are rebuilt.
        base.SetStateFromDefinition();
    }

    protected override void SetDefaultValueFromState()
    {
        // Each visible row becomes one dictionary. The selection column is left out because only
        // item names are read.
        List<Dictionary<string, object>> rows = [];
        foreach (DataRowView rowView in SampleData.DefaultView)
        {
            Dictionary<string, object> itemData = [];
            foreach (ColumnItemViewModel item in Items)
            {
                // Every column item is read by name. An item with a blank or duplicate name has no
                // column of its own, so items without a matching column are skipped.
                if (string.IsNullOrWhiteSpace(item.Value) || !SampleData.Columns.Contains(item.Value))
                {
                    continue;
                }

                // Empty cells (DBNull) produce no key, so a row with no values still adds an empty
                // object to the list.
                object value = rowView[item.Value!];
                if (value != DBNull.Value)
                {
                    itemData[item.Value!] = value;
                }
            }

            rows.Add(itemData);
        }

        // The whole list is serialized, including empty rows.
        ViewModel.DefaultValue.Value = TableSampleData.CreateJson(rows);
    }

    protected override void SetStateFromDefaultValue()
    {
        // Rows are cleared before the type check, so a parameter that is not a table, or one
        // without sample items, leaves an empty table.
        SampleData.Clear();

        if (ViewModel.AppParameter is not TableParameter parameter || parameter.SampleData?.ItemData is null)
        {
            return;
        }

        // LoadDataRow raises RowChanged. The base class's _isSettingState is set during this load,
        // so those events do not rewrite the default value.
        SampleData.BeginLoadData();
        try
        {
            foreach (Dictionary<string, object> row in parameter.SampleData.ItemData)
            {
                List<object> sampleRow = [];
                // Values are added in the table's column order, because LoadDataRow matches the
                // array to columns by position.
                foreach (DataColumn column in SampleData.Columns)
                {
                    if (SelectedColumnName.Equals(column.ColumnName))
                    {
                        sampleRow.Add(false);
                    }
                    else if (row.ContainsKey(column.ColumnName))
                    {
                        // Only JSON strings, numbers and booleans are kept. Numbers are read as
                        // double. Null, object or array values, and values that are not
                        // JsonElement, become DBNull.
                        IConvertible value = DBNull.Value;
                        if (row[column.ColumnName] is System.Text.Json.JsonElement json)
                        {
                            switch (json.ValueKind)
                            {
                                case System.Text.Json.JsonValueKind.String:
                                    value = json.GetString()!;
                                    break;

                                case System.Text.Json.JsonValueKind.Number:
                                    value = json.GetDouble();
                                    break;

                                case System.Text.Json.JsonValueKind.True:
                                    value = true;
                                    break;

                                case System.Text.Json.JsonValueKind.False:
                                    value = false;
                                    break;
                            }
                        }

                        sampleRow.Add(value);
                    }
                    else
                    {
                        sampleRow.Add(DBNull.Value);
                    }
                }

                try
                {
                    // OverwriteChanges loads each row as unchanged. With no primary key on the
                    // table, every call adds a new row.
                    SampleData.LoadDataRow(sampleRow.ToArray(), LoadOption.OverwriteChanges);
                }
                catch (Exception exception)
                {
                    // A row that fails to load, for example because a value cannot be stored in
                    // its column type, is logged at debug level and skipped while the remaining
                    // rows still load.
                    Logger.Debug("Error loading row.", exception);
                }
            }
        }
        finally
        {
            SampleData.EndLoadData();
        }
    }

    private void SampleData_RowChanged(object sender, DataRowChangeEventArgs e)
    {
        // This goes through the guarded wrapper, so loads started from the definition or default
        // value do not feed back.
        SetDefaultValueFromStateWrapped();
    }

    /// <summary>
    /// Both date types map to DateTime and numbers map to decimal. Dropdown, media, text and time
    /// columns, and any other type, are stored as strings.
    /// </summary>
    private static Type TypeFromColumnType(ColumnType columnType)
    {
        return columnType switch
        {
            ColumnType.boolean => typeof(bool),
            
            ColumnType.date => typeof(DateTime),
            
            ColumnType.dateTime => typeof(DateTime),
            
            ColumnType.number => typeof(decimal),
            
            _ => typeof(string)
        };
    }
}
