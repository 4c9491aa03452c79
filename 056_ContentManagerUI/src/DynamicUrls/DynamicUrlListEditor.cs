/*
 * A WinForms control that edits a list of DynamicUrl entries held by a DynamicUrlListViewModel: a
 * ListBox shows the items and has its selection bound to the ViewModel, and Add, Edit, Delete and
 * Move buttons run the ViewModel's commands. Button Enabled and Visible states are data-bound to
 * the ViewModel's flags, so the ViewModel decides what is allowed and this control only forwards
 * clicks. The ViewModel must be set before the control loads and cannot change after that. A
 * command started through HideAndExecuteCommand may send a browse message on the shared
 * strong-reference messenger; the editor running that command answers by showing UrlBrowseDialog
 * and writing the chosen URL back into the message. When the control sits in a ToolStripDropDown,
 * clicks and commands close that drop-down, and owner-drawn rows are measured and painted by the
 * DynamicUrlListEditorItem subclass.
 */
using System.Drawing;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf.DynamicUrls;

namespace ContentManager.UI.DynamicUrls;
internal class DynamicUrlListEditor : UserControl
{
    /// <summary>
    /// Set at the start of OnLoad, in design mode too, and never cleared; from then on the
    /// ViewModel setter throws.
    /// </summary>
    private bool _isLoaded;

    /// <summary>
    /// True only for the duration of cmd.Execute in HideAndExecuteCommand. It is reset in a finally
    /// block, so a command that throws does not leave this editor answering later browse messages.
    /// </summary>
    private bool _isExecutingCommand;

    private System.ComponentModel.IContainer components;

    private ListBox _urlListBox;

    private Button _addButton;

    private Button _editButton;

    private Button _deleteButton;

    private Button _moveUpButton;

    private Button _moveDownButton;

    private Panel _buttonPanel;

    private TableLayoutPanel _tablePanel;
    private DynamicUrlListViewModel _viewModel;

    /// <summary>
    /// Gets/Sets the underlying ViewModel for the list this is editing.
    /// </summary>
    public DynamicUrlListViewModel ViewModel
    {
        get
        {
            return _viewModel;
        }
        set
        {
            // OnLoad binds the list and the buttons to the current instance only once, so
            // replacing it afterwards is refused.
            if (_isLoaded)
            {
                throw new InvalidOperationException("DynamicUrlListEditor: Cannot set ViewModel after loading.");
            }

            _viewModel = value;
        }
    }

    /// <summary>
    /// If not null, this Control will be used as the owner of the UrlBrowseDialog if it is shown.
    /// </summary>
    /// <returns>The overriding Control to use as the owner to the dialog.</returns>
    public Control? UrlBrowseDialogOwner { get; set; }

    public Panel ButtonPanel { get { return _buttonPanel; } }

    public ListBox ListControl { get { return _urlListBox; } }

    public DrawMode DrawMode
    {
        get
        {
            return _urlListBox.DrawMode;
        }
        set
        {
            // With DrawMode.Normal, as the dialog sets it, the ListBox paints its own rows and the
            // DrawItem and MeasureItem handlers do not run. OwnerDrawFixed raises DrawItem, and
            // OwnerDrawVariable raises MeasureItem as well.
            _urlListBox.DrawMode = value;
        }
    }

    public int ItemHeight
    {
        get
        {
            return _urlListBox.ItemHeight;
        }
        set
        {
            _urlListBox.ItemHeight = value;
        }
    }

    /// <summary>
    /// Defaults to true; when false, a double click only selects a row and closes a hosting
    /// drop-down, as a single click does.
    /// </summary>
    public bool EditOnDoubleClick { get; set; } = true;

