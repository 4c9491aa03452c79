/*
 * Edits a set of name/value variables in a grid and can show, next to them, variables inherited
 * from other levels. Each row's Tag holds the defining level: a null Tag or the current Level
 * marks an explicit row, and any other level marks an inherited row. Setting Variables or
 * ImplicitVariables rebuilds every row through UpdateRows, and reading Variables collects only the
 * explicit rows. Level must be set before either setter runs, because UpdateRows adds the Source
 * column and inherited rows only when Level is non-null. Right-click handlers store the clicked
 * row index in contextMenu.Tag, and the menu items read it back from there.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.Util;
using ZalvaTro.Serialization;
using ZALVATRO.Import.Apps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Variables
{
    public partial class VariablesControl : UserControl
    {
        /// <summary>
        /// Cell positions within a row; SourceIndex exists only after UpdateRows has added the
        /// third column.
        /// </summary>
        private const int NameIndex = 0;
        private const int ValueIndex = 1;
        private const int SourceIndex = 2;

        /// <summary>
        /// Maps each inherited variable name to the level that defines it and its value; stays null
        /// until ImplicitVariables is set.
        /// </summary>
        private IDictionary<string, Tuple<ILevel, string>> _implicitVariables = null;

        public VariablesControl()
        {
            InitializeComponent();

            // Hooked here so that edits can turn inherited rows into explicit overrides and
            // renames can rebuild the rows.
            this.variableGrid.CellValueChanged += VariableGrid_CellValueChanged;

            // With these defaults the value menu opens, because table editing is on, while its
            // text format item is disabled.
            this.MaskPasswords = false;
            this.CanEditObjects = true;
            this.CanEditTextFormat = false;
            this.CanEditTable = true;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UISettings UISettings { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDialogFactory DialogFactory { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDictionary<string, Tuple<ILevel, string>> ImplicitVariables
        {
            get { return _implicitVariables; }
            set
            {
                // The rebuild reads the explicit rows currently in the grid through the Variables
                // getter, so user edits survive a change of the inherited set.
                _implicitVariables = value;

                UpdateRows(this.Variables, this.ImplicitVariables);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDictionary<string, string> Variables
        {
            get
            {
                // Rows with an empty or null name, such as the new-row placeholder, are skipped;
                // when two explicit rows share a name, the later row's value wins.
                var variables = new Dictionary<string, string>(Event.Comparer);

                foreach (DataGridViewRow row in this.variableGrid.Rows)
                {
                    if (IsExplicitVariableForRow(row))
                    {
                        string key = (string)row.Cells[NameIndex].Value;
                        if (!string.IsNullOrEmpty(key))
                        {
                            // A null value cell is returned as an empty string, so an added row
                            // with only a name still yields an entry.
                            variables[key] = (string)row.Cells[ValueIndex].Value ?? string.Empty;
                        }
                    }
                }

                return variables;
            }
            set
            {
                // Replaces all explicit rows and keeps the current inherited set; inherited rows
                // whose names appear in the new value are hidden.
                UpdateRows(value, this.ImplicitVariables);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool MaskPasswords { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditObjects { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditTextFormat { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanEditTable { get; set; }

        private DataGridViewRow CreateRow(string name, string value, ILevel level)
        {
            var row = new DataGridViewRow();
            // A null level means the row belongs to the current Level, and the Source cell then
            // shows Level.Name.
            row.Tag = level;

            row.Cells.Add(new DataGridViewTextBoxCell { Value = name });
            row.Cells.Add(new DataGridViewTextBoxCell { Value = value });
            if (HasSourceColumn)
            {
                var sourceCell = new DataGridViewTextBoxCell { Value = level == null ? Level.Name : level.Name };
                row.Cells.Add(sourceCell);
                // Source is read-only because it reflects the Tag; changing a row's level goes
                // through duplicate or delete instead.
                sourceCell.ReadOnly = true;
            }

            return row;
        }

        private void UpdateRows(IDictionary<string, string> explicitVariables, IDictionary<string, Tuple<ILevel, string>> implicitVariables)
        {
            // Example: two inherited entries with Level set gives true; a null or empty map, or a
            // null Level, gives false and a plain two-column grid.
            bool canShowImplicitVariables = implicitVariables != null && implicitVariables.Count > 0 && this.Level != null;

            // The Source column is added at most once and is never removed by later rebuilds.
            if (canShowImplicitVariables && variableGrid.ColumnCount < 3)
            {
                variableGrid.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    HeaderText = "Source",
                    Name = "sourceColumn"
                });
            }

            variableGrid.Rows.Clear();

            if (canShowImplicitVariables)
            {
                // Inherited rows come first, then explicit ones. Example: inherited {A:(L1,"1"),
                // B:(L2,"2")} with explicit {B:"3"} gives rows A=1 from L1 and B=3 from the
                // current level.
                foreach (var variable in implicitVariables)
                {
                    // An explicit entry with the same name, matched by the explicit dictionary's
                    // comparer, hides the inherited one.
                    if (explicitVariables == null || !explicitVariables.ContainsKey(variable.Key))
                    {
                        variableGrid.Rows.Add(CreateRow(variable.Key, variable.Value.Item2, variable.Value.Item1));
                    }
                }
            }

            if (explicitVariables != null)
            {
                foreach (var variable in explicitVariables)
                {
                    // CreateRow with a null level fills the Source cell with the current Level's
                    // name; otherwise a plain two-value row is added.
                    if (canShowImplicitVariables)
                        variableGrid.Rows.Add(CreateRow(variable.Key, variable.Value, null));
                    else
                        variableGrid.Rows.Add(variable.Key, variable.Value);
                }
            }
        }

        /// <summary>
        /// Compared by reference against row tags in IsExplicitVariableForRow.
        /// </summary>
        public ILevel Level { get; set; }

        private void VariableGrid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The new-row placeholder gets no menu.
            if (e.Button == MouseButtons.Right && e.RowIndex != variableGrid.NewRowIndex)
            {
                //Cache the row index the user right-clicked on so the context menu handlers can get it.
                contextMenu.Tag = e.RowIndex;

                var row = variableGrid.Rows[e.RowIndex];
                //Allow deletion of a variable that is implicitly defined on a level, only if it is also explicitly included.
                deleteValueToolStripMenuItem.Enabled = !HasSourceColumn || IsExplicitVariableForRow(row);
                
                var point = e.Location;
                var rect = variableGrid.GetRowDisplayRectangle(e.RowIndex, false);
                // e.Location is relative to the header cell, which sits at the grid's left edge,
                // so only the row's top is added to get grid coordinates.
                point.Offset(0, rect.Top);

                contextMenu.Show(variableGrid, point);
            }
        }

        private void VariableGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var row = variableGrid.Rows[e.RowIndex];

            // Any edit to an inherited row makes it an explicit override at the current Level.
            // Inherited rows only exist when the Source column does, so SourceIndex is valid here.
            if (!IsExplicitVariableForRow(row))
            {
                row.Tag = null;
                row.Cells[SourceIndex].Value = Level.Name;
            }

            // A rename can hide or reveal an inherited row with the same name. Example: renaming
            // explicit A to B drops an inherited B row, and an inherited A row, if any, reappears.
            if (e.ColumnIndex == NameIndex && HasSourceColumn)
            {
                UpdateRows(this.Variables, this.ImplicitVariables);
            }
        }

        private void VariableGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (this.MaskPasswords && e.ColumnIndex == ValueIndex && e.Value != null && IsPasswordRow(e.RowIndex))
            {
                // Only the displayed text changes and the cell value keeps the real text. Example:
                // "abc" displays as three bullets.
                e.Value = new string('●', e.Value.ToString().Length);
            }
        }

        private void VariableGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (this.MaskPasswords && e.Control is TextBox tb)
            {
                // The grid reuses its editing TextBox, so the flag is set to true or false every
                // time, and a box that last edited a password does not stay masked.
                tb.UseSystemPasswordChar = variableGrid.CurrentCell.ColumnIndex == ValueIndex && IsPasswordRow(variableGrid.CurrentCell.RowIndex);
            }
        }

        private bool IsPasswordRow(int rowIndex)
        {
            // The name match ignores case, so "password" and "PASSWORD" both mask.
            return string.Equals(variableGrid.Rows[rowIndex].Cells[NameIndex].Value?.ToString(), "Password", StringComparison.InvariantCultureIgnoreCase);
        }

        private void AddValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The new row has a null Tag, so it counts as explicit; it is added above the new-row
            // placeholder.
            var rowIndex =  variableGrid.Rows.Add();
            var row = variableGrid.Rows[rowIndex];

            //Focus the new row
            row.Cells[NameIndex].Selected = true;

            //Go to edit mode
            variableGrid.BeginEdit(true);
        }

        private void DuplicateValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int rowIndex = (int)contextMenu.Tag;
            var existingRow = variableGrid.Rows[rowIndex];

            DataGridViewRow row;
            // An explicit row is copied cell by cell, including Source. The copy keeps the same
            // name, so the Variables getter returns the later row's value for it.
            if (IsExplicitVariableForRow(existingRow))
            {
                object[] cellValues = new object[existingRow.Cells.Count];
                for (int i = 0; i < existingRow.Cells.Count; i++)
                {
                    cellValues[i] = existingRow.Cells[i].Value;
                }

                int newRowIndex = variableGrid.Rows.Add(cellValues);
                row = variableGrid.Rows[newRowIndex];
            }
            else
            {
                //Duplicate an implicit variable by making it explicit by changing its level to the current level.
                row = existingRow;
            }

            // Both branches end with a row owned by the current Level.
            if (HasSourceColumn)
            {
                row.Cells[SourceIndex].Value = this.Level.Name;
            }
            row.Tag = null;

            //Focus the new row
            row.Cells[NameIndex].Selected = true;
        }

        private void DeleteValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int rowIndex = (int)contextMenu.Tag;
            var row = variableGrid.Rows[rowIndex];

            // Inherited rows are left untouched here.
            if (IsExplicitVariableForRow(row))
            {
                var variableName = (string)row.Cells[NameIndex].Value;
                // If a higher level also defines this name, the row reverts to that inherited
                // value instead of being removed. Example: explicit Color=red over inherited (L1,
                // blue) becomes blue with source L1.
                if (HasSourceColumn && ImplicitVariables != null && !string.IsNullOrWhiteSpace(variableName) && ImplicitVariables.ContainsKey(variableName))
                {
                    //If the Variable exists already at some higher implicit level, use that one instead of deleting
                    var implicitVariable = ImplicitVariables[variableName];

                    row.Cells[ValueIndex].Value = implicitVariable.Item2;
                    // The Source column was checked above, so the Source cell exists here.
                    row.Cells[SourceIndex].Value = implicitVariable.Item1.Name;
                    // Tag is assigned last: the cell writes above fire CellValueChanged while the
                    // row is still explicit, so that handler does not turn the row back into an
                    // override.
                    row.Tag = implicitVariable.Item1;

                }
                else
                {
                    variableGrid.Rows.RemoveAt(rowIndex);
                }
            }
        }

        /// <summary>
        /// An uncommitted edit is not yet in the cell value, so it is missing from Variables until
        /// this ends it; call this before reading Variables.
        /// </summary>
        public void CommitCurrentCell()
        {
            if (this.variableGrid.IsCurrentCellInEditMode)
            {
                this.variableGrid.EndEdit();
            }
        }

        private void TableVariableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Get the row we have right clicked on
            int rowIndex = (int)contextMenu.Tag;
            var cell = this.variableGrid.Rows[rowIndex].Cells[ValueIndex];

            using var tableDlg = new TableDialog((Translations)null);
            tableDlg.CanAddColumns = true;
            tableDlg.CanDeleteColumns = true;
            tableDlg.CanRenameColumns = true;
            tableDlg.CanDeleteRows = true;

            // If the current value is not parseable as a table, the dialog opens empty.
            if (ParameterControlInfo.TryParseJsonAssociativeArraysAsTable((string)cell.Value, out var table))
            {
                tableDlg.SetColumnNamesFromTable(table);
                tableDlg.Value = table;
            }

            if (tableDlg.ShowDialog() == DialogResult.OK)
            {
                var newTable = tableDlg.Value;
                // Cancelling leaves the cell as it was. Writing a value fires CellValueChanged, so
                // an inherited row becomes an explicit override; the same holds for every value
                // builder below.
                cell.Value = newTable != null ? ParameterControlInfo.TableToJsonAssociativeArrays(newTable) ?? string.Empty : string.Empty;
            }
        }

        private void DynamicUrlVariableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UrlBrowseViewModel urlDefineViewModel = new UrlBrowseViewModel(UISettings.Context, new List<Type>(), UISettings.ZalvatroCloudServerUrl, UISettings.ContentCreator)
            {
                IsContentBrowseVisible = false,
                IsFileBrowseVisible = false
            };

            int rowIndex = (int)contextMenu.Tag;
            var row = this.variableGrid.Rows[rowIndex];

            // A missing or unparseable value starts from a new URL set to download to the device.
            if (!JsonSerializer.TryParseJsonString((string)row.Cells[ValueIndex].Value, out DynamicUrl dynamicUrl))
            {
                dynamicUrl = new DynamicUrl()
                {
                    DeploymentBehavior = DeploymentBehavior.DownloadToDevice,
                };
            }
            urlDefineViewModel.SetDynamicUrl(dynamicUrl);
            urlDefineViewModel.DialogCaption = "URL Variable";

            // The dialog result is a nullable bool, and only true applies the change, so null and
            // false both cancel.
            if (DialogFactory.ShowUrlBrowseDialog(urlDefineViewModel, UISettings.UserSettings, this) is true)
            {
                DynamicUrl newDynamicUrl = urlDefineViewModel.DynamicUrl;

                string strVariable = string.Empty;
                // An empty URL clears the cell instead of storing serialized empty data.
                if (!DynamicUrl.IsNullOrEmpty(newDynamicUrl))
                {
                    strVariable = System.Text.Json.JsonSerializer.Serialize(new DynamicLocationModel(newDynamicUrl), JsonUtil.SerializerOptions);
                }

                row.Cells[ValueIndex].Value = strVariable;
            }
        }

        private void TextFormatVariableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using TextFormatDialog textFormatDlg = new TextFormatDialog(this.UISettings, this.DialogFactory)
            {
                AvailableSizeBehaviors = new TextSizeBehavior[] { TextSizeBehavior.Fixed, TextSizeBehavior.ShrinkToFit, TextSizeBehavior.GrowToFit },
            };

            int rowIndex = (int)contextMenu.Tag;
            var row = this.variableGrid.Rows[rowIndex];

            if (JsonSerializer.TryParseJsonString((string)row.Cells[ValueIndex].Value, out TextFormat textFormat))
            {
                textFormatDlg.TextFormat = textFormat;
            }

            // The result is read from the dialog's DialogResult after it closes; any result other
            // than OK keeps the old value.
            textFormatDlg.ShowDialog();
            if (textFormatDlg.DialogResult == DialogResult.OK)
            {
                TextFormat newTextFormat = textFormatDlg.TextFormat;

                string strVariable = string.Empty;
                if (newTextFormat != null)
                {
                    strVariable = System.Text.Json.JsonSerializer.Serialize(new TextFormatModel(newTextFormat), JsonUtil.SerializerOptions);
                }

                row.Cells[ValueIndex].Value = strVariable;
            }
        }

        private bool HasSourceColumn
        {
            // True only after UpdateRows has added the Source column.
            get { return variableGrid.ColumnCount > 2; }
        }

        private bool IsExplicitVariableForRow(DataGridViewRow row)
        {
            // Tag is compared by reference with Level, so an equal but separate level object still
            // counts as inherited.
            return row.Tag == null || row.Tag == this.Level;
        }

        #region ValueBuilder

        private void VariableGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The whole value menu, including the color and URL items, stays closed when object
            // editing is off or when text format and table editing are both off.
            if (this.CanEditObjects == false || this.CanEditTextFormat == false && this.CanEditTable == false)
                return;

            if (e.Button == MouseButtons.Right && e.ColumnIndex == ValueIndex && e.RowIndex >= 0)
            {
                //Cache the row index the user right-clicked on so the context menu handlers can get it.
                contextMenu.Tag = e.RowIndex;

                var point = e.Location;
                var rect_row = variableGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                var rect_col = variableGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                // e.Location is relative to the clicked cell, so the cell's left and top are added
                // to get grid coordinates.
                point.Offset(rect_col.Left, rect_row.Top);

                valueBuilderContextMenu.Show(variableGrid, point);
            }
        }

        private void ValueBuilderContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // These items are refreshed every time the menu opens, so changes to the flags apply
            // without a rebuild.
            textFormatVariableToolStripMenuItem.Enabled = this.CanEditTextFormat;
            tableVariableToolStripMenuItem.Enabled = this.CanEditTable;
        }

        private void ColorValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Get the row we have right clicked on
            int rowIndex = (int)contextMenu.Tag;
            var row = this.variableGrid.Rows[rowIndex];

            string strColor = (string)row.Cells[ValueIndex].Value;
            Color focusUserColor = Color.Black;
            // Any parse failure, including an empty or null value, keeps black as the starting
            // color.
            try
            {
                focusUserColor = ContentManager.Util.Forms.ColorFromText(strColor);
            }
            catch (Exception) { }

            var newFocusUserColor = DialogFactory.ShowColorDialog(this, focusUserColor, UISettings.UserSettings, "Color Variable");
            // A null result means the dialog was cancelled, and the cell keeps its value.
            if (newFocusUserColor != null)
            {
                string strVariable = ContentManager.Util.Forms.ColorToText(newFocusUserColor.Value);
                row.Cells[ValueIndex].Value = strVariable;
            }
        }
        #endregion
    }
}
