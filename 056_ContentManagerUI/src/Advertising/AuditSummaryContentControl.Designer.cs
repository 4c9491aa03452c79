using System.Windows.Forms;

namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryContentControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button btnReset;
        private Button btnSelectAll;
        private CheckedListBox listboxContent;

        /// <summary> 
        /// Clean up any resources being used.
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReset = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.listboxContent = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();

            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(156, 150);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(135, 23);
            this.btnReset.TabIndex = 10;
            this.btnReset.Text = "Reset Selections";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(15, 150);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(135, 23);
            this.btnSelectAll.TabIndex = 9;
            this.btnSelectAll.Text = "Select All Content";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // listboxContent
            // 
            this.listboxContent.CheckOnClick = true;
            this.listboxContent.FormattingEnabled = true;
            this.listboxContent.Location = new System.Drawing.Point(15, 0);
            this.listboxContent.Name = "listboxContent";
            this.listboxContent.Size = new System.Drawing.Size(377, 139);
            this.listboxContent.TabIndex = 8;
            this.listboxContent.SelectedIndexChanged += new System.EventHandler(this.listboxContent_SelectedIndexChanged);
            // 
            // AuditSummaryContentControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.listboxContent);
            this.Name = "AuditSummaryContentControl";
            this.Size = new System.Drawing.Size(400, 176);
            this.Enter += new System.EventHandler(this.AuditSummaryContentControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryContentControl_Leave);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