    public DynamicUrlListEditor()
    {
        InitializeComponent();
        // The strong-reference messenger keeps this control alive until Dispose unregisters it.
        // Each live editor receives every browse message, so only the editor whose command sent it
        // answers.
        StrongReferenceMessenger.Default.Register<DynamicUrlListEditor, DynamicUrlListBrowseUrlMessage>(this, (r,m) => r.HandleBrowseUrlMessage(m));
        _urlListBox.Click += UrlListBox_Click;
        _urlListBox.DoubleClick += UrlListBox_DoubleClick;
        _urlListBox.MeasureItem += UrlListBox_MeasureItem;
        _urlListBox.DrawItem += UrlListBox_DrawItem;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // Set before the design-mode check, so the ViewModel setter also refuses changes after a
        // designer load.
        _isLoaded = true;

        if (!DesignMode)
        {
            if (_viewModel == null)
            {
                throw new InvalidOperationException("DynamicUrlListEditor: ViewModel must be set before loading.");
            }

            // The SelectedIndex binding updates the ViewModel on every property change, so picking
            // a row updates the ViewModel's selection, which the Can... flags bound below reflect.
            _urlListBox.DataSource = _viewModel.Items;
            _urlListBox.DataBindings.Add("SelectedIndex", _viewModel, "SelectedIndex", true, DataSourceUpdateMode.OnPropertyChanged);

            _addButton.DataBindings.Add("Enabled", _viewModel, "CanAddItem");
            _editButton.DataBindings.Add("Enabled", _viewModel, "CanEditSelectedItem");
            _deleteButton.DataBindings.Add("Enabled", _viewModel, "CanDeleteSelectedItem");

            _moveUpButton.DataBindings.Add("Enabled", _viewModel, "CanMoveSelectedItemUp");
            // Both move buttons follow the same ShowMoveButtons flag, so they are shown or hidden
            // together.
            _moveUpButton.DataBindings.Add("Visible", _viewModel, "ShowMoveButtons");

            _moveDownButton.DataBindings.Add("Enabled", _viewModel, "CanMoveSelectedItemDown");
            _moveDownButton.DataBindings.Add("Visible", _viewModel, "ShowMoveButtons");

            // Orientation is read only here, once at load, to place the list and the button panel
            // in the two table rows.
            UpdateOrientation();
        }
    }

    private void UpdateOrientation()
    {
        // ButtonsOnBottom puts the list above the buttons; any other value puts the buttons first.
        if (_viewModel.Orientation == DynamicUrlListEditorOrientation.ButtonsOnBottom)
        {
            // This is the same placement InitializeComponent already gives: list in row 0, buttons
            // in row 1.
            _tablePanel.SetRow(_urlListBox, 0);
            _tablePanel.SetRow(_buttonPanel, 1);
        }
        else
        {
            _tablePanel.SetRow(_buttonPanel, 0);
            _tablePanel.SetRow(_urlListBox, 1);
        }
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        HideAndExecuteCommand(_viewModel.DeleteSelectedItemCommand);
    }

    /// <summary>
    /// Handles the Click event of the _urlListBox control.
    /// </summary>
    /// <remarks>
    /// A double click also results in a Click event and then a DoubleClick event.
    /// </remarks>
    private void UrlListBox_Click(object sender, EventArgs e)
    {
        // A single click only closes a hosting drop-down; the selection change itself reaches the
        // ViewModel through the SelectedIndex binding.
        HideIfHostedInToolStrip();
    }

    /// <summary>
    /// Handles the DoubleClick event of the _urlListBox control.
    /// </summary>
    /// <remarks>
    /// A double click also results in a Click event and then a DoubleClick event.
    /// </remarks>
    private void UrlListBox_DoubleClick(object sender, EventArgs e)
    {
        // Because Click has already run, a hosting drop-down is closed before the edit command
        // starts.
        if (EditOnDoubleClick) { EditSelectedItem(); }
    }

    private void EditSelectedItem()
    {
        HideAndExecuteCommand(_viewModel.EditSelectedItemCommand);
    }

