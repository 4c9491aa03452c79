/*
 * Edits access control entries one subject at a time: the subject list on top picks a user or
 * group, and the grid below has one row per available operation with Inherited, Allow and Deny
 * check boxes. The entries for all subjects live in _entries, and the grid only mirrors the
 * selected subject's share of them. Each subject change therefore first writes the grid back under
 * the previous subject (StoreLastSelectedSubject) and then refills it for the new one
 * (UpdateSelectedSubject). Rows come only from AvailableOperations, so setting operations after an
 * ACL leaves the shown subject's rows unchecked. Reading AccessControlList or calling
 * AssignToAccessControlList flushes the grid first, so pending edits are included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;

using ZalvaTro.Download.Context;

namespace ContentManager.UI.Subjects;

public partial class AccessControlListEditor : UserControl
{
    /// <summary>
    /// Level id taken from the loaded ACL and written back on output; Guid.Empty until a non-null
    /// ACL is loaded.
    /// </summary>
    private Guid _levelId;
    /// <summary>
    /// Working entries for every listed subject, including those with Inherited set; the grid reads
    /// from and writes to this list.
    /// </summary>
    private readonly List<AccessControlEntry> _entries = [];
    /// <summary>
    /// Parent entries, consulted only when a check box is clicked, to decide whether unchecking
    /// should restore an inherited access.
    /// </summary>
    private AccessControlList _inheritedAcl;
    /// <summary>
    /// True while the setter rebuilds the subject list, so selection changes raised then neither
    /// store nor reload the grid.
    /// </summary>
    private bool _settingAcl;
    /// <summary>
    /// The ACL last loaded; the getter overwrites its entries and level id and returns this same
    /// instance.
    /// </summary>
    private AccessControlList _acl;
    /// <summary>
    /// Subject whose permissions the grid currently shows; StoreLastSelectedSubject writes under
    /// this subject, and does nothing while it is null.
    /// </summary>
    private Subject _lastSelectedSubject;
    private IPlayerContext _context;
    private Operation[] _availableOperations;

    public AccessControlListEditor(IPlayerContext context)
    {
        InitializeComponent();
        this.Context = context;
        subjectListControl.SelectedSubjectChanged += subjectListControl_SelectedSubjectChanged;

        // Double-clicks go to the same handler, so a quick second click on a check box also gets
        // the Allow/Deny handling.
        dataGridView1.CellContentClick += dataGridView1_CellContentClick;
        dataGridView1.CellContentDoubleClick += dataGridView1_CellContentClick;
        // With no subject selected yet, this hides the grid.
        UpdateSelectedSubject();
    }

    /// <summary>
    /// Passes a null context, so Context stays null until it is assigned.
    /// </summary>
    private AccessControlListEditor() : this(context: null)
    {
    }

    public AccessControlList InheritedAccessControlList
    {
        get => _inheritedAcl;
        set => _inheritedAcl = value;
    }

    public AccessControlList AccessControlList
    {
        get
        {
            // Writes the grid back first, so edits to the shown subject are not lost.
            StoreLastSelectedSubject();
            // Inherited entries are dropped here; only the subject's own entries go back into the
            // ACL.
            _acl.Entries = _entries.Where(s => !s.Inherited).ToList();
            _acl.LevelId = _levelId;
            return _acl;
        }
        set
        {
            // Forgetting the previous subject keeps its old grid state from being written into the
            // newly loaded entries.
            _lastSelectedSubject = null;
            _settingAcl = true;
            // Reset so that a null value leaves the level id empty.
            _levelId = Guid.Empty;
            _entries.Clear();
            subjectListControl.ListBox.BeginUpdate();
            subjectListControl.ClearAvailableSubjects();
            if (value is not null)
            {
                _levelId = value.LevelId;

                foreach (AccessControlEntry entry in value.Entries)
                {
                    Guid subjectId = entry.SubjectId;

                    // A subject id is looked up as a user first, then as a group.
                    Subject subject = Context.DataHelper.FindUser(subjectId);
                    subject ??= Context.DataHelper.FindGroup(subjectId);

                    // Entries whose subject id matches no user or group are logged and dropped, so
                    // they are absent from the ACL later returned by the getter.
                    if (subject is null)
                    {
                        // For a cloud database the missing subject is logged at Info level,
                        // otherwise at Error level.
                        if (Context.DataHelper.Settings?.IsZalvatroCloudDatabase == true)
                        {
                            Logging.Logger.Info($"A user or group with ID \"{entry.SubjectId}\" is missing.");
                        }
                        else
                        {
                            Logging.Logger.Error($"A user or group with ID \"{entry.SubjectId}\" is missing.");
                        }
                    }
                    else
                    {
                        // The clone goes into _entries; StoreLastSelectedSubject later replaces it
                        // with a freshly built entry for that subject.
                        AccessControlEntry cloneEntry = (AccessControlEntry)entry.Clone();
                        _entries.Add(cloneEntry);
                        // A subject has one entry per operation, so it is added to the list only
                        // on its first entry.
                        if (subjectListControl.ContainsAvailableSubject(subject) is false)
                        {
                            subjectListControl.AddAvailableSubject(subject);
                        }
                    }
                }

                // Only a non-null value is stored; a null value clears the entries and the list
                // but keeps the previous _acl.
                _acl = value;
            }

            // Cleared before the first item is selected, so that selection is handled normally;
            // with _lastSelectedSubject null, nothing is stored for it.
            _settingAcl = false;
            subjectListControl.ListBox.Sorted = true;
            // The first subject is selected only when nothing is selected and the list has at
            // least one item; for an empty ACL the grid stays hidden.
            if ((subjectListControl.ListBox.SelectedIndex < 0) &&
                (subjectListControl.ListBox.Items.Count >= 1))
            {
                subjectListControl.ListBox.SelectedIndex = 0;
            }

            subjectListControl.ListBox.EndUpdate();
            // Fills the grid for whichever subject ends up selected and records it as the last
            // selected subject.
            UpdateSelectedSubject();
        }
    }


    public void AssignToAccessControlList(AccessControlList acl)
    {
        // Flushes pending grid edits before copying; acl is the caller's object, not the stored
        // _acl.
        StoreLastSelectedSubject();
        // Unlike the getter, this passes a copy of all entries, including inherited entries, so
        // later edits in the editor do not change acl.
        acl.Entries = _entries.ToList();
        acl.LevelId = _levelId;
    }

    #region SubjectList events

    private void subjectListControl_SelectedSubjectChanged(object sender, EventArgs e)
    {
        // The order matters: the grid is saved under the old subject before being refilled for the
        // new one.
        if (!_settingAcl)
        {
            StoreLastSelectedSubject();
            UpdateSelectedSubject();
        }
    }

    #endregion

    /// <summary>
    /// EditedFormattedValue holds the box's new state while it is still being edited, which is what
    /// the click handlers need to read.
    /// </summary>
    private static bool IsCheckBoxCellChecked(DataGridViewCell cell) =>
        (bool)cell.EditedFormattedValue;

    private static void SetCheckBoxCellChecked(DataGridViewCell cell, bool value) => cell.Value = value;

    private bool IsInheritedChecked(DataGridViewRow row)
    {
        return IsCheckBoxCellChecked(row.Cells[inheritedColumn.Index]);
    }

    private void SetInheritedChecked(DataGridViewRow row, bool value)
    {
        SetCheckBoxCellChecked(row.Cells[inheritedColumn.Index], value);
    }

    private bool IsAllowChecked(DataGridViewRow row)
    {
        return IsCheckBoxCellChecked(row.Cells[allowColumn.Index]);
    }

    private void SetAllowChecked(DataGridViewRow row, bool value)
    {
        SetCheckBoxCellChecked(row.Cells[allowColumn.Index], value);
    }

    private bool IsDenyChecked(DataGridViewRow row)
    {
        return IsCheckBoxCellChecked(row.Cells[denyColumn.Index]);
    }

    private void SetDenyChecked(DataGridViewRow row, bool value)
    {
        SetCheckBoxCellChecked(row.Cells[denyColumn.Index], value);
    }

    /// <summary>
    /// Allow takes precedence when both boxes read as checked; neither checked gives None, which
    /// StoreLastSelectedSubject turns into no entry at all.
    /// </summary>
    private OperationAccess AccessForRow(DataGridViewRow row)
    {
        OperationAccess access;
        if (IsAllowChecked(row))
        {
            access = OperationAccess.Allow;
        }
        else if (IsDenyChecked(row))
        {
            access = OperationAccess.Deny;
        }
        else
        {
            access = OperationAccess.None;
        }

        return access;
    }


    /// <summary>
    /// Sets the three boxes from an access value; any value other than Allow or Deny clears both
    /// Allow and Deny.
    /// </summary>
    private void SetAccessForRow(DataGridViewRow row, OperationAccess value, bool isInheritedAce)
    {
        Operation operation = (Operation)row.Tag;
        SetInheritedChecked(row, isInheritedAce);
        if (value == OperationAccess.Allow)
        {
            SetAllowChecked(row, true);
            SetDenyChecked(row, false);
        }
        else if (value == OperationAccess.Deny)
        {
            SetAllowChecked(row, false);
            SetDenyChecked(row, true);
        }
        else
        {
            SetAllowChecked(row, false);
            SetDenyChecked(row, false);
        }
    }

    /// <summary>
    /// Replaces rather than merges: it removes all of the last subject's entries and rebuilds one
    /// per row that has Allow or Deny, keeping the row's Inherited flag. For example, Read=Allow,
    /// Write unchecked and Delete=Deny gives exactly two entries. If every box is cleared, the
    /// subject has no entries but stays in the list.
    /// </summary>
    private void StoreLastSelectedSubject()
    {
        if (_lastSelectedSubject is not null)
        {
            _entries.RemoveAll(s => s.SubjectId == _lastSelectedSubject.UniqueId);
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                OperationAccess access = AccessForRow(row);
                if (access != OperationAccess.None)
                {
                    Operation operation = (Operation)row.Tag;
                    AccessControlEntry acEntry = new(_lastSelectedSubject, operation, access);
                    acEntry.Inherited = IsInheritedChecked(row);
                    _entries.Add(acEntry);
                }
            }
        }
    }

    private List<AccessControlEntry> AcesForSubject(Subject subject)
    {
        return _entries.FindAll(ace => ace.SubjectId == subject.UniqueId);
    }

    /// <summary>
    /// Returns the first entry for the operation, or null when the subject has none for it.
    /// </summary>
    private AccessControlEntry AceForOperation(Operation operation, List<AccessControlEntry> aces) =>
        aces.Find(ace => ace.Operation == operation);

    /// <summary>
    /// Every row is reset, even rows without an entry, so no check state carries over from the
    /// subject shown before.
    /// </summary>
    private void UpdateSelectedSubject()
    {
        if (subjectListControl.SelectedSubject is null)
        {
            subjectColumn.HeaderText = string.Empty;
            dataGridView1.Visible = false;
        }
        else
        {
            subjectColumn.HeaderText = "Permissions for " + subjectListControl.SelectedSubject;
            dataGridView1.Visible = true;

            bool isInheritedClicked = false;

            List<AccessControlEntry> aces = AcesForSubject(subjectListControl.SelectedSubject);
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                Operation operation = (Operation)row.Tag;
                AccessControlEntry ace = AceForOperation(operation, aces);
                if (ace is null)
                {
                    SetAccessForRow(row, OperationAccess.None, isInheritedAce: false);
                }
                else
                {
                    SetAccessForRow(row, ace.Access, ace.Inherited);
                    if (ace.Inherited)
                    {
                        isInheritedClicked = true;
                    }
                }
            }

            // A subject with any inherited entry cannot be removed; with no subject selected, the
            // button keeps its last state.
            removeSubjectButton.Enabled = isInheritedClicked is false;
        }

        // Recorded even when it is null, so a later store has nothing to write.
        _lastSelectedSubject = subjectListControl.SelectedSubject;
    }

    public IPlayerContext Context
    {
        get => _context;
        set => _context = value;
    }

    private void addSubjectButton_Click(object sender, EventArgs e)
    {
        using (SelectSubjectDialog dialog = new())
        {
            // Offers all groups and every non-administrator user that is not already listed.
            ICollection<Subject> availableSubjects = subjectListControl.AvailableSubjects;
            List<Subject> subjects = [];
            foreach (Group group in Context.DataHelper.Groups)
            {
                if (availableSubjects.Contains(group) is false)
                {
                    subjects.Add(group);
                }
            }

            foreach (User user in Context.DataHelper.Users)
            {
                if ((user.IsAdministrator is false) && (availableSubjects.Contains(user) is false))
                {
                    subjects.Add(user);
                }
            }

            dialog.SubjectListControl.AddAvailableSubjects(subjects);
            // Sorted before the first item is picked, so the default choice is the first item in
            // sorted order.
            dialog.SubjectListControl.ListBox.Sorted = true;

            if ((dialog.SubjectListControl.ListBox.SelectedIndex < 0) &&
                (dialog.SubjectListControl.ListBox.Items.Count >= 1))
            {
                dialog.SubjectListControl.ListBox.SelectedIndex = 0;
            }

            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                // The new subject has no entries, so its grid shows all boxes cleared until the
                // user edits it.
                subjectListControl.AddAvailableSubject(dialog.SubjectListControl.SelectedSubject);
                subjectListControl.SelectedSubject = dialog.SubjectListControl.SelectedSubject;
            }
        }
    }

    private void removeSubjectButton_Click(object sender, EventArgs e)
    {
        Subject subject = subjectListControl.SelectedSubject;
        if (subject is not null)
        {
            // Cleared before the list changes, so the removed subject's grid state is not written
            // back when the selection moves.
            _lastSelectedSubject = null;
            _entries.RemoveAll(s => s.SubjectId == subject.UniqueId);
            subjectListControl.RemoveSubject(subject);
        }
    }

    public Operation[] AvailableOperations
    {
        get => _availableOperations;
        set
        {
            _availableOperations = value;
            // Rebuilds all rows, each tagged with its operation; the boxes stay unchecked until
            // UpdateSelectedSubject fills them.
            dataGridView1.Rows.Clear();
            foreach (var operation in _availableOperations)
            {
                var row = NewRowFromOperation(operation);
                dataGridView1.Rows.Add(row);
            }
        }
    }

    /// <summary>
    /// The height that shows every operation row: grid top plus header height plus one template row
    /// height per operation, for example 145 + header + 5 × 24 for five operations.
    /// </summary>
    public int PreferredHeight =>
        dataGridView1.Top + dataGridView1.ColumnHeadersHeight +
        (AvailableOperations.Length * dataGridView1.RowTemplate.Height);

    /// <summary>
    /// Cells are added in the designer's column order (Subject, Inherited, Allow, Deny), so the
    /// column indexes also address these cells; the Tag maps the row back to its operation.
    /// </summary>
    private DataGridViewRow NewRowFromOperation(Operation operation)
    {
        DataGridViewRow row = new();
        row.Tag = operation;

        DataGridViewTextBoxCell textCell = new();
        textCell.Value = OperationDescriptor.Text(operation);
        row.Cells.Add(textCell);

        DataGridViewCheckBoxCell inheritedCell = new();
        row.Cells.Add(inheritedCell);
        inheritedCell.ReadOnly = true;

        DataGridViewCheckBoxCell allowCell = new();
        row.Cells.Add(allowCell);

        DataGridViewCheckBoxCell denyCell = new();
        row.Cells.Add(denyCell);

        return row;
    }

    private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks come with negative indexes and are ignored.
        if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
        {
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            DataGridViewCell cell = row.Cells[e.ColumnIndex];
            // How a click is handled depends on whether the parent ACL has an entry for this row's
            // operation and the shown subject.
            AccessControlEntry inheritedAce = InheritedAceForRow(row);
            if (inheritedAce is null)
            {
                AccessSelectionForNonInheritedAce(row, cell, e.ColumnIndex);
            }
            else
            {
                AccessSelectionForInheritedAce(row, cell, e.ColumnIndex, inheritedAce);
            }
        }
    }

    /// <summary>
    /// Keeps Allow and Deny exclusive: checking one clears the other, while unchecking leaves both
    /// clear, which means no access.
    /// </summary>
    private void AccessSelectionForNonInheritedAce(DataGridViewRow row, DataGridViewCell cell, int columnIndex)
    {
        if (columnIndex == allowColumn.Index && IsCheckBoxCellChecked(cell))
        {
            SetDenyChecked(row, false);
        }
        else if (columnIndex == denyColumn.Index && IsCheckBoxCellChecked(cell))
        {
            SetAllowChecked(row, false);
        }
    }

    private void AccessSelectionForInheritedAce(
        DataGridViewRow row, DataGridViewCell cell, int columnIndex, AccessControlEntry inheritedAce)
    {
        // Clicks on the text and Inherited columns change nothing.
        if (columnIndex == allowColumn.Index || columnIndex == denyColumn.Index)
        {
            // Checking a box overrides the inherited value; unchecking sets the inherited flag
            // and restores the parent's access to the row.
            if (IsCheckBoxCellChecked(cell))
            {
                SetInheritedChecked(row, false);
                AccessSelectionForNonInheritedAce(row, cell, columnIndex);
            }
            else
            {
                SetInheritedChecked(row, true);
                // Commits the pending check box edit before the row's values are overwritten.
                dataGridView1.EndEdit();
                SetAccessForRow(row, inheritedAce);
            }
        }
    }

    /// <summary>
    /// Shows an inherited access: Allow checks Allow, and any other access checks Deny. The
    /// Inherited box is left unchanged.
    /// </summary>
    private void SetAccessForRow(DataGridViewRow row, AccessControlEntry inheritedAce)
    {
        if (inheritedAce.Access == OperationAccess.Allow)
        {
            SetAllowChecked(row, true);
            SetDenyChecked(row, false);
        }
        else
        {
            SetDenyChecked(row, true);
            SetAllowChecked(row, false);
        }
    }

    private AccessControlEntry InheritedAceForRow(DataGridViewRow row)
    {
        AccessControlEntry inheritedAce = null;
        if (InheritedAccessControlList is not null)
        {
            // Matches on the row's operation and the last selected subject, which is the subject
            // the grid shows; the result is null when nothing matches.
            inheritedAce = InheritedAccessControlList.Entries.FirstOrDefault(
                a => a.Operation.Equals((Operation)row.Tag) &&
                     a.SubjectId.Equals(_lastSelectedSubject.UniqueId));
        }

        return inheritedAce;
    }
}
