namespace ContentManager.UI.Subjects;

partial class AccessControlListEditor
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        this.addSubjectButton = new System.Windows.Forms.Button();
        this.removeSubjectButton = new System.Windows.Forms.Button();
        this.dataGridView1 = new System.Windows.Forms.DataGridView();
        this.subjectListControl = new SubjectListControl();
        this.subjectColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.inheritedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.allowColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.denyColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
        this.SuspendLayout();
        // 
        // addSubjectButton
        // 
        this.addSubjectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.addSubjectButton.Location = new System.Drawing.Point(159, 118);
        this.addSubjectButton.Margin = new System.Windows.Forms.Padding(2);
        this.addSubjectButton.Name = "addSubjectButton";
        this.addSubjectButton.Size = new System.Drawing.Size(68, 23);
        this.addSubjectButton.TabIndex = 1;
        this.addSubjectButton.Text = "&Add...";
        this.addSubjectButton.UseVisualStyleBackColor = true;
        this.addSubjectButton.Click += new System.EventHandler(this.addSubjectButton_Click);
        // 
        // removeSubjectButton
        // 
        this.removeSubjectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.removeSubjectButton.Location = new System.Drawing.Point(232, 118);
        this.removeSubjectButton.Margin = new System.Windows.Forms.Padding(2);
        this.removeSubjectButton.Name = "removeSubjectButton";
        this.removeSubjectButton.Size = new System.Drawing.Size(68, 23);
        this.removeSubjectButton.TabIndex = 2;
        this.removeSubjectButton.Text = "&Remove";
        this.removeSubjectButton.UseVisualStyleBackColor = true;
        this.removeSubjectButton.Click += new System.EventHandler(this.removeSubjectButton_Click);
        // 
        // dataGridView1
        // 
        this.dataGridView1.AllowUserToAddRows = false;
        this.dataGridView1.AllowUserToDeleteRows = false;
        this.dataGridView1.AllowUserToResizeColumns = false;
        this.dataGridView1.AllowUserToResizeRows = false;
        this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
        this.dataGridView1.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
        this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.subjectColumn,
            this.inheritedColumn,
            this.allowColumn,
            this.denyColumn});
        this.dataGridView1.GridColor = System.Drawing.SystemColors.Window;
        this.dataGridView1.Location = new System.Drawing.Point(2, 145);
        this.dataGridView1.Margin = new System.Windows.Forms.Padding(2);
        this.dataGridView1.Name = "dataGridView1";
        this.dataGridView1.RowHeadersVisible = false;
        this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
        this.dataGridView1.RowTemplate.Height = 24;
        this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.dataGridView1.Size = new System.Drawing.Size(298, 210);
        this.dataGridView1.TabIndex = 4;
        // 
        // subjectListControl
        // 
        this.subjectListControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.subjectListControl.Location = new System.Drawing.Point(2, 2);
        this.subjectListControl.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.subjectListControl.Name = "subjectListControl";
        this.subjectListControl.SelectedSubject = null;
        this.subjectListControl.Size = new System.Drawing.Size(298, 110);
        this.subjectListControl.TabIndex = 0;
        // 
        // subjectColumn
        // 
        this.subjectColumn.FillWeight = 69.87563F;
        this.subjectColumn.HeaderText = "Subject";
        this.subjectColumn.Name = "subjectColumn";
        this.subjectColumn.ReadOnly = true;
        this.subjectColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        // 
        // inheritedColumn
        // 
        this.inheritedColumn.FillWeight = 20F;
        this.inheritedColumn.HeaderText = "Inherited";
        this.inheritedColumn.Name = "inheritedColumn";
        this.inheritedColumn.ReadOnly = true;
        // 
        // allowColumn
        // 
        this.allowColumn.FillWeight = 15F;
        this.allowColumn.HeaderText = "Allow";
        this.allowColumn.Name = "allowColumn";
        this.allowColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        // 
        // denyColumn
        // 
        this.denyColumn.FillWeight = 15F;
        this.denyColumn.HeaderText = "Deny";
        this.denyColumn.Name = "denyColumn";
        // 
        // AccessControlListEditor
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.dataGridView1);
        this.Controls.Add(this.removeSubjectButton);
        this.Controls.Add(this.addSubjectButton);
        this.Controls.Add(this.subjectListControl);
        this.Margin = new System.Windows.Forms.Padding(2);
        this.Name = "AccessControlListEditor";
        this.Size = new System.Drawing.Size(302, 355);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
        this.ResumeLayout(false);
    }

    #endregion

    private SubjectListControl subjectListControl;
    private System.Windows.Forms.Button addSubjectButton;
    private System.Windows.Forms.Button removeSubjectButton;
    private System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.DataGridViewTextBoxColumn subjectColumn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn inheritedColumn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn allowColumn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn denyColumn;
}