    private void HideAndExecuteCommand(System.Windows.Input.ICommand cmd)
    {
        // When the command can't run, nothing happens: the drop-down stays open and the flag is
        // never set.
        if (cmd.CanExecute(null))
        {
            HideIfHostedInToolStrip();
            // Marks this editor as the one whose command is running, so HandleBrowseUrlMessage
            // shows a dialog here and the other registered editors ignore the message.
            _isExecutingCommand = true;
            try
            {
                cmd.Execute(null);
            }
            finally
            {
                _isExecutingCommand = false;
            }
        }
    }

    private void UrlListBox_MeasureItem(object sender, MeasureItemEventArgs e)
    {
        // The ListBox can raise this with index -1, for example while the list is empty, and the
        // bounds check skips that case. Each item must be the WinForms DynamicUrlListEditorItem
        // below, because the null-forgiving call after the as-cast is made on whatever ItemAt
        // returns.
        if (IsIndexInRange(e.Index))
        {
            (_viewModel.ItemAt(e.Index) as DynamicUrlListEditorItem)!.Measure(e);
        }
    }

    private void UrlListBox_DrawItem(object sender, DrawItemEventArgs e)
    {
        if (IsIndexInRange(e.Index))
        {
            (_viewModel.ItemAt(e.Index) as DynamicUrlListEditorItem)!.Draw(e);
        }
    }

    private bool IsIndexInRange(int index)
    {
        // Valid indexes run from 0 to count - 1; with 3 items, 0 to 2 pass and 3 fails. Count()
        // enumerates Items on every draw or measure call.
        return (0 <= index) && (index < _viewModel.Items.Count());
    }

    private void EditButton_Click(object sender, EventArgs e)
    {
        EditSelectedItem();
    }

    private void AddButton_Click(object sender, EventArgs e)
    {
        // The Add button and external callers of AddFloor share one path, including the CanExecute
        // check and the drop-down hide.
        AddFloor();
    }

    /// <summary>
    /// Programmatically simulate a click of the Add button.
    /// </summary>
    public void AddFloor()
    {
        HideAndExecuteCommand(_viewModel.AddItemCommand);
    }

    /// <summary>
    /// Assuming this Control is in a container hierarchy with an OwnerItem
    /// that has a HideDropDown method, will call it.
    /// </summary>
    /// <returns>
    /// True if HideDropDown was called; otherwise, false.
    /// </returns>
    private bool HideIfHostedInToolStrip()
    {
        // Nothing happens unless Parent is a ToolStripDropDown with an OwnerItem; otherwise item
        // is null and the method returns false.
        ToolStripDropDownItem item = (ToolStripDropDownItem)(Parent as ToolStripDropDown)?.OwnerItem;

        if (item != null)
        {
            item.HideDropDown();
            return true;
        }

        return false;
    }

    private void HandleBrowseUrlMessage(DynamicUrlListBrowseUrlMessage msg)
    {
        // The flag is checked first, so an idle editor never opens a dialog. If the dialog is
        // cancelled, msg.Result is left as the sender set it.
        if (_isExecutingCommand && ShowUrlBrowseDialog(msg.UrlViewModel, out DynamicUrl? result))
        {
            msg.Result = result;
        };
    }
    private bool ShowUrlBrowseDialog(UrlBrowseViewModel urlViewModel, out DynamicUrl? result)
    {
        // A fresh UserSettings object is created for each dialog.
        Wpf.DynamicUrls.UrlBrowseDialog dlg = new Wpf.DynamicUrls.UrlBrowseDialog(urlViewModel, new UserSettings());
        // The override owner is used when set; otherwise this control owns the dialog.
        Control owner = UrlBrowseDialogOwner ?? this;

        // A null dialog result counts as false, the same as a cancel.
        if (dlg.ShowFromWinForms(owner).GetValueOrDefault())
        {
            // The chosen URL is read from urlViewModel after the dialog closes, so the dialog
            // reports its choice through that view model.
            result = urlViewModel.DynamicUrl;
            return true;
        }

        result = null;
        return false;
    }

