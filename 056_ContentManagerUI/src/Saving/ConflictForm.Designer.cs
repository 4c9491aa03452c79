#nullable disable

#pragma warning disable CS8618
namespace ContentManager.UI.Saving
{
    partial class ConflictForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _labelMessage = new System.Windows.Forms.Label();
            _conflictsDataGridView = new System.Windows.Forms.DataGridView();
            ItemColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ProblemColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ResolutionColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            _btCancel = new System.Windows.Forms.Button();
            _btOK = new System.Windows.Forms.Button();
            button_ReplaceAll = new System.Windows.Forms.Button();
            button_IgnoreAll = new System.Windows.Forms.Button();
            button_CopyAll = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)_conflictsDataGridView).BeginInit();
            SuspendLayout();
            // 
            // _labelMessage
            // 
            _labelMessage.AutoSize = true;
            _labelMessage.Location = new System.Drawing.Point(14, 10);
            _labelMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            _labelMessage.Name = "_labelMessage";
            _labelMessage.Size = new System.Drawing.Size(329, 15);
            _labelMessage.TabIndex = 0;
            _labelMessage.Text = "The following conflicts were detected. Continue with import?";
            // 
            // _conflictsDataGridView
            // 
            _conflictsDataGridView.AllowUserToAddRows = false;
            _conflictsDataGridView.AllowUserToDeleteRows = false;
            _conflictsDataGridView.AllowUserToResizeRows = false;
            _conflictsDataGridView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _conflictsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            _conflictsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _conflictsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { ItemColumn, ProblemColumn, ResolutionColumn });
            _conflictsDataGridView.Location = new System.Drawing.Point(18, 45);
            _conflictsDataGridView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _conflictsDataGridView.Name = "_conflictsDataGridView";
            _conflictsDataGridView.ReadOnly = true;
            _conflictsDataGridView.RowHeadersVisible = false;
            _conflictsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            _conflictsDataGridView.ShowEditingIcon = false;
            _conflictsDataGridView.Size = new System.Drawing.Size(1017, 355);
            _conflictsDataGridView.TabIndex = 4;
            // 
            // ItemColumn
            // 
            ItemColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ItemColumn.FillWeight = 40F;
            ItemColumn.HeaderText = "Item";
            ItemColumn.Name = "ItemColumn";
            ItemColumn.ReadOnly = true;
            // 
            // ProblemColumn
            // 
            ProblemColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ProblemColumn.FillWeight = 50F;
            ProblemColumn.HeaderText = "Problem";
            ProblemColumn.Name = "ProblemColumn";
            ProblemColumn.ReadOnly = true;
            // 
            // ResolutionColumn
            // 
            ResolutionColumn.FillWeight = 10F;
            ResolutionColumn.HeaderText = "Resolution";
            ResolutionColumn.Name = "ResolutionColumn";
            ResolutionColumn.ReadOnly = true;
            // 
            // _btCancel
            // 
            _btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _btCancel.Location = new System.Drawing.Point(946, 428);
            _btCancel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _btCancel.Name = "_btCancel";
            _btCancel.Size = new System.Drawing.Size(88, 27);
            _btCancel.TabIndex = 6;
            _btCancel.Text = "Cancel";
            _btCancel.UseVisualStyleBackColor = true;
            // 
            // _btOK
            // 
            _btOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            _btOK.Location = new System.Drawing.Point(852, 428);
            _btOK.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _btOK.Name = "_btOK";
            _btOK.Size = new System.Drawing.Size(88, 27);
            _btOK.TabIndex = 5;
            _btOK.Text = "OK";
            _btOK.UseVisualStyleBackColor = true;
            _btOK.Click += OK_Click;
            // 
            // button_ReplaceAll
            // 
            button_ReplaceAll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button_ReplaceAll.Location = new System.Drawing.Point(853, 10);
            button_ReplaceAll.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            button_ReplaceAll.Name = "button_ReplaceAll";
            button_ReplaceAll.Size = new System.Drawing.Size(88, 27);
            button_ReplaceAll.TabIndex = 2;
            button_ReplaceAll.Text = "Replace All";
            button_ReplaceAll.UseVisualStyleBackColor = true;
            button_ReplaceAll.Click += Button_ReplaceAll_Click;
            // 
            // button_IgnoreAll
            // 
            button_IgnoreAll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button_IgnoreAll.Location = new System.Drawing.Point(946, 10);
            button_IgnoreAll.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            button_IgnoreAll.Name = "button_IgnoreAll";
            button_IgnoreAll.Size = new System.Drawing.Size(88, 27);
            button_IgnoreAll.TabIndex = 3;
            button_IgnoreAll.Text = "Ignore All";
            button_IgnoreAll.UseVisualStyleBackColor = true;
            button_IgnoreAll.Click += Button_IgnoreAll_Click;
            // 
            // button_CopyAll
            // 
            button_CopyAll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button_CopyAll.Location = new System.Drawing.Point(760, 10);
            button_CopyAll.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            button_CopyAll.Name = "button_CopyAll";
            button_CopyAll.Size = new System.Drawing.Size(88, 27);
            button_CopyAll.TabIndex = 1;
            button_CopyAll.Text = "Copy All";
            button_CopyAll.UseVisualStyleBackColor = true;
            button_CopyAll.Click += Button_CopyAll_Click;
            // 
            // ConflictForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1049, 468);
            Controls.Add(button_CopyAll);
            Controls.Add(button_IgnoreAll);
            Controls.Add(button_ReplaceAll);
            Controls.Add(_btCancel);
            Controls.Add(_btOK);
            Controls.Add(_conflictsDataGridView);
            Controls.Add(_labelMessage);
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "ConflictForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Import Conflicts";
            ((System.ComponentModel.ISupportInitialize)_conflictsDataGridView).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _labelMessage;
        private System.Windows.Forms.DataGridView _conflictsDataGridView;
        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.Button _btOK;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ProblemColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn ResolutionColumn;
        private System.Windows.Forms.Button button_ReplaceAll;
        private System.Windows.Forms.Button button_IgnoreAll;
        private System.Windows.Forms.Button button_CopyAll;
    }
}
#pragma warning restore CS8618
