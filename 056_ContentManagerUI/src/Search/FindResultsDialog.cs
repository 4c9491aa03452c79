/*
 * Window hosting a FindResultsControl for a fixed set of search results. The public constructor
 * gives the control the controller, copies the results and subscribes to the control's events.
 * Link clicks are re-raised as this dialog's own NameLinkClicked, and a completed delete closes
 * the dialog.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.Search;

public partial class FindResultsDialog : Form
{
    public FindResultsDialog(MainFormController controller, IEnumerable<ILevel> searchResults) : this()
    {
        _findResultsControl.Controller = controller;
        // Copied into a list, so the caller's sequence is enumerated once, here.
        SearchResults = new List<ILevel>(searchResults);
        _findResultsControl.NameLinkClicked += FindResultsControl_NameLinkClicked;
        _findResultsControl.ItemsDeleted += FindResultsControl_ItemsDeleted;
    }

    /// <summary>
    /// Private, so callers must go through the constructor that supplies a controller and results.
    /// </summary>
    private FindResultsDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Set this before showing the dialog, because the control reads it when it loads.
    /// </summary>
    public bool ShowDeleteInText
    {
        get => _findResultsControl.ShowDeleteInText;
        set => _findResultsControl.ShowDeleteInText = value;
    }


    public event EventHandler<LevelEventArgs> NameLinkClicked;

    private void OnNameLinkClicked(ILevel level)
    {
        EventHandler<LevelEventArgs> nameLinkClicked = NameLinkClicked;
        if (nameLinkClicked != null)
        {
            LevelEventArgs args = new LevelEventArgs(level);
            nameLinkClicked(this, args);
        }
    }

    protected override void OnLoad(System.EventArgs e)
    {
        base.OnLoad(e);
        // The controller was already given to the control in the constructor, which SetResults
        // needs.
        _findResultsControl.SetResults(SearchResults);
    }

    private IEnumerable<ILevel> SearchResults { get; set; }

    private void FindResultsControl_ItemsDeleted(object sender, System.EventArgs e)
    {
        // The results just deleted would be stale, so the dialog closes rather than showing them
        // again.
        Close();
    }

    private void FindResultsControl_NameLinkClicked(object sender, LevelEventArgs e)
    {
        OnNameLinkClicked(e.Level);
    }

    private void CloseButton_Click(object sender, System.EventArgs e)
    {
        Close();
    }
}