    private void MoveUpButton_Click(object sender, EventArgs e)
    {
        // Move commands skip HideAndExecuteCommand, so they leave a hosting drop-down open and
        // leave _isExecutingCommand false, which means this editor does not answer browse messages
        // sent during a move.
        var cmd = _viewModel.MoveSelectedItemUpCommand;

        if (cmd.CanExecute(null))
        {
            cmd.Execute(null);
        }
    }

    private void MoveDownButton_Click(object sender, EventArgs e)
    {
        var cmd = _viewModel.MoveSelectedItemDownCommand;

        if (cmd.CanExecute(null))
        {
            cmd.Execute(null);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            StrongReferenceMessenger.Default.UnregisterAll(this);

            // Each ListBox item is cast to the ViewModels item type and disposed, so the items end
            // their life together with this control.
            foreach (object item in _urlListBox.Items)
            {
                ((ContentManager.UI.ViewModels.DynamicUrls.DynamicUrlListEditorItem)item).Dispose();
            }

            // components is never assigned by InitializeComponent, so it is null here unless set
            // elsewhere.
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this._urlListBox = new System.Windows.Forms.ListBox();
        this._addButton = new System.Windows.Forms.Button();
        this._editButton = new System.Windows.Forms.Button();
        this._deleteButton = new System.Windows.Forms.Button();
        this._moveUpButton = new System.Windows.Forms.Button();
        this._moveDownButton = new System.Windows.Forms.Button();
        this._buttonPanel = new System.Windows.Forms.Panel();
        this._tablePanel = new System.Windows.Forms.TableLayoutPanel();
        this._buttonPanel.SuspendLayout();
        this._tablePanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // _urlListBox
        // 
        this._urlListBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this._urlListBox.FormattingEnabled = true;
        this._urlListBox.IntegralHeight = false;
        this._urlListBox.Location = new System.Drawing.Point(0, 0);
        this._urlListBox.Margin = new System.Windows.Forms.Padding(0);
        this._urlListBox.Name = "_urlListBox";
        this._urlListBox.Size = new System.Drawing.Size(318, 153);
        this._urlListBox.TabIndex = 0;
        // 
        // _addButton
        // 
        this._addButton.Location = new System.Drawing.Point(2, 0);
        this._addButton.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
        this._addButton.Name = "_addButton";
        this._addButton.Size = new System.Drawing.Size(56, 23);
        this._addButton.TabIndex = 1;
        this._addButton.Text = "&Add...";
        this._addButton.UseVisualStyleBackColor = true;
        this._addButton.Click += new System.EventHandler(this.AddButton_Click);
        // 
        // _editButton
        // 
        this._editButton.Location = new System.Drawing.Point(60, 0);
        this._editButton.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
        this._editButton.Name = "_editButton";
        this._editButton.Size = new System.Drawing.Size(56, 23);
        this._editButton.TabIndex = 2;
        this._editButton.Text = "&Edit...";
        this._editButton.UseVisualStyleBackColor = true;
        this._editButton.Click += new System.EventHandler(this.EditButton_Click);
        // 
        // _deleteButton
        // 
        this._deleteButton.Location = new System.Drawing.Point(118, 0);
        this._deleteButton.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
        this._deleteButton.Name = "_deleteButton";
        this._deleteButton.Size = new System.Drawing.Size(56, 23);
        this._deleteButton.TabIndex = 3;
        this._deleteButton.Text = "&Delete";
        this._deleteButton.UseVisualStyleBackColor = true;
        this._deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
        // 
        // _moveUpButton
        // 
        this._moveUpButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this._moveUpButton.Image = ContentManager.UI.Properties.Resources.MoveUp;
        this._moveUpButton.Location = new System.Drawing.Point(270, 0);
        this._moveUpButton.Margin = new System.Windows.Forms.Padding(0);
        this._moveUpButton.Name = "_moveUpButton";
        this._moveUpButton.Size = new System.Drawing.Size(23, 23);
        this._moveUpButton.TabIndex = 4;
        this._moveUpButton.UseVisualStyleBackColor = true;
        this._moveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
        // 
        // _moveDownButton
        // 
        this._moveDownButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this._moveDownButton.Image = ContentManager.UI.Properties.Resources.MoveDown;
        this._moveDownButton.Location = new System.Drawing.Point(293, 0);
        this._moveDownButton.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
        this._moveDownButton.Name = "_moveDownButton";
        this._moveDownButton.Size = new System.Drawing.Size(23, 23);
        this._moveDownButton.TabIndex = 5;
        this._moveDownButton.UseVisualStyleBackColor = true;
        this._moveDownButton.Click += new System.EventHandler(this.MoveDownButton_Click);
        // 
        // _buttonPanel
        // 
        this._buttonPanel.Controls.Add(this._addButton);
        this._buttonPanel.Controls.Add(this._moveDownButton);
        this._buttonPanel.Controls.Add(this._editButton);
        this._buttonPanel.Controls.Add(this._moveUpButton);
        this._buttonPanel.Controls.Add(this._deleteButton);
        this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this._buttonPanel.Location = new System.Drawing.Point(0, 156);
        this._buttonPanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
        this._buttonPanel.Name = "_buttonPanel";
        this._buttonPanel.Size = new System.Drawing.Size(318, 23);
        this._buttonPanel.TabIndex = 0;
        // 
        // _tablePanel
        // 
        this._tablePanel.ColumnCount = 1;
        this._tablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this._tablePanel.Controls.Add(this._buttonPanel, 0, 1);
        this._tablePanel.Controls.Add(this._urlListBox, 0, 0);
        this._tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this._tablePanel.Location = new System.Drawing.Point(0, 0);
        this._tablePanel.Margin = new System.Windows.Forms.Padding(0);
        this._tablePanel.Name = "_tablePanel";
        this._tablePanel.RowCount = 2;
        this._tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this._tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
        this._tablePanel.Size = new System.Drawing.Size(318, 179);
        this._tablePanel.TabIndex = 0;
        // 
        // DynamicUrlListEditor
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this._tablePanel);
        this.Name = "DynamicUrlListEditor";
        this.Size = new System.Drawing.Size(318, 179);
        this._buttonPanel.ResumeLayout(false);
        this._tablePanel.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    #endregion
}

/// <summary>
/// Represents a single row in a DynamicUrlListEditor.
/// </summary>
public class DynamicUrlListEditorItem : ContentManager.UI.ViewModels.DynamicUrls.DynamicUrlListEditorItem
{
    /// <summary>
    /// The URL and its owning list ViewModel go straight to the base item; this subclass adds only
    /// WinForms measuring and drawing.
    /// </summary>
    public DynamicUrlListEditorItem(DynamicUrl url, DynamicUrlListViewModel viewModel) : base(url, viewModel)
    {
    }

