/*
 * Edits name/value variables in a grid, optionally layered over inherited values that each carry
 * the ILevel they come from. UpdateRows rebuilds the grid from the explicit and implicit
 * dictionaries and tags each row with its level. The Variables getter reads back only rows tagged
 * null or with the current Level. Edits, duplicate and delete move rows between inherited and
 * explicit by changing that tag and the Source cell. Right-click handlers store the clicked row
 * index in contextMenu.Tag for the menu items to read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared.Settings;
using ContentManager.Util;
using ContentManager.UI.Wpf;
using ZalvaTro.Download.Context;
using ZALVATRO.Import.Apps;
using ZalvaTro.Serialization;

namespace ContentManager.UI.Variables
{
    public partial class VariablesControl : UserControl
    {
        private const int NameIndex = 0;
        private const int ValueIndex = 1;
        /// <summary>
        /// The Source column only exists after UpdateRows has added it, so any use of this index is
        /// guarded by HasSourceColumn or by the row being inherited.
        /// </summary>
        private const int SourceIndex = 2;

        /// <summary>
        /// Maps a name to the level it is inherited from and its value there. Explicit rows with
        /// the same name hide these.
        /// </summary>
        private IDictionary<string, Tuple<ILevel, string>> _implicitVariables;

        public VariablesControl()
        {
            InitializeComponent();
            // The value-changed handler is attached here, after InitializeComponent, so populating
            // the designer columns does not raise it.
            variableGrid.CellValueChanged += VariableGrid_CellValueChanged;

            MaskPasswords = false;
            CanEditObjects = true;
            CanEditTextFormat = false;
            CanEditTable = true;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IPlayerContext Context { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IDictionary<string, Tuple<ILevel, string>> ImplicitVariables
        {
            get { return _implicitVariables; }
            set
            {
                _implicitVariables = value;
                // Rebuilds from the grid's current explicit rows, so explicit edits made so far
                // survive a change of inherited values.
                UpdateRows(Variables, ImplicitVariables);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public IDictionary<string, string> Variables
        {
            get
            {
                // Uses the comparer from Event, so name matching follows that comparer rather than
                // the default. If two rows share a name, the later row wins.
                Dictionary<string, string> result = new Dictionary<string, string>(Event.Comparer);
                foreach (DataGridViewRow row in variableGrid.Rows)
                {
                    // Inherited rows are left out, so only values set at this level come back.
                    if (IsExplicitVariableForRow(row))
                    {
                        string name = (string) row.Cells[NameIndex].Value;
                        
                        // Rows with no name are skipped, including the blank new-row line, and a
                        // null value is returned as an empty string.
                        if (!string.IsNullOrEmpty(name))
                            result[name] = (string) row.Cells[ValueIndex].Value ?? string.Empty;
                    }
                }

                return result;
            }
            // Set Level before Variables or ImplicitVariables, because UpdateRows shows no
            // inherited rows while Level is null.
            set { UpdateRows(value, ImplicitVariables); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool MaskPasswords { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool CanEditObjects { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool CanEditTextFormat { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool CanEditTable { get; set; }

        /// <summary>
        /// Builds a row whose Tag records the owning level. Null means the variable is set at this
        /// control's Level, and the Source cell then shows Level.Name.
        /// </summary>
        private DataGridViewRow CreateRow(string name, string value, ILevel level)
        {
            var row = new DataGridViewRow {Tag = level};
            row.Cells.Add(new DataGridViewTextBoxCell {Value = name});
            row.Cells.Add(new DataGridViewTextBoxCell {Value = value});
            if (HasSourceColumn)
            {
                var sourceCell = new DataGridViewTextBoxCell {Value = level == null ? Level.Name : level.Name};
                row.Cells.Add(sourceCell);
                // Read-only is set after the cell is added to the row.
                sourceCell.ReadOnly = true;
            }

            return row;
        }

        /// <summary>
        /// Clears and refills the grid: inherited rows first, then explicit rows. An inherited name
        /// that also appears among the explicit variables is skipped, so each name is shown once.
        /// For example, implicit {A:(L1,"1"), B:(L1,"2")} and explicit {B:"5"} give row A "1" from
        /// L1, then row B "5" from Level.
        /// </summary>
        private void UpdateRows(IDictionary<string, string> explicitVariables,
            IDictionary<string, Tuple<ILevel, string>> implicitVariables)
        {
            bool hasImplicitVariables = implicitVariables != null && implicitVariables.Count > 0 && Level != null;
            // The Source column is added once and is never removed by later rebuilds, so
            // HasSourceColumn stays true afterwards.
            if (hasImplicitVariables && variableGrid.ColumnCount < 3)
            {
                variableGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Source",
                    Name = "sourceColumn"
                });
            }

            variableGrid.Rows.Clear();
            if (hasImplicitVariables)
            {
                foreach (var pair in implicitVariables)
                {
                    if (explicitVariables == null || !explicitVariables.ContainsKey(pair.Key))
                        variableGrid.Rows.Add(CreateRow(pair.Key, pair.Value.Item2, pair.Value.Item1));
                }
            }

            if (explicitVariables != null)
            foreach (var pair in explicitVariables)
            {
                // Explicit rows get a null Tag. Without inherited values, rows have only the two
                // name and value cells.
                if (hasImplicitVariables)
                    variableGrid.Rows.Add(CreateRow(pair.Key, pair.Value, null));
                else
                    variableGrid.Rows.Add(pair.Key, pair.Value);
            }
        }

        public ILevel Level { get; set; }

        /// <summary>
        /// Right-click on a row header opens the add, delete and duplicate menu for that row. The
        /// blank new-row line is ignored.
        /// </summary>
        private void VariableGrid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (e.RowIndex != variableGrid.NewRowIndex)
                {
                    // The menu handlers read this index later to find the row.
                    contextMenu.Tag = e.RowIndex;
                    DataGridViewRow row = variableGrid.Rows[e.RowIndex];
                    // Inherited rows cannot be deleted while the Source column is shown; they can
                    // only be overridden through duplicate or editing.
                    deleteValueToolStripMenuItem.Enabled = (!HasSourceColumn || IsExplicitVariableForRow(row));

                    Point point = e.Location;
                    int rowBottom = variableGrid.GetRowDisplayRectangle(e.RowIndex, false).Top;
                    // e.Location is relative to the clicked header cell, so the row's top edge is
                    // added to place the menu in grid coordinates.
                    point.Offset(0, rowBottom);

                    contextMenu.Show(variableGrid, point);
                }
            }
        }

        private void VariableGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var row = variableGrid.Rows[e.RowIndex];
            // Editing an inherited row turns it into an override at this level by clearing its tag
            // and showing this level as its source.
            if (!IsExplicitVariableForRow(row))
            {
                row.Tag = null;
                row.Cells[SourceIndex].Value = Level.Name;
            }

            // A rename can hide or reveal an inherited variable of the same name, so the whole
            // grid is rebuilt from the explicit rows and the inherited values.
            if (e.ColumnIndex == NameIndex && HasSourceColumn)
                UpdateRows(Variables, ImplicitVariables);
        }

        private void VariableGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (MaskPasswords)
            {
                if (e.ColumnIndex == ValueIndex && e.Value != null)
                {
                    if (IsPasswordRow(e.RowIndex))
                    {
                        // Only the displayed text is replaced, one bullet per character. The cell
                        // value itself is unchanged.
                        e.Value = new string('●', e.Value.ToString().Length);
                    }    
                }
            }
        }

        private void VariableGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (MaskPasswords)
            {
                if (e.Control is TextBox textBox)
                {
                    // Assigned on every edit, so the password character is switched off again for
                    // cells outside the value column of a password row.
                    textBox.UseSystemPasswordChar = variableGrid.CurrentCell.ColumnIndex == ValueIndex && IsPasswordRow(variableGrid.CurrentCell.RowIndex);
                }
            }
        }

        private bool IsPasswordRow(int rowIndex)
        {
            // A row counts as a password row when its name equals "Password", ignoring case. A
            // null name never matches.
            return string.Equals(variableGrid.Rows[rowIndex].Cells[NameIndex].Value?.ToString(), "Password", System.StringComparison.InvariantCultureIgnoreCase);
        }

        private void AddValueToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The new row has a null Tag, so it counts as explicit.
            int rowIndex = variableGrid.Rows.Add();
            variableGrid.Rows[rowIndex].Cells[NameIndex].Selected = true;
            // Starts editing the name cell with its text selected, so the user can type the new
            // name at once.
            variableGrid.BeginEdit(true);
        }

        private void DuplicateValueToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            int rowIndex = (int) contextMenu.Tag;
            DataGridViewRow oldRow = variableGrid.Rows[rowIndex];
            DataGridViewRow newRow;
            // An explicit row is copied into a new row added at the end. An inherited row is not
            // copied; the same row is turned into an override at this level.
            if (IsExplicitVariableForRow(oldRow))
            {
                object[] values = new object[oldRow.Cells.Count];
                for (int i = 0; i < oldRow.Cells.Count; i++)
                {
                    values[i] = oldRow.Cells[i].Value;
                }
        
                int newRowIndex = variableGrid.Rows.Add(values);
                newRow = variableGrid.Rows[newRowIndex];
            }
            else
            {
                newRow = oldRow;
            }

            // The copy or override belongs to this level, so its source is rewritten and its tag
            // cleared below.
            if (HasSourceColumn)
                newRow.Cells[SourceIndex].Value = Level.Name;

            newRow.Tag = null;
            newRow.Cells[NameIndex].Selected = true;
        }

        private void DeleteValueToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            int rowIndex = (int) contextMenu.Tag;
            var row = variableGrid.Rows[rowIndex];
            
            // Inherited rows are never deleted here.
            if (IsExplicitVariableForRow(row))
            {
                string name = (string) row.Cells[NameIndex].Value;
                // If the name is also inherited, deleting the override restores the inherited
                // value, its source and its level tag instead of removing the row.
                if (ImplicitVariables != null && !string.IsNullOrWhiteSpace(name) && ImplicitVariables.ContainsKey(name))
                {
                    var fallback = ImplicitVariables[name];
                    row.Cells[ValueIndex].Value = fallback.Item2;
                    row.Cells[SourceIndex].Value = fallback.Item1.Name;
                    row.Tag = fallback.Item1;
                }
                else
                    variableGrid.Rows.RemoveAt(rowIndex);
            }
        }

        /// <summary>
        /// Variables reads cell values, so an edit still in the cell's text box is not seen until
        /// this commits it.
        /// </summary>
        public void CommitCurrentCell()
        {
            if (variableGrid.IsCurrentCellInEditMode)
                variableGrid.EndEdit();
        }

        /// <summary>
        /// The Table item edits the value as a table. The clicked row index comes from
        /// contextMenu.Tag, which VariableGrid_CellMouseClick also sets before showing the
        /// value-builder menu.
        /// </summary>
        private void TableVariableToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            int rowIndex = (int) contextMenu.Tag;
            DataGridViewCell cell = variableGrid.Rows[rowIndex].Cells[ValueIndex];
            
            using (TableDialog dialog = new TableDialog(null)
            {
                CanAddColumns = true,
                CanDeleteColumns = true,
                CanRenameColumns = true,
                CanDeleteRows = true,
            })
            {
                // If the current value does not parse as a table, the dialog opens empty.
                if (ParameterControlInfo.TryParseJsonAssociativeArraysAsTable((string)cell.Value, out var table))
                {
                    dialog.SetColumnNamesFromTable(table);
                    dialog.Value = table;
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var value = dialog.Value;
                    // A null table or a null conversion result stores an empty string, never null.
                    // Cancelling leaves the cell as it was.
                    cell.Value = (value == null ? string.Empty : ParameterControlInfo.TableToJsonAssociativeArrays(value)) ?? string.Empty;
                }
            }
        }

        private void DynamicUrlVariableToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The dialog is limited to entering a URL: content and file browsing are hidden, and
            // uploading is allowed.
            var vm = new UrlBrowseViewModel(Context, new List<Type>(), Utilities.UiUtil.GetZalvatroCloudUrl(), MainFormControllerHost.HostedController)
            {
                IsContentBrowseVisible = false,
                IsFileBrowseVisible = false,
                CanUpload = true
            };
            
            int rowIndex = (int) contextMenu.Tag;
            DataGridViewRow row = variableGrid.Rows[rowIndex];
            var parsed = JsonSerializer.TryParseJsonString<DynamicUrl>((string) row.Cells[ValueIndex].Value, out DynamicUrl url);
            // A value that does not parse as a DynamicUrl starts the dialog from a new URL that
            // requires network locations.
            if (!parsed)
            {
                url = new DynamicUrl
                {
                    DeploymentBehavior = DeploymentBehavior.RequiredByNetworkLocations
                };
            }
            
            vm.SetDynamicUrl(url);

            vm.DialogCaption = "URL Variable";
            var dialog = new UrlBrowseDialog(vm);
            
            var dialogResult = dialog.ShowFromWinForms(this);
            // ShowFromWinForms returns a nullable bool. Only an explicit true writes back; false
            // or null leaves the cell unchanged.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                var newUrl = vm.DynamicUrl;

                string value = string.Empty;
                // An empty URL clears the cell. Otherwise the URL is stored as JSON of a
                // DynamicLocationModel.
                if (!DynamicUrl.IsNullOrEmpty(newUrl))
                {
                    value = System.Text.Json.JsonSerializer.Serialize(new DynamicLocationModel(newUrl), JsonUtil.SerializerOptions);
                }
                
                row.Cells[ValueIndex].Value = value;
            }
        }

        private void TextFormatVariableToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            using (TextFormatDialog dialog = new TextFormatDialog(Context)
            {
                AvailableSizeBehaviors = new TextSizeBehavior[]
                {
                    default(TextSizeBehavior),
                    TextSizeBehavior.Absolute,
                    TextSizeBehavior.FitToBounds
                }
            })
            {
                int rowIndex = (int) contextMenu.Tag;
                DataGridViewRow row = variableGrid.Rows[rowIndex];
                // An unparsable value leaves the dialog's own text format in place.
                if (JsonSerializer.TryParseJsonString((string) row.Cells[ValueIndex].Value, out TextFormat textFormat))
                    dialog.TextFormat = textFormat;

                dialog.ShowDialog();
                if (dialog.DialogResult == DialogResult.OK)
                {
                    TextFormat newTextFormat = dialog.TextFormat;
                    string value = string.Empty;
                    // A null format from the dialog clears the cell. Otherwise it is stored as
                    // JSON of a TextFormatModel.
                    if (newTextFormat != null)
                    {
                        value = System.Text.Json.JsonSerializer.Serialize(new TextFormatModel(newTextFormat), JsonUtil.SerializerOptions);
                    }

                    row.Cells[ValueIndex].Value = value;
                }
            }
        }

        private bool HasSourceColumn
        {
            // True once there are at least three columns, which happens only after UpdateRows
            // added the Source column.
            get { return variableGrid.ColumnCount > SourceIndex; }
        }

        private bool IsExplicitVariableForRow(DataGridViewRow row)
        {
            // A row is explicit when it has no level tag or is tagged with the current Level.
            // Comparing references means a different ILevel object is treated as inherited.
            return row.Tag == null || row.Tag == Level;
        }

        /// <summary>
        /// Right-click on a Value cell opens the value-builder menu. It opens only when objects may
        /// be edited and at least one of text format or table editing is allowed. The Opening
        /// handler then enables those two items one by one, while the color and URL items stay
        /// enabled.
        /// </summary>
        private void VariableGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (CanEditObjects)
            {
                if (CanEditTextFormat || CanEditTable)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        if (e.ColumnIndex == ValueIndex)
                        {
                            if (e.RowIndex >= 0)
                            {
                                contextMenu.Tag = e.RowIndex;

                                Point point = e.Location;
                                int ydisp = variableGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Top;
                                int xdisp = variableGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Left;
                                // e.Location is relative to the cell, so the cell's left and top
                                // edges are added to place the menu in grid coordinates.
                                point.Offset(xdisp, ydisp);

                                valueBuilderContextMenu.Show(variableGrid, point);
                            }
                        }
                    }
                }
            }
        }

        private void ValueBuilderContextMenu_Opening(object sender, CancelEventArgs e)
        {
            textFormatVariableToolStripMenuItem.Enabled = CanEditTextFormat;
            tableVariableToolStripMenuItem.Enabled = CanEditTable;
        }

        private void ColorValueToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            int rowIndex = (int) contextMenu.Tag;
            DataGridViewRow row = variableGrid.Rows[rowIndex];

            string colorText = (string)row.Cells[ValueIndex].Value;
            // Black is kept when the current text cannot be turned into a color.
            Color defaultColor = Color.Black;
            try
            {
                defaultColor = ContentManager.Util.Forms.ColorFromText(colorText);
            }
            catch(System.Exception)
            {

            }
            Color? useColor = Utilities.UiUtil.ShowColorDialog(this, defaultColor, new UserSettings(), "Color Variable");

            // A null result from the dialog leaves the cell unchanged.
            if (useColor != null)
            {
                string color = ContentManager.Util.Forms.ColorToText((Color)useColor);
                row.Cells[ValueIndex].Value = color;
            }
        }
    }
}
