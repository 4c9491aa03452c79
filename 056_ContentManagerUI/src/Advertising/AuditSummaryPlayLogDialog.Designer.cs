using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryPlayLogDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        public ProgressBar progressBar1;
        public Label lblMachineName;
        public Label lblLogFileName;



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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditSummaryPlayLogDialog));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMachineName = new System.Windows.Forms.Label();
            this.lblLogFileName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 51);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(327, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // lblMachineName
            // 
            this.lblMachineName.AutoSize = true;
            this.lblMachineName.Location = new System.Drawing.Point(12, 9);
            this.lblMachineName.MaximumSize = new System.Drawing.Size(200, 0);
            this.lblMachineName.Name = "lblMachineName";
            this.lblMachineName.Size = new System.Drawing.Size(0, 13);
            this.lblMachineName.TabIndex = 1;
            // 
            // lblLogFileName
            // 
            this.lblLogFileName.AutoSize = true;
            this.lblLogFileName.Location = new System.Drawing.Point(12, 26);
            this.lblLogFileName.Name = "lblLogFileName";
            this.lblLogFileName.Size = new System.Drawing.Size(0, 13);
            this.lblLogFileName.TabIndex = 2;
            // 
            // AuditSummaryPlayLogDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(351, 86);
            this.Controls.Add(this.lblLogFileName);
            this.Controls.Add(this.lblMachineName);
            this.Controls.Add(this.progressBar1);
            this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuditSummaryPlayLogDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Synchronizing Play Logs";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