    /// <summary>
    /// This item should set the MeasureItemEventArgs.ItemWidth and/or ItemHeight.
    /// </summary>
    public virtual void Measure(MeasureItemEventArgs e)
    {
    }

    /// <summary>
    /// This item should draw itself using System.Drawing functions and methods on the Graphics
    /// member of DrawItemEventArgs.
    /// </summary>
    /// <remarks>
    /// Typically, the first line of the implementation should be:
    ///     e.DrawBackground();
    /// 
    /// The last line might possibly be:
    ///     e.DrawFocusRectangle();
    ///     
    /// In between is where the item should be drawn.
    /// </remarks>
    public virtual void Draw(DrawItemEventArgs e)
    {
        // The background is painted first so that the selection highlight lies under the text.
        // e.ForeColor already carries the highlight text color for a selected row.
        e.DrawBackground();

        using (SolidBrush textBrush = new SolidBrush(e.ForeColor))
        {
            // The row text is whatever ToString() returns for the item, clipped to e.Bounds; the
            // brush is disposed when the using block ends.
            e.Graphics.DrawString(this.ToString(), e.Font, textBrush, e.Bounds, StringFormat.GenericDefault);
        }

        // Drawn last so that the focus outline lies on top of the text.
        e.DrawFocusRectangle();
    }
}
