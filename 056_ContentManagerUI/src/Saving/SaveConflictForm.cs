using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services.SaveConflicts;
using ContentManager.UI.Properties;
using ContentManager.UI.Shared;
using ContentManager.UI.Forms;

namespace ContentManager.UI.Saving
{
    /// <summary>
    /// The save conflict form.
    /// </summary>
    public partial class SaveConflictForm : Form
    {
        #region Fields

        /// <summary>
        /// Dictionary mapping between a conflict and the associated row in the grid.
        /// </summary>
        private IDictionary<SaveConflict, DataGridViewRow> _conflictRows;

        /// <summary>
        /// Dictionary mapping between a resolution text string and the actual <see cref="ResolutionType"/> value.
        /// </summary>
        private IDictionary<string, ResolutionType> _stringToResolutionTypeMap = new Dictionary<string, ResolutionType>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveConflictForm"/> class.
        /// </summary>
        /// <param name="conflictData">The save conflict data.</param>
        /// <param name="images">The images used for the history level column, or null to hide the column.</param>
        /// <param name="showResolutions">Indicates whether or not the conflict data has resolutions.</param>
        public SaveConflictForm(
            SaveConflictData conflictData,
            ImageList images,
            bool showResolutions)
            : this()
        {
            bool copyExists = false;

            // Map between string and resolution type for later lookup.
            _stringToResolutionTypeMap.Add(Resources.SaveConflicts_Replace, ResolutionType.Replace);
            // The keys are resource strings, so two resolutions sharing the same text would make
            // Add throw an ArgumentException.
            _stringToResolutionTypeMap.Add(Resources.SaveConflicts_Ignore, ResolutionType.Ignore);
            _stringToResolutionTypeMap.Add(Resources.SaveConflicts_Copy, ResolutionType.Copy);

            // The designer marks the grid read-only; these settings reopen it so only the
            // resolution cell, left writable per cell, can be edited, and edited on first click.
            _conflictsDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            _conflictsDataGridView.ReadOnly = false;
            _conflictsDataGridView.AutoGenerateColumns = false;

            _conflictsDataGridView.AutoSize = true;
            _conflictsDataGridView.Columns["ImageColumn"].Visible = images != null;
            _conflictsDataGridView.Columns["ResolutionColumn"].Visible = showResolutions;


            _labelMessage.Text = showResolutions
                                     ? Resources.SaveConflicts_DescriptionWithResolutions
                                     : Resources.SaveConflicts_DescriptionNoResolutions;

            // One row per conflict; a conflict that occurs twice in the sequence overwrites its
            // first entry here but still adds a second grid row, and only the last row is read
            // back on OK.
            _conflictRows = new Dictionary<SaveConflict, DataGridViewRow>(conflictData.ConflictCount);

            // Construct rows for each conflict, and add to the grid view.
            foreach (SaveConflict conflict in conflictData.Conflicts)
            {
                var row = new DataGridViewRow();
                _conflictRows[conflict] = row;

                // Image
                var cell = new DataGridViewImageCell();
                cell.ToolTipText = string.Empty;

                if (images != null)
                {
                    // History level
                    string imageKey = LevelManager.ImageKeyForLevelHistory(conflict.LevelAuditType);
                    cell.Value = images.Images[imageKey];
                }

                row.Cells.Add(cell);
                cell.ReadOnly = true;

                // Item
                var itemCell = new DataGridViewTextBoxCell();
                itemCell.Value = conflict.FriendlyAffectedObject;
                row.Cells.Add(itemCell);
                itemCell.ReadOnly = true;

                // Deleted (checkbox)
                var deletedCell = new DataGridViewCheckBoxCell();
                deletedCell.Value = conflict.LevelIsDeleted;
                row.Cells.Add(deletedCell);
                deletedCell.ReadOnly = true;

                // Time/Date
                var modifiedDateTimeCell = new DataGridViewTextBoxCell();
                modifiedDateTimeCell.Value = conflict.ModifiedDate;
                row.Cells.Add(modifiedDateTimeCell);
                modifiedDateTimeCell.ReadOnly = true;

                // User
                var userCell = new DataGridViewTextBoxCell();
                if (string.IsNullOrEmpty(conflict.FullUserName))
                {
                    userCell.Value = conflict.UserName;
                }
                else
                {
                    userCell.Value = string.Format("{0} ({1})", conflict.FullUserName, conflict.UserName);
                }

                row.Cells.Add(userCell);
                userCell.ReadOnly = true;

                // Existing Data
                var existingDataCell = new DataGridViewTextBoxCell();
                existingDataCell.Value = conflict.Comments;
                row.Cells.Add(existingDataCell);
                existingDataCell.ReadOnly = true;

                // Resolution
                var resolutionCell = new DataGridViewComboBoxCell();
                // With one resolution or none there is nothing to choose, so the drop-down button
                // is hidden.
                resolutionCell.DisplayStyle = conflict.Resolutions.Count > 1 ? DataGridViewComboBoxDisplayStyle.DropDownButton : DataGridViewComboBoxDisplayStyle.Nothing;

                foreach (ResolutionType resolution in conflict.Resolutions)
                {
                    resolutionCell.Items.Add(ResolutionTypeToString(resolution));

                    // Tracks whether any conflict offers a copy, so the copy description label can
                    // be hidden when none does.
                    if (resolution == ResolutionType.Copy)
                    {
                        copyExists = true;
                    }
                }

                resolutionCell.ReadOnly = false;

                // Set initial value.
                resolutionCell.Value = ResolutionTypeToString(conflict.Resolution);
                row.Cells.Add(resolutionCell);

                row.ReadOnly = false;

                _conflictsDataGridView.Rows.Add(row);
            }

            // With resolutions but no copy option, the discard label moves up into the copy
            // label's slot to close the gap.
            if (showResolutions && !copyExists)
            {
                _copyDescriptionLabel.Visible = false;
                _ignoreDescriptionLabel.Top = _copyDescriptionLabel.Top;
            }
            else if (!showResolutions)
            {
                _copyDescriptionLabel.Visible = false;
                _ignoreDescriptionLabel.Visible = false;
                _replaceDescriptionLabel.Visible = false;
                // Without resolutions all three description labels are hidden and the grid grows
                // down to the buttons, using the copy label's top as where the labels began.
                _conflictsDataGridView.Height += (_btOK.Top - _copyDescriptionLabel.Top);
            }

            // OK is the only path that writes resolutions back, so it is hidden when there are
            // none to choose; Cancel and Discard Changes return their own dialog results.
            _btOK.Visible = showResolutions;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="SaveConflictForm"/> class from being created.
        /// </summary>
        private SaveConflictForm()
        {
            // Shared by the public constructor, which needs the designer controls built before it
            // adds columns, rows and labels.
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Handles the Click event of the _btOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _btOK_Click(object sender, System.EventArgs e)
        {
            // Update all resolutions using the conflict rows.
            foreach (KeyValuePair<SaveConflict, DataGridViewRow> item in _conflictRows)
            {
                // The cell holds the display string, not the enum, so it is mapped back through
                // the same resource strings used to fill the combo; a string missing from the map
                // throws KeyNotFoundException, and a null cell value throws before the lookup.
                var resolution = _stringToResolutionTypeMap[item.Value.Cells["ResolutionColumn"].Value.ToString()];
                item.Key.Resolution = resolution;
                
            }
        }

        /// <summary>
        /// Returns string.Empty for any value other than the three handled, so such a resolution
        /// shows as a blank choice and cannot be mapped back on OK.
        /// </summary>
        private string ResolutionTypeToString(ResolutionType resolution)
        {
            string returnValue = string.Empty;
            switch (resolution)
            {
                case ResolutionType.Copy:
                    returnValue = Resources.SaveConflicts_Copy;
                    break;
                case ResolutionType.Ignore:
                    returnValue = Resources.SaveConflicts_Ignore;
                    break;
                case ResolutionType.Replace:
                    returnValue = Resources.SaveConflicts_Replace;
                    break;
                default:
                    break;
            }

            return returnValue;
        }

        #endregion Methods
    }
}
