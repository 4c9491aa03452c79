using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Channels
{
    partial class ChannelFontsListDialog
    {
        private System.ComponentModel.IContainer components;
        private GroupBox playerResourcesGroupBox;
        private Button deleteButton;
        private Button addButton;
        private Button cancelButton;
        private Button okButton;
        private DataGridView fontsGridView;
        private DataGridViewTextBoxColumn UrlColumn;
        private DataGridViewTextBoxColumn FontFamilyColumn;
        private GroupBox ancestorResourcesGroupBox;
        private DataGridView ancestorFontsGridView;
        private DataGridViewTextBoxColumn ancestorUrlColumn;
        private DataGridViewTextBoxColumn ancestorFontColumn;
        private DataGridViewTextBoxColumn ancestorSourceColumn;
        private Button editButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.playerResourcesGroupBox = new GroupBox();
            this.editButton = new Button();
            this.fontsGridView = new DataGridView();
            this.UrlColumn = new DataGridViewTextBoxColumn();
            this.FontFamilyColumn = new DataGridViewTextBoxColumn();
            this.deleteButton = new Button();
            this.addButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.ancestorResourcesGroupBox = new GroupBox();
            this.ancestorFontsGridView = new DataGridView();
            this.ancestorUrlColumn = new DataGridViewTextBoxColumn();
            this.ancestorFontColumn = new DataGridViewTextBoxColumn();
            this.ancestorSourceColumn = new DataGridViewTextBoxColumn();
            this.playerResourcesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fontsGridView)).BeginInit();
            this.ancestorResourcesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ancestorFontsGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // playerResourcesGroupBox
            // 
            this.playerResourcesGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.playerResourcesGroupBox.Controls.Add(this.editButton);
            this.playerResourcesGroupBox.Controls.Add(this.fontsGridView);
            this.playerResourcesGroupBox.Controls.Add(this.deleteButton);
            this.playerResourcesGroupBox.Controls.Add(this.addButton);
            this.playerResourcesGroupBox.Location = new Point(13, 13);
            this.playerResourcesGroupBox.Name = "playerResourcesGroupBox";
            this.playerResourcesGroupBox.Size = new Size(557, 160);
            this.playerResourcesGroupBox.TabIndex = 0;
            this.playerResourcesGroupBox.TabStop = false;
            this.playerResourcesGroupBox.Text = "Player Fonts:";
            // 
            // editButton
            // 
            this.editButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.editButton.Enabled = false;
            this.editButton.Location = new Point(87, 134);
            this.editButton.Name = "editButton";
            this.editButton.Size = new Size(75, 23);
            this.editButton.TabIndex = 4;
            this.editButton.Text = "&Edit";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // fontsGridView
            // 
            this.fontsGridView.AutoGenerateColumns = false;
            this.fontsGridView.AllowUserToAddRows = false;
            this.fontsGridView.AllowUserToDeleteRows = false;
            this.fontsGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.fontsGridView.BackgroundColor = SystemColors.Window;
            this.fontsGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fontsGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.UrlColumn,
            this.FontFamilyColumn});
            this.fontsGridView.Location = new Point(7, 19);
            this.fontsGridView.MultiSelect = false;
            this.fontsGridView.Name = "fontsGridView";
            this.fontsGridView.ReadOnly = true;
            this.fontsGridView.RowHeadersVisible = false;
            this.fontsGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.fontsGridView.Size = new Size(544, 109);
            this.fontsGridView.TabIndex = 0;
            this.fontsGridView.CellContentDoubleClick += new DataGridViewCellEventHandler(this.FontsGridView_CellContentDoubleClick);
            this.fontsGridView.CellMouseDown += new DataGridViewCellMouseEventHandler(this.FontGrid_CellMouseDown);
            this.fontsGridView.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.FontGrid_DataBindingComplete);
            this.fontsGridView.SelectionChanged += new System.EventHandler(this.FontsGridView_SelectionChanged);
            // 
            // UrlColumn
            // 
            this.UrlColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.UrlColumn.DataPropertyName = "FontUrl";
            this.UrlColumn.FillWeight = 50F;
            this.UrlColumn.HeaderText = "URL";
            this.UrlColumn.Name = "UrlColumn";
            this.UrlColumn.ReadOnly = true;
            // 
            // FontFamilyColumn
            // 
            this.FontFamilyColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.FontFamilyColumn.FillWeight = 25F;
            this.FontFamilyColumn.HeaderText = "Font Family";
            this.FontFamilyColumn.Name = "FontFamilyColumn";
            this.FontFamilyColumn.ReadOnly = true;
            this.FontFamilyColumn.DataPropertyName = "Family";
            // 
            // deleteButton
            // 
            this.deleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.deleteButton.Enabled = false;
            this.deleteButton.Location = new Point(168, 134);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new Size(75, 23);
            this.deleteButton.TabIndex = 3;
            this.deleteButton.Text = "&Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // addButton
            // 
            this.addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.addButton.Location = new Point(6, 134);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(75, 23);
            this.addButton.TabIndex = 1;
            this.addButton.Text = "&Add...";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(495, 324);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(414, 324);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // ancestorResourcesGroupBox
            // 
            this.ancestorResourcesGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ancestorResourcesGroupBox.Controls.Add(this.ancestorFontsGridView);
            this.ancestorResourcesGroupBox.Location = new Point(13, 190);
            this.ancestorResourcesGroupBox.Name = "ancestorResourcesGroupBox";
            this.ancestorResourcesGroupBox.Size = new Size(557, 134);
            this.ancestorResourcesGroupBox.TabIndex = 1;
            this.ancestorResourcesGroupBox.TabStop = false;
            this.ancestorResourcesGroupBox.Text = "Ancestor Fonts:";
            // 
            // ancestorFontsGridView
            // 
            this.ancestorFontsGridView.AllowUserToAddRows = false;
            this.ancestorFontsGridView.AllowUserToDeleteRows = false;
            this.ancestorFontsGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ancestorFontsGridView.BackgroundColor = SystemColors.Window;
            this.ancestorFontsGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ancestorFontsGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.ancestorUrlColumn,
            this.ancestorFontColumn,
            this.ancestorSourceColumn});
            this.ancestorFontsGridView.Location = new Point(7, 19);
            this.ancestorFontsGridView.MultiSelect = false;
            this.ancestorFontsGridView.Name = "ancestorFontsGridView";
            this.ancestorFontsGridView.ReadOnly = true;
            this.ancestorFontsGridView.RowHeadersVisible = false;
            this.ancestorFontsGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.ancestorFontsGridView.Size = new Size(544, 109);
            this.ancestorFontsGridView.TabIndex = 0;
            // 
            // ancestorUrlColumn
            // 
            this.ancestorUrlColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.ancestorUrlColumn.FillWeight = 45F;
            this.ancestorUrlColumn.HeaderText = "URL";
            this.ancestorUrlColumn.Name = "ancestorUrlColumn";
            this.ancestorUrlColumn.ReadOnly = true;
            // 
            // ancestorFontColumn
            // 
            this.ancestorFontColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.ancestorFontColumn.FillWeight = 20F;
            this.ancestorFontColumn.HeaderText = "Font Family";
            this.ancestorFontColumn.Name = "ancestorFontColumn";
            this.ancestorFontColumn.ReadOnly = true;
            // 
            // ancestorSourceColumn
            // 
            this.ancestorSourceColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.ancestorSourceColumn.FillWeight = 15F;
            this.ancestorSourceColumn.HeaderText = "Source";
            this.ancestorSourceColumn.Name = "ancestorSourceColumn";
            this.ancestorSourceColumn.ReadOnly = true;
            // 
            // ChannelFontsListDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(582, 352);
            this.Controls.Add(this.ancestorResourcesGroupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.playerResourcesGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(450, 340);
            this.Name = "ChannelFontsListDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Resources List";
            this.Load += new System.EventHandler(this.ChannelFontsListDialog_Load);
            this.playerResourcesGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fontsGridView)).EndInit();
            this.ancestorResourcesGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ancestorFontsGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
