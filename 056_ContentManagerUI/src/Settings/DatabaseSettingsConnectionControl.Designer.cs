namespace ContentManager.UI.Settings
{
    partial class DatabaseSettingsConnectionControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this._uploadHost = new System.Windows.Forms.Integration.ElementHost();
            this._uploadConnectionPropertiesControl = new ContentManager.UI.Wpf.ConnectionProperties.RemoteConnectionTestControl();
            this._reportingHost = new System.Windows.Forms.Integration.ElementHost();
            this._reportingConnectionPropertiesControl = new ContentManager.UI.Wpf.ConnectionProperties.RemoteConnectionTestControl();
            this.SuspendLayout();
            // 
            // _uploadHost
            // 
            this._uploadHost.Location = new System.Drawing.Point(5, 5);
            this._uploadHost.Margin = new System.Windows.Forms.Padding(4);
            this._uploadHost.Name = "_uploadHost";
            this._uploadHost.Size = new System.Drawing.Size(503, 230);
            this._uploadHost.TabIndex = 0;
            this._uploadHost.Text = "elementHost1";
            this._uploadHost.Child = this._uploadConnectionPropertiesControl;
            // 
            // _reportingHost
            // 
            this._reportingHost.Location = new System.Drawing.Point(5, 240);
            this._reportingHost.Margin = new System.Windows.Forms.Padding(4);
            this._reportingHost.Name = "_reportingHost";
            this._reportingHost.Size = new System.Drawing.Size(503, 230);
            this._reportingHost.TabIndex = 1;
            this._reportingHost.Text = "elementHost1";
            this._reportingHost.Child = this._reportingConnectionPropertiesControl;

            // 
            // DatabaseSettingsConnectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._reportingHost);
            this.Controls.Add(this._uploadHost);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "DatabaseSettingsConnectionControl";
            this.Size = new System.Drawing.Size(512, 475);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost _uploadHost;
        private UI.Wpf.ConnectionProperties.RemoteConnectionTestControl _uploadConnectionPropertiesControl;
        private System.Windows.Forms.Integration.ElementHost _reportingHost;
        private UI.Wpf.ConnectionProperties.RemoteConnectionTestControl _reportingConnectionPropertiesControl;
    }
}
