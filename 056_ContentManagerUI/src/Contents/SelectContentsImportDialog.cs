/*
 * Shows a checkable, name-sorted list of Content items next to a category tree, and enables OK
 * only when at least one item is checked and a category node is selected. The Contents setter
 * copies, sorts and displays the items. The list rows stay index-parallel to _contents, so checked
 * indices map back to Content objects in SelectedContents. Set ShowStatusForWorkingCopyItems
 * before Contents, because row text is built only when Contents is assigned. Set SelectedContents
 * after Contents, because it matches against the current list. The constructor that takes a data
 * helper loads the categories, and if there are none it hides the selector and shrinks the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.DynamicUrls;

namespace ContentManager.UI.Contents
{
    /// <summary>
    /// Summary description for SelectContentsImportDialog.
    /// </summary>
    public class SelectContentsImportDialog : Form
    {
        private IContainer components;
        private GroupBox groupBox1;
        private Button cancelButton;
        private Button okButton;
        private Button selectAllButton;
        private Button clearAllButton;
        private CheckedListBox contentsListBox;
        private Label contentsListBoxLabel;
        private CategorySelector categorySelector;

        #region Constructors
        /// <summary>
        /// Sorted copy of the assigned contents. Index i matches row i of contentsListBox.
        /// </summary>
        private readonly List<Content> _contents = new List<Content>();

        public SelectContentsImportDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public SelectContentsImportDialog(IDataProviderHelper dataHelper, Guid selectedCategoryId)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            categorySelector.CategorySelectControl.DataHelper = dataHelper;
            // Each category selection re-evaluates whether OK can be enabled.
            categorySelector.CategorySelectControl.AfterSelect += CategorySelectControl_AfterSelect;
            categorySelector.CategorySelectControl.SelectedCategoryId = selectedCategoryId;
            categorySelector.CategorySelectControl.LoadCategories(typeof(ContentCategory));
            // No categories: hide the selector, shrink to MinimumSize (349×306 from the designer),
            // and anchor the list and buttons to the bottom so the list takes the freed height.
            if (categorySelector.CategorySelectControl.Root.Nodes.Count == 0)
            {
                categorySelector.Visible = false;
                Size = MinimumSize;
                // now that the selector is hidden ...
                contentsListBox.Anchor |= AnchorStyles.Bottom; // the list should also occupy some of the space recovered from the selector
                selectAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                clearAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            }
        }

        private void CategorySelectControl_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CheckValidity();
        }
        #endregion

        #region Component Event Handlers

        private void selectAllButton_Click(object sender, EventArgs e)
        {
            CheckAll();
        }

        protected void InternalCheckAll()
        {
            // Each SetItemChecked call raises ItemCheck, so the handler runs once per row.
            for (int ix = 0; ix < contentsListBox.Items.Count; ix++)
            {
                contentsListBox.SetItemChecked(ix, true);
            }
        }

        public void CheckAll()
        {
            // The try/finally ensures EndUpdate runs even if checking a row throws. Validity is
            // checked once after all rows have changed.
            contentsListBox.BeginUpdate();
            try
            {
                InternalCheckAll();
            }
            finally
            {
                contentsListBox.EndUpdate();
            }
            CheckValidity();
        }

        protected void InternalClearAll()
        {
            for (int ix = 0; ix < contentsListBox.Items.Count; ix++)
            {
                contentsListBox.SetItemChecked(ix, false);
            }
        }

        public void ClearAll()
        {
            contentsListBox.BeginUpdate();
            try
            {
                InternalClearAll();
            }
            finally
            {
                contentsListBox.EndUpdate();
            }
            CheckValidity();
        }

        private void clearAllButton_Click(object sender, EventArgs e)
        {
            ClearAll();
        }

        /// <summary>
        /// Re-checks the OK state when the highlighted row changes.
        /// </summary>
        private void contentsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckValidity();
        }

        private void CheckValidity()
        {
            CheckValidity(contentsListBox.CheckedIndices.Count);
        }

        private void CheckValidity(int checkedCount)
        {
            // Both conditions are required: a checked item and a selected category node.
            okButton.Enabled = checkedCount > 0
                               && categorySelector.CategorySelectControl.SelectedNode != null;
        }

        private void contentsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes, so count the pending new value.
            var checkedCount = contentsListBox.CheckedIndices.Count
                               + (e.NewValue != CheckState.Unchecked ? 1 : 0)
                               - (e.CurrentValue != CheckState.Unchecked ? 1 : 0);
            // For example, with 2 rows checked, checking a third gives 2 + 1 − 0 = 3, and
            // unchecking one gives 2 + 0 − 1 = 1.
            CheckValidity(checkedCount);
        }

        #endregion

        #region Properties

        public ICollection<Content> Contents
        {
            get { return _contents.AsReadOnly(); }
            set
            {
                contentsListBox.BeginUpdate();
                contentsListBox.Items.Clear();
                _contents.Clear();
                if (value != null)
                {
                    _contents.AddRange(value);
                    // Sorts the dialog's copy only, and the caller's collection keeps its order.
                    // string.Compare puts null names first.
                    _contents.Sort((c1, c2) => string.Compare(c1.Name, c2.Name));
                    // now add them to the list box
                    foreach (var content in _contents)
                    {
                        var name = content.Name;
                        if (ShowStatusForWorkingCopyItems)
                        {
                            // Items with a working copy, or that are not the original item, show
                            // their name followed by their workflow status in parentheses.
                            if (WorkflowUtils.HasWorkingCopy(content) || !content.IsOriginalItem)
                                name = string.Format(@"{0} - ({1})", content.Name, content.WorkflowStatus);
                        }
                        contentsListBox.Items.Add(name);
                    }
                }
                contentsListBox.EndUpdate();
                CheckValidity();
            }
        }
        
        public ICollection<Content> SelectedContents
        {
            get
            {
                var selectedContent = new List<Content>();
                foreach (int index in contentsListBox.CheckedIndices)
                {
                    // The index refers to the sorted _contents, not to the caller's original
                    // order.
                    selectedContent.Add(_contents[index]);
                }
                return selectedContent;
            }
            set
            {
                contentsListBox.BeginUpdate();
                try
                {
                    // Unchecks every row first, so the assignment replaces the previous checks
                    // instead of adding to them.
                    InternalClearAll();
                    if (value != null)
                    {
                        foreach (var content in value)
                        {
                            // IndexOf uses equality against the current Contents, so items that
                            // are not listed are skipped silently.
                            var index = _contents.IndexOf(content);
                            if (index >= 0)
                            {
                                contentsListBox.SetItemChecked(index, true);
                            }
                        }
                    }
                }
                finally
                {
                    contentsListBox.EndUpdate();
                }
                CheckValidity();
            }
        }

        public bool ShowStatusForWorkingCopyItems { get; set; }

        public string ContentsListBoxCaption
        {
            get { return contentsListBoxLabel.Text; }
            set { contentsListBoxLabel.Text = value; }
        }

        #endregion

		#region Category

		public ContentCategory SelectedCategory
		{
			get
			{
				if (categorySelector.CategorySelectControl.SelectedNode == null)
					return null;

				// The cast throws if the node's Tag is not a ContentCategory.
				var category = (ContentCategory)categorySelector.CategorySelectControl.SelectedNode.Tag;

				return category ?? null;
			}
			set
			{

				// Assigning null leaves the current category selection unchanged.
				if (value != null)
				{

					categorySelector.CategorySelectControl.SelectedCategoryId = value.UniqueId;
				}
			}
		}

		#endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.categorySelector = new CategorySelector();
            this.contentsListBoxLabel = new Label();
            this.selectAllButton = new Button();
            this.clearAllButton = new Button();
            this.contentsListBox = new CheckedListBox();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.categorySelector);
            this.groupBox1.Controls.Add(this.contentsListBoxLabel);
            this.groupBox1.Controls.Add(this.selectAllButton);
            this.groupBox1.Controls.Add(this.clearAllButton);
            this.groupBox1.Controls.Add(this.contentsListBox);
            this.groupBox1.Location = new Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(308, 364);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // categorySelector
            // 
            this.categorySelector.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.categorySelector.Location = new Point(6, 205);
            this.categorySelector.Name = "categorySelector";
            this.categorySelector.Size = new Size(296, 136);
            this.categorySelector.TabIndex = 4;
            // 
            // contentsListBoxLabel
            // 
            this.contentsListBoxLabel.AutoSize = true;
            this.contentsListBoxLabel.Location = new Point(6, 16);
            this.contentsListBoxLabel.Name = "contentsListBoxLabel";
            this.contentsListBoxLabel.Size = new Size(128, 13);
            this.contentsListBoxLabel.TabIndex = 0;
            this.contentsListBoxLabel.Text = "Contents List Box Caption";
            // 
            // selectAllButton
            // 
            this.selectAllButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.selectAllButton.Location = new Point(146, 167);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new Size(75, 23);
            this.selectAllButton.TabIndex = 2;
            this.selectAllButton.Text = "&Select All";
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new EventHandler(this.selectAllButton_Click);
            // 
            // clearAllButton
            // 
            this.clearAllButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.clearAllButton.Location = new Point(227, 167);
            this.clearAllButton.Name = "clearAllButton";
            this.clearAllButton.Size = new Size(75, 23);
            this.clearAllButton.TabIndex = 3;
            this.clearAllButton.Text = "&Clear All";
            this.clearAllButton.UseVisualStyleBackColor = true;
            this.clearAllButton.Click += new EventHandler(this.clearAllButton_Click);
            // 
            // contentsListBox
            // 
            this.contentsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.contentsListBox.CheckOnClick = true;
            this.contentsListBox.FormattingEnabled = true;
            this.contentsListBox.Location = new Point(6, 49);
            this.contentsListBox.Name = "contentsListBox";
            this.contentsListBox.Size = new Size(296, 109);
            this.contentsListBox.TabIndex = 0;
            this.contentsListBox.ItemCheck += new ItemCheckEventHandler(this.contentsListBox_ItemCheck);
            this.contentsListBox.SelectedIndexChanged += new EventHandler(this.contentsListBox_SelectedIndexChanged);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(246, 383);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(165, 383);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // SelectContentsImportDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(333, 418);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.groupBox1);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(349, 306);
            this.Name = "SelectContentsImportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Contents";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
	}
}
