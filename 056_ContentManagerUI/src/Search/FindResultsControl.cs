/*
 * Shows a set of levels as checkable grid rows and lets the user delete the checked ones.
 * SetResults keeps only the levels the user may view and wraps each in a SearchResultViewModel
 * bound to the grid. It also makes the checkbox read-only wherever the item cannot be deleted.
 * Checkbox edits are committed at once, so CellValueChanged can refresh the button states through
 * UpdateResultsControls. Deleting sorts the checked levels by kind, asks for confirmation, calls
 * the controller with autosave paused, then raises ItemsDeleted; Controller must be set before
 * SetResults or a delete runs.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.Saving;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Search;

public partial class FindResultsControl : UserControl
{
    #region Private

    /// <summary>
    /// The format arguments are the verb from DeleteText and either the single item's Item text or
    /// the count of checked items.
    /// </summary>
    private const string DeleteOneItem = "Are you sure you want to {0} the item '{1}'?";
    private const string DeleteNItems = "Are you sure you want to {0} these {1} items?";

    /// <summary>
    /// Bound as the grid's data source, so grid row i shows list entry i; SetResults and the
    /// link-click handler both rely on this.
    /// </summary>
    private readonly BindingList<SearchResultViewModel> _searchResults =
        [];

    #endregion

    public FindResultsControl()
    {
        InitializeComponent();
        // Columns come from the designer with DataPropertyName set, so auto-generation is turned
        // off to keep the grid from adding its own columns.
        _resultsGridView.AutoGenerateColumns = false;
        // With no rows yet, this disables all three buttons.
        UpdateResultsControls();
        ShowDeleteInText = true;
    }

    public MainFormController Controller { get; set; }

    public bool ShowDeleteInText { get; set; }

    public void SetResults(IEnumerable<ILevel> results)
    {
        // Administrators see every result, and other users see only the levels
        // PermissionsManager.CanViewLevel allows. Levels for which CreateInstance returns null are
        // dropped.
        IDataLookupHelper lookupHelper = Controller.DataProviderService;

        _searchResults.Clear();
        foreach (ILevel level in results)
        {
            if (lookupHelper.IsAdministrator ||
                PermissionsManager.CanViewLevel(lookupHelper.User, level, lookupHelper))
            {
                SearchResultViewModel instance = SearchResultViewModel.CreateInstance(level, lookupHelper);
                if (instance != null)
                {
                    _searchResults.Add(instance);
                }
            }
        }

        // Grid rows only exist after this assignment, so the per-row loop below must follow it.
        _resultsGridView.DataSource = _searchResults;

        // Walks the results and the grid rows in step; column 0 is the checkbox column.
        int i = 0;
        foreach (SearchResultViewModel result in _searchResults)
        {
            DataGridViewCell cell = _resultsGridView.Rows[i].Cells[0];
            cell.ReadOnly = !result.CanDelete;
            if (!result.CanDelete)
            {
                cell.ToolTipText = "You cannot delete this item.";
            }

            i++;
        }

        UpdateResultsControls();
    }

    public event EventHandler ItemsDeleted;

    private void OnItemsDeleted(EventArgs e)
    {
        ItemsDeleted?.Invoke(this, e);
    }

    public event EventHandler<LevelEventArgs> NameLinkClicked;

    private void OnNameLinkClicked(ILevel level)
    {
        if (NameLinkClicked != null)
        {
            LevelEventArgs args = new LevelEventArgs(level);
            NameLinkClicked(this, args);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // ShowDeleteInText is read only here, so changing it after load no longer affects the verb
        // or the button text; DeleteText stays null until this runs.
        DeleteText = ShowDeleteInText ? "delete" : "remove";
        _deleteButton.Text = ShowDeleteInText ? "&Delete" : "&Remove";
    }

    private string DeleteText { get; set; }

    private void UpdateResultsControls()
    {
        bool checkedItem;
        if (_resultsGridView.Rows.Count > 0)
        {
            _checkAllButton.Enabled = true;
            _checkNoneButton.Enabled = true;
            // Delete is enabled only when at least one bound result has Selected set.
            checkedItem = (from r in _searchResults
                where r.Selected
                select r).FirstOrDefault() != null;
        }
        else
        {
            _checkAllButton.Enabled = false;
            _checkNoneButton.Enabled = false;
            checkedItem = false;
        }

        _deleteButton.Enabled = checkedItem;
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        DeleteCheckedItems();
    }

    private void DeleteCheckedItems()
    {
        // Each checked level goes into the first list it matches: templates, apps, contents, or
        // others if it is an ICompanyItem. Any other level is skipped but still counted in the
        // confirmation.
        List<Content> contents = [];
        List<FormatTemplate> templates = [];
        List<SignApp> apps = [];
        List<ILevel> others = [];
        // The query is lazy and runs again for Count and First below.
        IEnumerable<SearchResultViewModel> selectedItems =
            from result in _searchResults
            where result.Selected
            select result;
        foreach (SearchResultViewModel result in selectedItems)
        {
            ILevel level = result.Level;
            if (level is FormatTemplate template)
            {
                templates.Add(template);
            }
            else if (level is SignApp app)
            {
                apps.Add(app);
            }
            else if (level is Content content)
            {
                contents.Add(content);
            }
            else if (level is ICompanyItem)
            {
                others.Add(level);
            }
        }

        // Worked example: one checked item X gives "Are you sure you want to delete the item
        // 'X'?"; three checked items give "Are you sure you want to delete these 3 items?".
        int n = selectedItems.Count();
        string message = n == 1
            ? string.Format(DeleteOneItem, DeleteText, selectedItems.First().Item)
            : string.Format(DeleteNItems, DeleteText, n);
        DialogResult result2 = MessageBox.Show(message, "Confirm Deletion",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (result2 == DialogResult.Yes)
        {
            try
            {
                // Autosave stays paused for the whole batch and is resumed in finally, even if a
                // controller call throws.
                Autosave.Pause();

                // Only the others list is checked first; if that check fails, those items are
                // skipped while contents, templates and apps are still deleted.
                bool success = Controller.CheckDeleteTreeItems(others);
                if (success)
                {
                    Controller.DeleteTreeItems(others);
                }

                Controller.DeleteContents(contents, false);
                Controller.DeleteTemplatesAndCategories(templates, false);
                Controller.DeleteAppsAndCategories(apps, false);
            }
            finally
            {
                Autosave.Resume();
            }

            // Raised only after confirmation and only if no delete call threw.
            OnItemsDeleted(EventArgs.Empty);
        }
    }

    private void CheckAllButton_Click(object sender, EventArgs e)
    {
        CheckAll();
    }

    private void CheckAll()
    {
        foreach (DataGridViewRow row in _resultsGridView.Rows)
        {
            DataGridViewCell checkCell = row.Cells[0];
            // Read-only cells are the ones SetResults marked as not deletable, so Select All
            // leaves them unchecked.
            if (!checkCell.ReadOnly)
            {
                checkCell.Value = true;
            }
        }

        UpdateResultsControls();
    }

    private void CheckNoneButton_Click(object sender, EventArgs e)
    {
        CheckNone();
    }

    private void CheckNone()
    {
        foreach (DataGridViewRow row in _resultsGridView.Rows)
        {
            // Unlike CheckAll, this clears every row, read-only ones included.
            row.Cells[0].Value = false;
        }

        UpdateResultsControls();
    }

    private void ResultsGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        // Column 1 is the Item link column; a negative RowIndex means the header row.
        if (e.ColumnIndex == 1 && e.RowIndex >= 0)
        {
            ILevel level = _searchResults[e.RowIndex].Level;
            OnNameLinkClicked(level);
        }
    }

    private void ResultsGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // A checkbox edit otherwise stays pending until the cell loses focus. Committing it here
        // writes the Selected value at once and raises CellValueChanged.
        if (_resultsGridView.IsCurrentCellDirty)
        {
            _resultsGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }

    private void ResultsGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // Only checkbox changes can change the button states.
        if (e.ColumnIndex == 0)
        {
            UpdateResultsControls();
        }
    }
}
