namespace ContentManager.UI.Forms.Controls
{
	partial class SimpleTaskDialog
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleTaskDialog));
			this._cancelButton = new System.Windows.Forms.Button();
			this._textLabel = new System.Windows.Forms.Label();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._cancelButton.Location = new System.Drawing.Point(308, 71);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 0;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
			// 
			// _textLabel
			// 
			this._textLabel.AutoSize = true;
			this._textLabel.Location = new System.Drawing.Point(12, 9);
			this._textLabel.Name = "_textLabel";
			this._textLabel.Size = new System.Drawing.Size(62, 13);
			this._textLabel.TabIndex = 1;
			this._textLabel.Text = "<Message>";
			// 
			// _progressBar
			// 
			this._progressBar.Location = new System.Drawing.Point(15, 38);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Size = new System.Drawing.Size(368, 23);
			this._progressBar.TabIndex = 2;
			// 
			// SimpleTaskDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(395, 106);
			this.Controls.Add(this._progressBar);
			this.Controls.Add(this._textLabel);
			this.Controls.Add(this._cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = global::ContentManager.UI.Forms.Properties.Resources.ContentManagerClient;
			this.Name = "SimpleTaskDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Title";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Label _textLabel;
		private System.Windows.Forms.ProgressBar _progressBar;
	}
}
