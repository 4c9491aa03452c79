/*
 * Shows a dialog listing import conflicts, one grid row per conflict, and lets the user pick a
 * resolution for each. The public constructors chain through the private one, so the
 * designer-built controls exist before any rows are added. Each conflict is stored with its row in
 * _conflictRows. The bulk buttons rewrite the resolution cells through SetAll. Only when OK is
 * clicked are the chosen cell values parsed back into each Conflict's Resolution, so Cancel leaves
 * the conflicts as they were.
 */
using System.Windows.Forms;
using ContentManager.DataModel;
using static Logging;

namespace ContentManager.UI.Saving
{
    public partial class ConflictForm : Form 
    {
        /// <summary>
        /// Position of the resolution combo cell in each row; it matches the order in which the
        /// constructor adds cells: item, then problem, then resolution.
        /// </summary>
        private const int ResolutionColumnIndex = 2;
        
        public ConflictForm(IEnumerable<Conflict> conflicts, string titleText, string messageText) : this()
        {
            if (!string.IsNullOrEmpty(titleText))
            {
                Text = titleText;
            }

            if (!string.IsNullOrEmpty(messageText))
            {
                _labelMessage.Text = messageText;
            }

            // The designer makes the grid read-only, so it is opened up here to let the combo
            // cells change. EditOnEnter puts a cell into edit mode as soon as it gets focus.
            _conflictsDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            _conflictsDataGridView.ReadOnly = false;
            // Keyed by conflict so that OK_Click and SetAll can reach each conflict's row.
            _conflictRows = new Dictionary<Conflict, DataGridViewRow>(conflicts.Count());

            // These flags build up over the loop: a bulk button is enabled once any conflict seen
            // so far offers that resolution.
            var hasCopyAbility = false;
            var hasReplaceAbility = false;
            foreach (var conflict in conflicts)
            {
                var conflictRow = new DataGridViewRow();
                _conflictRows[conflict] = conflictRow;

                var conflictObjectCell = new DataGridViewTextBoxCell { Value = conflict.FriendlyAffectedObject };
                conflictRow.Cells.Add(conflictObjectCell);

                var conflictDescriptionCell = new DataGridViewTextBoxCell { Value = GetConflictDescription(conflict.ConflictType) };
                conflictRow.Cells.Add(conflictDescriptionCell);

                // The drop-down arrow appears only when there are two or more choices; a single
                // choice is shown as plain text.
                var resolutionCell = new DataGridViewComboBoxCell
                {
                    DisplayStyle = conflict.Resolutions.Count > 1 ? DataGridViewComboBoxDisplayStyle.DropDownButton : DataGridViewComboBoxDisplayStyle.Nothing
                };
                foreach (var resolution in conflict.Resolutions)
                {
                    resolutionCell.Items.Add(resolution.ToString());
                    hasReplaceAbility = hasReplaceAbility || resolution == ResolutionType.Replace;
                    hasCopyAbility = hasCopyAbility || resolution == ResolutionType.Copy;
                }
                resolutionCell.ReadOnly = false;
                // Cell values are enum names as strings, which OK_Click parses back. The current
                // resolution is expected to be one of the items just added, so the combo cell can
                // show it.
                resolutionCell.Value = conflict.Resolution.ToString();
                conflictRow.Cells.Add(resolutionCell);
                conflictRow.ReadOnly = false;

                // These are set on every pass, so after the last conflict they reflect every
                // conflict.
                this.button_ReplaceAll.Enabled = hasReplaceAbility;
                this.button_CopyAll.Enabled = hasCopyAbility;

                _conflictsDataGridView.Rows.Add(conflictRow);
            }
        }

        public ConflictForm(IEnumerable<Conflict> conflicts) : this(conflicts, string.Empty, string.Empty)
        {
        }
        
        private ConflictForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps a conflict type to the text in the Problem column. An unlisted type throws, which
        /// stops the form from being built.
        /// </summary>
        private static string GetConflictDescription(ConflictType conflictType)
        {
            switch (conflictType)
            {
                case ConflictType.ItemExists:
                    return "The item already exists.";
                case ConflictType.ItemExistsSourceNoRefTargetRef:
                    return "The item exists, does not match, and is scheduled in the target data.";
                case ConflictType.ItemExistsSourceRefTargetNoRef:
                    return "The item exists, does not match, and is scheduled in the source data.";
                default:
                    throw new NotSupportedException($"Unsupported conflict type: {conflictType}");
            }
        }

        /// <summary>
        /// The button's DialogResult closes the dialog with OK after this handler runs. The handler
        /// copies each row's chosen name back into its Conflict through Enum.Parse and logs the
        /// choice.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<Conflict, DataGridViewRow> pair in _conflictRows)
            {
                pair.Key.Resolution = (ResolutionType)Enum.Parse(typeof(ResolutionType), pair.Value.Cells[ResolutionColumnIndex].Value.ToString());

                Logger.InfoFormat("Data conflict detected for '{0}' with resolution={1}", pair.Key.FriendlyAffectedObject, pair.Key.Resolution);
            }
        }

        private void Button_IgnoreAll_Click(object sender, EventArgs e)
        {
            SetAll(ResolutionType.Ignore);
        }

        private void Button_ReplaceAll_Click(object sender, EventArgs e)
        {
            SetAll(ResolutionType.Replace);
        }

        /// <summary>
        /// Only rows whose conflict lists the given resolution are changed. For example, with
        /// Replace, a conflict that offers only Ignore and Copy keeps its current choice.
        /// </summary>
        private void SetAll(ResolutionType type)
        {
            foreach (KeyValuePair<Conflict, DataGridViewRow> pair in _conflictRows)
            {
                if (pair.Key.Resolutions.Contains(type))
                {
                    pair.Value.Cells[ResolutionColumnIndex].Value = type.ToString();
                }
            }
        }

        private void Button_CopyAll_Click(object sender, EventArgs e)
        {
            SetAll(ResolutionType.Copy);
        }

        /// <summary>
        /// Filled once in the constructor and read by OK_Click and SetAll.
        /// </summary>
        private readonly IDictionary<Conflict, DataGridViewRow> _conflictRows;
    }
}
