namespace ContentManager.UI.Forms.Triggers
{
	partial class ScriptBehaviorControl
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
            this._remoteConditionLabel = new System.Windows.Forms.Label();
            this._remoteConditionTextBox = new System.Windows.Forms.TextBox();
            this._isRemoteCheckbox = new System.Windows.Forms.CheckBox();
            this._scriptTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _remoteConditionLabel
            // 
            this._remoteConditionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._remoteConditionLabel.AutoSize = true;
            this._remoteConditionLabel.Location = new System.Drawing.Point(16, 242);
            this._remoteConditionLabel.Name = "_remoteConditionLabel";
            this._remoteConditionLabel.Size = new System.Drawing.Size(93, 13);
            this._remoteConditionLabel.TabIndex = 2;
            this._remoteConditionLabel.Text = "Remote condition:";
            // 
            // _remoteConditionTextBox
            // 
            this._remoteConditionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._remoteConditionTextBox.Location = new System.Drawing.Point(115, 239);
            this._remoteConditionTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this._remoteConditionTextBox.Name = "_remoteConditionTextBox";
            this._remoteConditionTextBox.Size = new System.Drawing.Size(281, 20);
            this._remoteConditionTextBox.TabIndex = 3;
            // 
            // _isRemoteCheckbox
            // 
            this._isRemoteCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._isRemoteCheckbox.AutoSize = true;
            this._isRemoteCheckbox.Location = new System.Drawing.Point(0, 216);
            this._isRemoteCheckbox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this._isRemoteCheckbox.Name = "_isRemoteCheckbox";
            this._isRemoteCheckbox.Size = new System.Drawing.Size(147, 17);
            this._isRemoteCheckbox.TabIndex = 1;
            this._isRemoteCheckbox.Text = "Send script over &multicast";
            this._isRemoteCheckbox.UseVisualStyleBackColor = true;
            // 
            // _scriptTextBox
            // 
            this._scriptTextBox.AcceptsReturn = true;
            this._scriptTextBox.AcceptsTab = true;
            this._scriptTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._scriptTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._scriptTextBox.Location = new System.Drawing.Point(0, 0);
            this._scriptTextBox.Margin = new System.Windows.Forms.Padding(0);
            this._scriptTextBox.Multiline = true;
            this._scriptTextBox.Name = "_scriptTextBox";
            this._scriptTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._scriptTextBox.Size = new System.Drawing.Size(396, 213);
            this._scriptTextBox.TabIndex = 0;
            // 
            // ScriptBehaviorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._remoteConditionLabel);
            this.Controls.Add(this._remoteConditionTextBox);
            this.Controls.Add(this._isRemoteCheckbox);
            this.Controls.Add(this._scriptTextBox);
            this.Name = "ScriptBehaviorControl";
            this.Size = new System.Drawing.Size(396, 263);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label _remoteConditionLabel;
        private System.Windows.Forms.TextBox _remoteConditionTextBox;
        private System.Windows.Forms.CheckBox _isRemoteCheckbox;
		private System.Windows.Forms.TextBox _scriptTextBox;
	}
}
