/*
 * Edits a view model's list of meta parameters in a grid. The grid is bound through a
 * BindingSource to the view model's MetaParameters list. The view model must be assigned before
 * OnLoad; after load it is locked, and OnLoad wires the control-type combo and starts listening
 * for MetaParameters changes. Row validation first lets the host veto the checks through
 * ParameterValidating, then checks the name, the control definition and the activation parameters,
 * and shows failures as row ErrorText. Hosts add, delete and reorder rows through the public
 * methods, which edit the BindingSource and raise CurrentCellChanged. The two button columns open
 * the translation and visibility dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.Wpf.Apps;
using CommunityToolkit.Mvvm.Messaging;

namespace ContentManager.UI.Apps;

public class AppParameterControl : UserControl
{
    public const string HasCurrentCellPropertyName = nameof(HasCurrentCell);

    /// <summary>
    /// Set in OnLoad; from then on the ViewModel setter throws.
    /// </summary>
    private bool _isLoaded;
    PublishAppViewModel? _viewModel;
    /// <summary>
    /// Sits between the grid and MetaParameters. Every row add, remove and move goes through it, so
    /// the grid and the list change together.
    /// </summary>
    private readonly BindingSource _metaParametersDataSource = new();
    private DataGridView _parametersDataGrid;
    private DataGridViewTextBoxColumn _nameColumn;
    private DataGridViewComboBoxColumn _controlTypeColumn;
    private DataGridViewTextBoxColumn _domainColumn;
    private DataGridViewTextBoxColumn _descriptionColumn;
    private DataGridViewTextBoxColumn _defaultValueColumn;
    private DataGridViewTextBoxColumn _groupColumn;
    private DataGridViewCheckBoxColumn _requiredColumn;
    private DataGridViewButtonColumn _visibleConditionColumn;
    private DataGridViewButtonColumn _labelsColumn;
    private System.ComponentModel.IContainer components;

    public AppParameterControl()
    {
        InitializeComponent();
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public PublishAppViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // OnLoad attaches the PropertyChanged handler and the combo items to the instance
            // present at load. Dispose detaches from whatever ViewModel then holds, so a swap
            // after load is refused.
            if (_isLoaded)
            {
                throw new InvalidOperationException("ViewModel can't be set after loading.");
            }

            _viewModel = value;
            // A null view model clears the binding.
            _metaParametersDataSource.DataSource = value?.MetaParameters;
        }
    }

    /// <inheritdoc />
    protected override void OnLoad(EventArgs e)
    {
        // Design mode may run without a view model so the designer can render the control.
        if (!DesignMode && ViewModel == null)
        {
            // Isn't called in constructor so that it can be wrapped in an ElementHost.
            throw new InvalidOperationException("ViewModel not set before loading.");
        }

        // Set before base.OnLoad, so handlers of the Load event also find the setter locked.
        _isLoaded = true;

        base.OnLoad(e);

        // Only the designer columns appear; each maps to the bound item through its
        // DataPropertyName.
        _parametersDataGrid.AutoGenerateColumns = false;
        _parametersDataGrid.DataSource = _metaParametersDataSource;

        if (!DesignMode)
        {
            // Combo cells store ControlTypeItem.Value and show ControlTypeItem.Name.
            _controlTypeColumn.DataSource = _viewModel!.AvailableControlTypes;
            _controlTypeColumn.ValueMember = nameof(PublishAppViewModel.ControlTypeItem.Value);
            _controlTypeColumn.DisplayMember = nameof(PublishAppViewModel.ControlTypeItem.Name);

            ViewModel!.PropertyChanged += ViewModel_PropertyChanged;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public event CancelEventHandler? ParameterValidating;

    protected virtual void OnParameterValidating(CancelEventArgs e)
    {
        ParameterValidating?.Invoke(this, e);
    }

    private void _parametersDataGrid_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
    {
        var e2 = new CancelEventArgs();
        OnParameterValidating(e2);
        // When the host sets Cancel, none of the checks below run: the row is let go with e.Cancel
        // false and no ErrorText changes.
        if (e2.Cancel)
        {
            e.Cancel = false;
            return;
        }

        var row = _parametersDataGrid.Rows[e.RowIndex];

        if (!SignAppMetaParameterViewModel.IsNameValid(row.Cells[_nameColumn.Index].Value as string))
        {
            e.Cancel = true;
            _parametersDataGrid.Rows[e.RowIndex].ErrorText = "Name is not valid.";
            return;
        }

        // VisibilityExpression has no grid column, so it is read from the view model at the same
        // position. This relies on the grid row index matching the list index.
        var metaParameterViewModel = _viewModel!.MetaParameters[e.RowIndex];

        // Clears error text on every row, so messages from earlier activation checks don't linger.
        // This runs only after the name check passes, so an invalid name leaves other rows' errors
        // in place.
        for (var i = 0; i < _parametersDataGrid.Rows.Count; i++) { _parametersDataGrid.Rows[i].ErrorText = string.Empty; }

        var valid = true;
        // The combo cell value is unboxed to ControlType, so the cell must hold a value.
        if (!SignAppMetaParameterViewModel.IsControlDefinitionValid(
            (SignAppMetaParameter.ControlType)row.Cells[_controlTypeColumn.Index].Value!,
            row.Cells[_domainColumn.Index].Value as string,
            row.Cells[_defaultValueColumn.Index].Value as string,
            metaParameterViewModel.VisibilityExpression, out var definitionErrorMessage))
        {
            e.Cancel = true;
            valid = false;
            _parametersDataGrid.Rows[e.RowIndex].ErrorText = $"Definition is not valid: {definitionErrorMessage}";
        }

        // Runs only when this row's definition passed. Issues are reported by parameter name and
        // go onto whichever rows carry that name, without cancelling this row's validation.
        if (valid
            && !_viewModel!.ActivationParametersAreValid(out var activationParameterIssues))
        {
            // Rows with a null name are skipped. With duplicate names the later row wins, so only
            // it receives the message. Issue names that match no row are ignored.
            var rowsByName = new Dictionary<string, DataGridViewRow>();
            for (var i = 0; i < _parametersDataGrid.Rows.Count; i++)
            {
                var otherRow = _parametersDataGrid.Rows[i];
                var name = otherRow.Cells[_nameColumn.Index].Value as string;
                if (name is null) { continue; }

                rowsByName[name] = otherRow;
            }

            foreach (var (parameterName, validationMessage) in activationParameterIssues)
            {
                if (rowsByName.TryGetValue(parameterName, out var issueRow))
                {
                    issueRow.ErrorText = $"Definition is not valid: {validationMessage}";
                }
            }
        }

        // Reached whenever the name check passed, valid or not, so listeners to IsValidChanged
        // re-query validity.
        _viewModel!.MetaParameters[e.RowIndex].RaiseIsValidChanged();
    }

    private void _parametersDataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        // Clears the row's message once an edit ends; the next row validation may set it again.
        _parametersDataGrid.Rows[e.RowIndex].ErrorText = string.Empty;
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PublishAppViewModel.MetaParameters))
        {
            // Passing false refreshes the item values only, not the column schema.
            _metaParametersDataSource.ResetBindings(false);
        }
    }

    private void _parametersDataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks arrive with row index -1.
        if (e.RowIndex < 0)
        {
            return;
        }

        if (e.ColumnIndex == _labelsColumn.Index)
        {
            // The form reads a converted copy of the parameter; translations are written back into
            // the view model only on OK.
            var metaParameter = _viewModel!.MetaParameters[e.RowIndex].ToMetaParameter();
            using var form = new TranslationForm(_viewModel.Translations, metaParameter);
            if (form.HasItemsToTranslate)
            {
                if (DialogResult.OK == form.ShowDialog(this))
                {
                    form.Write(_viewModel.Translations);
                }
            }
            else
            {
                MessageBox.Show(this, "No items to translate.", "Translations", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        else if (e.ColumnIndex == _visibleConditionColumn.Index)
        {
            var metaParameter = _viewModel!.MetaParameters[e.RowIndex];
            // The dialog edits a separate view model, so the parameter changes only when the
            // result is true; false or null discards the edit.
            var visibilityViewModel = new AppParameterVisibilityViewModel
            {
                ExpressionText = metaParameter.VisibilityExpression,
            };

            var dialogResult = new AppParameterVisibilityDialog(visibilityViewModel).ShowFromWinForms(this);

            if (dialogResult == true)
            {
                metaParameter.VisibilityExpression = visibilityViewModel.ExpressionText;
            }
        }
    }

    private void _parametersDataGrid_SelectionChanged(object sender, EventArgs e)
    {
        // Selection changes are reported to hosts as current-cell changes.
        OnCurrentCellChanged(EventArgs.Empty);
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool HasCurrentCell => _parametersDataGrid.CurrentCell is not null;

    /// <summary>
    /// Returns -1 when no cell is current.
    /// </summary>
    public int CurrentRowIndex => _parametersDataGrid.CurrentCell?.RowIndex ?? -1;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public event EventHandler? CurrentCellChanged;

    protected virtual void OnCurrentCellChanged(EventArgs e)
    {
        CurrentCellChanged?.Invoke(this, e);
    }

    public void AddRow()
    {
        // Appends a default parameter; the BindingSource adds it to the bound list and the grid
        // shows a new last row.
        _metaParametersDataSource.Add(new SignAppMetaParameterViewModel());
    }

    public void DeleteCurrentRow()
    {
        var index = CurrentRowIndex;
        if (index < 0)
        {
            return;
        }

        if (_metaParametersDataSource[index] is not SignAppMetaParameterViewModel metaParameter)
        {
            return;
        }

        // Activation parameters are kept; the user is told to remove the references first.
        if (!_viewModel!.IsActivationParameter(metaParameter))
        {
            _metaParametersDataSource.RemoveAt(index);
        }
        else
        {
            MessageBox.Show(
                "Cannot delete activation parameter. Remove activation parameter references and try again.",
                "Delete Parameter",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    public void MoveCurrentRowUp()
    {
        DataGridViewCell? cell = _parametersDataGrid.CurrentCell;
        if (cell is null)
        {
            return;
        }

        // Discards any uncommitted edit, so the cell isn't mid-edit while its row is removed and
        // reinserted.
        if (cell.IsInEditMode)
        {
            _parametersDataGrid.CancelEdit();
        }

        var index = cell.RowIndex;
        // The first row can't move up.
        if (index > 0)
        {
            var columnIndex = cell.ColumnIndex;

            // Moving is remove then insert. Example: the item at 3 is removed, then inserted at 2,
            // and the old row 2 slides to 3.
            var value = _metaParametersDataSource[index];
            _metaParametersDataSource.RemoveAt(index);

            var newIndex = index - 1;
            _metaParametersDataSource.Insert(newIndex, value);

            // Moves the current cell to the moved row in the same column, so repeated moves keep
            // following the same item.
            if (columnIndex >= 0)
            {
                _parametersDataGrid.CurrentCell = _parametersDataGrid.Rows[newIndex].Cells[columnIndex];
            }

            OnCurrentCellChanged(EventArgs.Empty);
        }
    }

    public void MoveCurrentRowDown()
    {
        DataGridViewCell? cell = _parametersDataGrid.CurrentCell;
        if (cell is null)
        {
            return;
        }

        if (cell.IsInEditMode)
        {
            _parametersDataGrid.CancelEdit();
        }

        var index = cell.RowIndex;
        // The last row (index Count - 1) can't move down. With Count 4, index 3 stops here.
        if (index < _metaParametersDataSource.Count - 1)
        {

            var columnIndex = cell.ColumnIndex;

            var value = _metaParametersDataSource[index];
            _metaParametersDataSource.RemoveAt(index);

            // After the removal, index + 1 places the item just past the row that followed it.
            // Example: the item at 1 goes to 2, and the old row 2 becomes 1.
            var newIndex = index + 1;
            _metaParametersDataSource.Insert(newIndex, value);

            if (columnIndex >= 0)
            {
                _parametersDataGrid.CurrentCell = _parametersDataGrid.Rows[newIndex].Cells[columnIndex];
            }

            OnCurrentCellChanged(EventArgs.Empty);
        }
    }

    private void _parametersDataGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        // The button text comes from the column's "Set Expression". When the parameter already has
        // an expression, the formatted value is replaced with "Edit Expression".
        if (e.ColumnIndex == _visibleConditionColumn.Index && e.RowIndex >= 0)
        {
            if (!string.IsNullOrEmpty(_viewModel!.MetaParameters[e.RowIndex].VisibilityExpression))
            {
                e.Value = "Edit Expression";
            }
        }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();

            // Detaches the load-time handler and calls Cleanup on the view model as part of
            // disposing the control.
            if (ViewModel is { } viewModel)
            {
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                viewModel.Cleanup();
            }
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The grid disallows user add and delete, so rows change only through AddRow, DeleteCurrentRow
    /// and the move methods. The two button columns have no DataPropertyName and are handled in
    /// CellClick and CellFormatting.
    /// </summary>
    private void InitializeComponent() {
            _parametersDataGrid = new System.Windows.Forms.DataGridView();
            _nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            _controlTypeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            _domainColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            _descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            _defaultValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            _groupColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            _requiredColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            _visibleConditionColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            _labelsColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(_parametersDataGrid)).BeginInit();
            SuspendLayout();
            // 
            // _parametersDataGrid
            // 
            _parametersDataGrid.AllowUserToAddRows = false;
            _parametersDataGrid.AllowUserToDeleteRows = false;
            _parametersDataGrid.AllowUserToResizeRows = false;
            _parametersDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _parametersDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { _nameColumn, _controlTypeColumn, _domainColumn, _descriptionColumn, _defaultValueColumn, _groupColumn, _requiredColumn, _visibleConditionColumn, _labelsColumn });
            _parametersDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            _parametersDataGrid.Location = new System.Drawing.Point(0, 0);
            _parametersDataGrid.Margin = new System.Windows.Forms.Padding(0);
            _parametersDataGrid.Name = "_parametersDataGrid";
            _parametersDataGrid.Size = new System.Drawing.Size(546, 121);
            _parametersDataGrid.TabIndex = 0;
            _parametersDataGrid.CellClick += _parametersDataGrid_CellClick;
            _parametersDataGrid.CellEndEdit += _parametersDataGrid_CellEndEdit;
            _parametersDataGrid.CellFormatting += _parametersDataGrid_CellFormatting;
            _parametersDataGrid.RowValidating += _parametersDataGrid_RowValidating;
            _parametersDataGrid.SelectionChanged += _parametersDataGrid_SelectionChanged;
            // 
            // _nameColumn
            // 
            _nameColumn.DataPropertyName = "Name";
            _nameColumn.HeaderText = "Name";
            _nameColumn.Name = "_nameColumn";
            // 
            // _controlTypeColumn
            // 
            _controlTypeColumn.DataPropertyName = "Control";
            _controlTypeColumn.HeaderText = "Control Type";
            _controlTypeColumn.Name = "_controlTypeColumn";
            // 
            // _domainColumn
            // 
            _domainColumn.DataPropertyName = "Domain";
            _domainColumn.FillWeight = 200F;
            _domainColumn.HeaderText = "Definition";
            _domainColumn.Name = "_domainColumn";
            _domainColumn.Width = 200;
            // 
            // _descriptionColumn
            // 
            _descriptionColumn.DataPropertyName = "Description";
            _descriptionColumn.HeaderText = "Description";
            _descriptionColumn.Name = "_descriptionColumn";
            // 
            // _defaultValueColumn
            // 
            _defaultValueColumn.DataPropertyName = "DefaultValue";
            _defaultValueColumn.HeaderText = "Default Value";
            _defaultValueColumn.Name = "_defaultValueColumn";
            // 
            // _groupColumn
            // 
            _groupColumn.DataPropertyName = "Group";
            _groupColumn.HeaderText = "Group";
            _groupColumn.Name = "_groupColumn";
            // 
            // _requiredColumn
            // 
            _requiredColumn.DataPropertyName = "IsRequired";
            _requiredColumn.HeaderText = "Required";
            _requiredColumn.Name = "_requiredColumn";
            _requiredColumn.Width = 60;
            // 
            // _visibleConditionColumn
            // 
            _visibleConditionColumn.HeaderText = "Visibility";
            _visibleConditionColumn.Name = "_visibleConditionColumn";
            _visibleConditionColumn.ReadOnly = true;
            _visibleConditionColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            _visibleConditionColumn.Text = "Set Expression";
            _visibleConditionColumn.UseColumnTextForButtonValue = true;
            // 
            // _labelsColumn
            // 
            _labelsColumn.HeaderText = "Labels";
            _labelsColumn.Name = "_labelsColumn";
            _labelsColumn.ReadOnly = true;
            _labelsColumn.Text = "Set Labels";
            _labelsColumn.UseColumnTextForButtonValue = true;
            // 
            // AppParameterControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            Controls.Add(_parametersDataGrid);
            Name = "AppParameterControl";
            Size = new System.Drawing.Size(546, 121);
            ((System.ComponentModel.ISupportInitialize)(_parametersDataGrid)).EndInit();
            ResumeLayout(false);
        }
}
