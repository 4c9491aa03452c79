using System;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
	partial class BrowseFolderDialog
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
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._descriptionLabel = new System.Windows.Forms.Label();
			this._pathTextBox = new System.Windows.Forms.TextBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._folderButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _descriptionLabel
			// 
			this._descriptionLabel.AutoSize = true;
			this._descriptionLabel.Location = new System.Drawing.Point(13, 13);
			this._descriptionLabel.Name = "_descriptionLabel";
			this._descriptionLabel.Size = new System.Drawing.Size(111, 13);
			this._descriptionLabel.TabIndex = 0;
			this._descriptionLabel.Text = "Please select a folder.";
			// 
			// _pathTextBox
			// 
			this._pathTextBox.Location = new System.Drawing.Point(16, 37);
			this._pathTextBox.Name = "_pathTextBox";
			this._pathTextBox.Size = new System.Drawing.Size(366, 20);
			this._pathTextBox.TabIndex = 1;
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) );
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point( 345, 69);
			this._cancelButton.Margin = new System.Windows.Forms.Padding( 2 );
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size( 68, 23);
			this._cancelButton.TabIndex = 4;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			this._okButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) );
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point( 273, 69);
			this._okButton.Margin = new System.Windows.Forms.Padding( 2 );
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size( 68, 23);
			this._okButton.TabIndex = 3;
			this._okButton.Text = "OK";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _folderButton
			// 
			this._folderButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) );
			this._folderButton.Image = global::ContentManager.UI.Properties.Resources.Folder;
			this._folderButton.Location = new System.Drawing.Point( 386, 37);
			this._folderButton.Margin = new System.Windows.Forms.Padding( 2 );
			this._folderButton.Name = "_folderButton";
			this._folderButton.Size = new System.Drawing.Size( 27, 20);
			this._folderButton.TabIndex = 2;
			this._folderButton.UseVisualStyleBackColor = true;
			this._folderButton.Click += new System.EventHandler(this._folderButton_Click);
			// 
			// BrowseFolderDialog
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(424, 103);
			this.Controls.Add( this._folderButton );
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._pathTextBox);
			this.Controls.Add(this._descriptionLabel);
			this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseFolderDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Browse for Folder";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label _descriptionLabel;
		private TextBox _pathTextBox;
		private Button _cancelButton;
		private Button _okButton;
		private Button _folderButton;
	}
}
