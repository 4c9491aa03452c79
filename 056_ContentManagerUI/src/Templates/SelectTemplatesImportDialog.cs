/*
 * A modal form for choosing format templates and a destination category: templates appear as a
 * name-sorted checklist, and OK is enabled only while at least one item is checked and a category
 * node is selected. The caller sets FormatTemplates and optionally SelectedTemplates and the
 * caption, shows the form, then reads SelectedTemplates and SelectedCategory. Checked positions in
 * the list box are read back as positions in _formatTemplates, so both are always filled together
 * in the same order. Every path that changes checks or the category selection (setters, buttons,
 * list events, tree selection) ends by calling CheckValidity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.Templates
{
    public partial class SelectTemplatesImportDialog : Form
    {
        #region Fields (1) 

        /// <summary>
        /// Kept in the same order as templatesListBox items, so list-box index i is
        /// _formatTemplates[i]; SelectedTemplates depends on this.
        /// </summary>
        private readonly List<FormatTemplate> _formatTemplates =
          new List<FormatTemplate>();

        #endregion Fields 

        #region Constructors (2) 

        public SelectTemplatesImportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The category control receives its data helper, selection handler and initial category id
        /// before LoadCategories is called.
        /// </summary>
        public SelectTemplatesImportDialog(IDataProviderHelper dataHelper,
          Guid selectedCategoryId)
        {
            InitializeComponent();
            categorySelector.CategorySelectControl.DataHelper = dataHelper;
            categorySelector.CategorySelectControl.AfterSelect +=
              CategorySelectControl_AfterSelect;
            categorySelector.CategorySelectControl.SelectedCategoryId =
              selectedCategoryId;
            categorySelector.CategorySelectControl.LoadCategories(
              typeof(FormatTemplateCategory));
            // With no categories the selector is hidden and the form shrinks to its 349x306
            // minimum; the list box gains a bottom anchor to fill the freed space and the two
            // buttons move to bottom-right anchoring.
            if (categorySelector.CategorySelectControl.Root.Nodes.Count == 0)
            {
                categorySelector.Visible = false;
                Size = MinimumSize;
                templatesListBox.Anchor |= AnchorStyles.Bottom; // because category control is hidden
                selectAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                clearAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            }
        }

        private void CategorySelectControl_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CheckValidity();
        }

        #endregion Constructors 

        #region Properties (4) 

        public ICollection<FormatTemplate> FormatTemplates
        {
            get
            {
                // A read-only wrapper over the internal list, so callers cannot add or remove
                // items behind the list box.
                return _formatTemplates.AsReadOnly();
            }
            // Replaces both the list and the list-box items, so all previous checks are lost; null
            // leaves both empty. BeginUpdate/EndUpdate sit in try/finally so redrawing resumes
            // even if filling throws.
            set
            {
                templatesListBox.BeginUpdate();
                try
                {
                    templatesListBox.Items.Clear();
                    _formatTemplates.Clear();
                    if (value != null)
                    {
                        _formatTemplates.AddRange(value);
                        // Culture-aware comparison of names, so "alpha" sorts before "Beta"; names
                        // are added after sorting to keep indices aligned with _formatTemplates.
                        _formatTemplates.Sort((t1, t2) =>
                        {
                            return String.Compare(t1.Name, t2.Name);
                        });
                        foreach (FormatTemplate template in _formatTemplates)
                            templatesListBox.Items.Add(template.Name);
                    }
                }
                finally
                {
                    templatesListBox.EndUpdate();
                }
                CheckValidity();
            }
        }

        public ICollection<FormatTemplate> SelectedTemplates
        {
            get
            {
                // A new list in ascending checked-index order, built from the positions mapped
                // into _formatTemplates.
                var templates = new List<FormatTemplate>();
                foreach (int i in templatesListBox.CheckedIndices)
                {
                    templates.Add(_formatTemplates[i]);
                }
                return templates;
            }
            set
            {
                templatesListBox.BeginUpdate();
                try
                {
                    // Existing checks are cleared first, so the result is exactly the given set;
                    // null only clears.
                    InternalClearAll();
                    if (value != null)
                    {
                        foreach (FormatTemplate template in value)
                        {
                            // IndexOf uses the templates' equality, so a template not already in
                            // FormatTemplates is ignored.
                            int index = _formatTemplates.IndexOf(template);
                            if (index >= 0)
                                templatesListBox.SetItemChecked(index, true);
                        }
                    }
                }
                finally
                {
                    templatesListBox.EndUpdate();
                }
                CheckValidity();
            }
        }

        public string TemplatesListBoxCaption
        {
            get
            {
                return templatesListBoxLabel.Text;
            }
            set
            {
                templatesListBoxLabel.Text = value;
            }
        }

        /// <summary>
        /// Returns the Tag of the selected tree node cast to the category type, or null when no
        /// node is selected.
        /// </summary>
        public FormatTemplateCategory? SelectedCategory
        {
            get
            {
                if (categorySelector.CategorySelectControl.SelectedNode == null)
                    return null;
                else
                    return (FormatTemplateCategory?)categorySelector.CategorySelectControl.SelectedNode.Tag;
            }
            set
            {
                // Assigning null leaves the current selection unchanged.
                if (value != null)
                    categorySelector.CategorySelectControl.SelectedCategoryId = value.UniqueId;
            }
        }
        #endregion Properties 

        #region Methods (9) 

        private void selectAllButton_Click(object sender, EventArgs e)
        {
            CheckAll();
        }

        /// <summary>
        /// Neither wraps the loop in BeginUpdate nor re-checks validity, so they can run inside a
        /// caller's update block, as the SelectedTemplates setter does.
        /// </summary>
        protected void InternalCheckAll()
        {
            for (int i = 0; i < templatesListBox.Items.Count; i++)
                templatesListBox.SetItemChecked(i, true);
        }

        /// <summary>
        /// Wraps the check loop in an update block and recomputes OK's enabled state afterwards.
        /// </summary>
        public void CheckAll()
        {
            templatesListBox.BeginUpdate();
            try
            {
                InternalCheckAll();
            }
            finally
            {
                templatesListBox.EndUpdate();
            }
            CheckValidity();
        }

        protected void InternalClearAll()
        {
            for (int i = 0; i < templatesListBox.Items.Count; i++)
                templatesListBox.SetItemChecked(i, false);
        }

        public void ClearAll()
        {
            templatesListBox.BeginUpdate();
            try
            {
                InternalClearAll();
            }
            finally
            {
                templatesListBox.EndUpdate();
            }
            CheckValidity();
        }

        private void clearAllButton_Click(object sender, EventArgs e)
        {
            ClearAll();
        }

        private void templatesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckValidity();
        }

        private void CheckValidity()
        {
          // Both conditions are required: one or more checked templates and a selected category
          // node.
          okButton.Enabled =
            templatesListBox.CheckedIndices.Count > 0 &&
            categorySelector.CategorySelectControl.SelectedNode != null;
        }

        private void templatesListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CheckValidity();
        }

        #endregion Methods 
    }
}
