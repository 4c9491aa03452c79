using System.Windows.Forms;

namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryLocationsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button btnReset;
        private Button btnSelectAll;
        private CheckedListBox listboxLocations;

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
            this.listboxLocations = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();

            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(156, 150);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(135, 23);
            this.btnReset.TabIndex = 13;
            this.btnReset.Text = "Reset Selections";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(15, 150);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(135, 23);
            this.btnSelectAll.TabIndex = 12;
            this.btnSelectAll.Text = "Select All Locations";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // listboxLocations
            // 
            this.listboxLocations.CheckOnClick = true;
            this.listboxLocations.FormattingEnabled = true;
            this.listboxLocations.Location = new System.Drawing.Point(15, 0);
            this.listboxLocations.Name = "listboxLocations";
            this.listboxLocations.Size = new System.Drawing.Size(377, 139);
            this.listboxLocations.TabIndex = 11;
            this.listboxLocations.SelectedIndexChanged += new System.EventHandler(this.listboxLocations_SelectedIndexChanged);
            // 
            // AuditSummaryLocationsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.listboxLocations);
            this.Name = "AuditSummaryLocationsControl";
            this.Size = new System.Drawing.Size(400, 176);
            this.Enter += new System.EventHandler(this.AuditSummaryLocationsControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryLocationsControl_Leave);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
