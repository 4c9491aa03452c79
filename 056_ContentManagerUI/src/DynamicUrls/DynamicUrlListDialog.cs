/*
 * Wraps a DynamicUrlListEditor in a dialog with OK and Cancel buttons, and enables OK only while
 * the list holds at least MinimumItems entries. The dialog keeps no list state of its own: its
 * ViewModel property forwards to the embedded editor. A caller must assign ViewModel before the
 * form loads, because OnLoad reads it right away. After loading, the item-added, item-deleted and
 * Items-changed notifications from the ViewModel each re-run the same count check that drives OK.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using ContentManager.UI.ViewModels.DynamicUrls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ContentManager.UI.DynamicUrls;
internal class DynamicUrlListDialog : Form
{
    /// <summary>
    /// Defaults to 0, so unless a minimum is set, OK stays enabled for any count, empty lists
    /// included, since Count() &gt;= 0 always holds.
    /// </summary>
    private int _minItems;

    private System.ComponentModel.IContainer components;

    private GroupBox groupBox1;

    private Button okButton;

    private Button cancelButton;

    private DynamicUrlListEditor listEditor;

    /// <summary>
    /// Gets/Sets the underlying ViewModel for the list this is editing.
    /// </summary>
    public DynamicUrlListViewModel ViewModel
    {
        get
        {
            // Both get and set go to the list editor, whose setter throws
            // InvalidOperationException once the editor has loaded, so assign this before the
            // dialog is shown.
            return listEditor.ViewModel;
        }
        set
        {
            listEditor.ViewModel = value;
        }
    }

    public DynamicUrlListDialog()
    {
        InitializeComponent();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Skipped in the designer, where no ViewModel is assigned and every read below would fail.
        if (!DesignMode)
        {
            // Only the form's direct children are searched, so a control placed inside groupBox1
            // is not reached by this loop.
            foreach (EntityPropertiesControl item in Controls.OfType<EntityPropertiesControl>())
            {
                item.IsReadOnly = ViewModel.IsReadOnly;
            }

            ViewModel.ItemAdded += ViewModel_ItemAdded;
            ViewModel.ItemDeleted += ViewModel_ItemDeleted;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Gives OK its initial state before any list change arrives; e.g. with MinimumItems 1
            // and an empty list, OK starts disabled.
            CheckIsValid();
        }
    }

    /// <summary>
    /// Gets/sets the minimum number of items which are allowed to be on the list before the OK button
    /// is enabled.
    /// </summary>
    /// <remarks>
    /// Gets and Sets must be non-negative, otherwise an ArgumentException is thrown.
    /// </remarks>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public int MinimumItems
    {
        get
        {
            return _minItems;
        }
        set
        {
            // For example, -1 throws here and leaves the old minimum in place, while 0 is
            // accepted.
            if (value < 0)
            {
                throw new ArgumentException("Value must be non-negative, not " + value + ".");
            }

            _minItems = value;
            // Re-evaluated at once so changing the minimum after load updates OK immediately;
            // when no ViewModel is assigned yet, the check made in OnLoad sets OK instead.
            if (ViewModel != null)
            {
                CheckIsValid();
            }
        }
    }

    private void ViewModel_ItemDeleted(object sender, EventArgs e)
    {
        CheckIsValid();
    }

    private void ViewModel_ItemAdded(object sender, EventArgs e)
    {
        CheckIsValid();
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change to the whole Items property affects the count; selection and other
        // property changes leave OK as it is.
        if (e.PropertyName == "Items")
        {
            CheckIsValid();
        }
    }

    private void CheckIsValid()
    {
        // Example: MinimumItems 2 with one item gives 1 >= 2, so OK is disabled; an ItemAdded for
        // a second item re-runs this, 2 >= 2 holds, and OK turns on.
        okButton.Enabled = ViewModel.Items.Count() >= MinimumItems;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // InitializeComponent never assigns components, so the null check is what keeps this from
        // throwing.
        if ((disposing) && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        listEditor = new ContentManager.UI.DynamicUrls.DynamicUrlListEditor();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
        this.groupBox1.Controls.Add(listEditor);
        this.groupBox1.Location = new System.Drawing.Point(12, 13);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(436, 204);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        // 
        // okButton
        // 
        this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        this.okButton.DialogResult = DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(292, 223);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 1;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        // 
        // cancelButton
        // 
        this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(374, 223);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 2;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // listEditor
        // 
        listEditor.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
        listEditor.DrawMode = DrawMode.Normal;
        listEditor.EditOnDoubleClick = true;
        listEditor.ItemHeight = 13;
        listEditor.Location = new System.Drawing.Point(6, 19);
        listEditor.Name = "listEditor";
        listEditor.Size = new System.Drawing.Size(424, 179);
        listEditor.TabIndex = 0;
        listEditor.UrlBrowseDialogOwner = null;
        listEditor.ViewModel = null;
        // 
        // DynamicUrlListDialog
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(460, 257);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.groupBox1);
        this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
        this.Name = "DynamicUrlListDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Dynamic URL List";
        this.groupBox1.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    #endregion
}
