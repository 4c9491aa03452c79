/*
 * Lets the user split every type in ContentDescriptor.AllTypes into an allowed (used) list and a
 * not-allowed (available) list. Every change, from a caller or from the add and remove buttons,
 * goes through the UsedTypes setter. The setter rebuilds the available list as the complement of
 * the used list, refills both list boxes and resets the button states. Each list box row index
 * matches the same index in its backing list, so selected indices map straight to types. On load
 * and resize the arrow buttons are centred and the two lists share the remaining width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Contents
{
    /// <summary>
    /// A dialog used to select the media types allowed by a region.
    /// </summary>
    public class ContentTypeSelectionDialog : Form
    {
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private ListBox availableListBox;
        private ListBox usedListBox;
        private Button addButton;
        private Button removeButton;
        private Label usedLabel;
        private Label availableLabel;

        /// <summary>
        /// Backing lists for the two list boxes, index-parallel to their rows. _availableTypes
        /// keeps the order of ContentDescriptor.AllTypes.
        /// </summary>
        protected readonly List<Type> _availableTypes = new List<Type>();
        protected readonly List<Type> _usedTypes = new List<Type>();

        /// <summary>
        /// Initialize a new instance of this class.
        /// </summary>
        public ContentTypeSelectionDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // An empty used set puts every known type on the available side and leaves OK
            // disabled.
            UsedTypes = new Type[0];
        }

        #region Data Display/Access Methods

        /// <summary>
        /// Update the contents of the available list box.
        /// </summary>
        private void UpdateAvailableListBox()
        {
            availableListBox.Items.Clear();
            foreach (Type type in _availableTypes)
            {
                string mediaType = ContentDescriptor.MediaType(type);
                availableListBox.Items.Add(mediaType);
            }
            // Clearing Items also drops the selection, so the add button state is recomputed after
            // the refill.
            CheckSelectedAvailableTypes();
        }

        /// <summary>
        /// Update the contents of the used list box.
        /// </summary>
        private void UpdateUsedListBox()
        {
            usedListBox.Items.Clear();
            foreach (Type type in _usedTypes)
            {
                string mediaType = ContentDescriptor.MediaType(type);
                usedListBox.Items.Add(mediaType);
            }
            CheckSelectedUsedTypes();
        }

        /// <summary>
        /// Tells whether the type in the available list box are selected.
        /// </summary>
        private void CheckSelectedAvailableTypes()
        {
            addButton.Enabled = availableListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Tells whether the types in the used list box are selected.
        /// </summary>
        private void CheckSelectedUsedTypes()
        {
            removeButton.Enabled = usedListBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// A collection of the content that are not allowed to be selected.
        /// </summary>
        public ICollection<Type> AvailableTypes
        {
            // The read-only wrapper stops callers from editing the list but still reflects later
            // changes made by the dialog.
            get { return _availableTypes.AsReadOnly(); }
        }

        /// <summary>
        /// A collection of the content that are allowed to be selected.
        /// </summary>
        public ICollection<Type> UsedTypes
        {
            get { return _usedTypes.AsReadOnly(); }
            set
            {
                _usedTypes.Clear();
                // Duplicates in value are kept, and types that are not in AllTypes stay in the
                // used list.
                _usedTypes.AddRange(value);
                _availableTypes.Clear();
                foreach (Type type in ContentDescriptor.AllTypes)
                {
                    // Available is AllTypes minus used, in AllTypes order. For example, AllTypes
                    // [A, B, C] with value [C] gives available [A, B].
                    if (!_usedTypes.Contains(type))
                    {
                        _availableTypes.Add(type);
                    }
                }
                UpdateAvailableListBox();
                UpdateUsedListBox();
                CheckValidity();
            }
        }

        #endregion

        protected void CheckValidity()
        {
            // The dialog can only be confirmed with at least one allowed type.
            okButton.Enabled = _usedTypes.Count > 0;
        }

        #region Component Event Handlers

        /// <summary>
        /// The content selection has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void availableListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckSelectedAvailableTypes();
        }
        
        /// <summary>
        /// The content selection has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckSelectedUsedTypes();
        }

        /// <summary>
        /// Add the  selected content to the used list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addButton_Click(object sender, EventArgs e)
        {
            var newUsed = new List<Type>();
            // SelectedIndices are row positions, which are also positions in _availableTypes.
            foreach (int i in availableListBox.SelectedIndices)
            {
                var value = _availableTypes[i];
                newUsed.Add(value);
            }
            // Newly added types go in front of the existing ones. For example, used [A] plus B
            // becomes [B, A].
            newUsed.AddRange(_usedTypes);
            UsedTypes = newUsed;
        }

        /// <summary>
        /// Remove the selected content from the used list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeButton_Click(object sender, EventArgs e)
        {
            var newUsed = new List<Type>();
            // Indices are read from _usedTypes, which stays unchanged until the assignment, so
            // they stay valid while newUsed shrinks. Remove drops only the first match.
            newUsed.AddRange(_usedTypes);
            foreach (int i in usedListBox.SelectedIndices)
            {
                var value = _usedTypes[i];
                newUsed.Remove(value);
            }

            UsedTypes = newUsed;
        }
        #endregion

        #region Overriden methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateListBoxPositions();
        }

        /// <summary>
        /// Update the positions of the two list boxes.
        /// </summary>
        private void UpdateListBoxPositions()
        {
            // With the designer values this margin is 15.
            var margins = availableListBox.Left; // use the same margin for all sides

            // For example, a width of 540 with a 26-pixel button puts it at 257. The available
            // list is then 227 wide, the used list starts at 298 and is also 227 wide.
            addButton.Left = (ClientSize.Width - addButton.Width)/2;
            removeButton.Left = addButton.Left;

            availableListBox.Width = addButton.Left - margins - availableListBox.Left;

            usedListBox.Left = addButton.Right + margins; 
            usedListBox.Width = ClientSize.Width - margins - usedListBox.Left;

            availableLabel.Left = availableListBox.Left;
            usedLabel.Left = usedListBox.Left;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Applies the centred layout when the form loads, not only after a resize.
            UpdateListBoxPositions();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.availableListBox = new ListBox();
            this.usedListBox = new ListBox();
            this.addButton = new Button();
            this.removeButton = new Button();
            this.usedLabel = new Label();
            this.availableLabel = new Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(439, 378);
            this.cancelButton.Margin = new Padding(4, 3, 4, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(88, 27);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(344, 378);
            this.okButton.Margin = new Padding(4, 3, 4, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(88, 27);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // availableListBox
            // 
            this.availableListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.availableListBox.FormattingEnabled = true;
            this.availableListBox.ItemHeight = 15;
            this.availableListBox.Location = new Point(15, 45);
            this.availableListBox.Margin = new Padding(4, 3, 4, 3);
            this.availableListBox.Name = "availableListBox";
            this.availableListBox.SelectionMode = SelectionMode.MultiExtended;
            this.availableListBox.Size = new Size(238, 319);
            this.availableListBox.TabIndex = 0;
            this.availableListBox.SelectedIndexChanged += new EventHandler(this.availableListBox_SelectedIndexChanged);
            // 
            // usedListBox
            // 
            this.usedListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.usedListBox.FormattingEnabled = true;
            this.usedListBox.ItemHeight = 15;
            this.usedListBox.Location = new Point(294, 44);
            this.usedListBox.Margin = new Padding(4, 3, 4, 3);
            this.usedListBox.Name = "usedListBox";
            this.usedListBox.SelectionMode = SelectionMode.MultiExtended;
            this.usedListBox.Size = new Size(231, 319);
            this.usedListBox.TabIndex = 3;
            this.usedListBox.SelectedIndexChanged += new EventHandler(this.usedListBox_SelectedIndexChanged);
            // 
            // addButton
            // 
            this.addButton.Location = new Point(261, 151);
            this.addButton.Margin = new Padding(4, 3, 4, 3);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(26, 27);
            this.addButton.TabIndex = 1;
            this.addButton.Text = "&>";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new Point(261, 185);
            this.removeButton.Margin = new Padding(4, 3, 4, 3);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new Size(26, 27);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "&<";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new EventHandler(this.removeButton_Click);
            // 
            // usedLabel
            // 
            this.usedLabel.AutoSize = true;
            this.usedLabel.Location = new Point(294, 15);
            this.usedLabel.Margin = new Padding(4, 0, 4, 0);
            this.usedLabel.Name = "usedLabel";
            this.usedLabel.Size = new Size(145, 15);
            this.usedLabel.TabIndex = 6;
            this.usedLabel.Text = "Region allows these types:";
            // 
            // availableLabel
            // 
            this.availableLabel.AutoSize = true;
            this.availableLabel.Location = new Point(12, 15);
            this.availableLabel.Margin = new Padding(4, 0, 4, 0);
            this.availableLabel.Name = "availableLabel";
            this.availableLabel.Size = new Size(189, 15);
            this.availableLabel.TabIndex = 7;
            this.availableLabel.Text = "Region does not allow these types:";
            // 
            // ContentTypeSelectionDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(540, 419);
            this.Controls.Add(this.availableLabel);
            this.Controls.Add(this.usedLabel);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.usedListBox);
            this.Controls.Add(this.availableListBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.Margin = new Padding(4, 3, 4, 3);
            this.MinimizeBox = false;
            this.Name = "ContentTypeSelectionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Allowed Content Types";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
