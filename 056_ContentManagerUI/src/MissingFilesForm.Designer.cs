using System.Collections.Generic;

namespace ContentManager.UI {
    public class MissingFilesForm : System.Windows.Forms.Form {
        // Required designer variable.
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.DataGridView _filesDataGridView;
        private System.Windows.Forms.Label _labelMessage;
        private System.Windows.Forms.Button _btOK;
        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn FileColumn;
        private System.Windows.Forms.CheckBox _exportItemsAnywayCheckbox;

        private MissingFilesForm() {
            this.InitializeComponent();
        }
        
        public MissingFilesForm(IDictionary<DataModel.Content, IEnumerable<string>> missing) : this() {
            var first = false;
            foreach (var item in missing) {
                var content = item.Key;

                if(!first) {
                    var name = content is DataModel.FormatTemplate ? "Template" : "Content";
                    this._filesDataGridView.Columns[0].HeaderText = name;

                    first = true;
                }
                    
                foreach (var file in item.Value) {
                    var row = new System.Windows.Forms.DataGridViewRow();
                    var cell = new System.Windows.Forms.DataGridViewTextBoxCell {
                        Value = content.Name
                    };

                    row.Cells.Add(cell);

                    cell = new System.Windows.Forms.DataGridViewTextBoxCell {
                        Value = file
                    };

                    row.Cells.Add(cell);

                    this._filesDataGridView.Rows.Add(row);
                }
            }
        }

        public bool ExcludeItems {
            get { return !this._exportItemsAnywayCheckbox.Checked; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MissingFilesForm));
            this._filesDataGridView = new System.Windows.Forms.DataGridView();
            this.ItemColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FileColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._labelMessage = new System.Windows.Forms.Label();
            this._btOK = new System.Windows.Forms.Button();
            this._btCancel = new System.Windows.Forms.Button();
            this._exportItemsAnywayCheckbox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this._filesDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _filesDataGridView
            // 
            this._filesDataGridView.AllowUserToAddRows = false;
            this._filesDataGridView.AllowUserToDeleteRows = false;
            this._filesDataGridView.AllowUserToResizeRows = false;
            this._filesDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._filesDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._filesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._filesDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ItemColumn,
            this.FileColumn});
            this._filesDataGridView.Location = new System.Drawing.Point(12, 49);
            this._filesDataGridView.Name = "_filesDataGridView";
            this._filesDataGridView.ReadOnly = true;
            this._filesDataGridView.RowHeadersVisible = false;
            this._filesDataGridView.ShowEditingIcon = false;
            this._filesDataGridView.Size = new System.Drawing.Size(693, 248);
            this._filesDataGridView.TabIndex = 0;
            // 
            // ItemColumn
            // 
            this.ItemColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ItemColumn.FillWeight = 20F;
            this.ItemColumn.HeaderText = "Content";
            this.ItemColumn.Name = "ItemColumn";
            this.ItemColumn.ReadOnly = true;
            // 
            // FileColumn
            // 
            this.FileColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.FileColumn.FillWeight = 80F;
            this.FileColumn.HeaderText = "File";
            this.FileColumn.Name = "FileColumn";
            this.FileColumn.ReadOnly = true;
            // 
            // _labelMessage
            // 
            this._labelMessage.AutoSize = true;
            this._labelMessage.Location = new System.Drawing.Point(13, 13);
            this._labelMessage.Name = "_labelMessage";
            this._labelMessage.Size = new System.Drawing.Size(291, 13);
            this._labelMessage.TabIndex = 1;
            this._labelMessage.Text = "The following files could not be found. Continue with export?";
            // 
            // _btOK
            // 
            this._btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btOK.Location = new System.Drawing.Point(545, 344);
            this._btOK.Name = "_btOK";
            this._btOK.Size = new System.Drawing.Size(75, 23);
            this._btOK.TabIndex = 4;
            this._btOK.Text = "OK";
            this._btOK.UseVisualStyleBackColor = true;
            // 
            // _btCancel
            // 
            this._btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Location = new System.Drawing.Point(626, 344);
            this._btCancel.Name = "_btCancel";
            this._btCancel.Size = new System.Drawing.Size(75, 23);
            this._btCancel.TabIndex = 5;
            this._btCancel.Text = "Cancel";
            this._btCancel.UseVisualStyleBackColor = true;
            // 
            // _exportItemsAnywayCheckbox
            // 
            this._exportItemsAnywayCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._exportItemsAnywayCheckbox.AutoSize = true;
            this._exportItemsAnywayCheckbox.Checked = true;
            this._exportItemsAnywayCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._exportItemsAnywayCheckbox.Location = new System.Drawing.Point(12, 314);
            this._exportItemsAnywayCheckbox.Name = "_exportItemsAnywayCheckbox";
            this._exportItemsAnywayCheckbox.Size = new System.Drawing.Size(122, 17);
            this._exportItemsAnywayCheckbox.TabIndex = 6;
            this._exportItemsAnywayCheckbox.Text = "Export items anyway";
            this._exportItemsAnywayCheckbox.UseVisualStyleBackColor = true;
            // 
            // MissingFilesForm
            // 
            this.AcceptButton = this._btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.ClientSize = new System.Drawing.Size(717, 379);
            this.Controls.Add(this._exportItemsAnywayCheckbox);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._labelMessage);
            this.Controls.Add(this._filesDataGridView);
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Name = "MissingFilesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Missing Files";
            ((System.ComponentModel.ISupportInitialize)(this._filesDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
