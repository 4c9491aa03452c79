namespace ContentManager.UI.Forms.Triggers
{
	partial class RestartBehaviorControl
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
		   this.labelRestart = new System.Windows.Forms.Label();
		   this._targetRegionComboBox = new System.Windows.Forms.ComboBox();
		   this.SuspendLayout();
		   // 
		   // labelRestart
		   // 
		   this.labelRestart.AutoSize = true;
		   this.labelRestart.Location = new System.Drawing.Point(3, 17);
		   this.labelRestart.Name = "labelRestart";
		   this.labelRestart.Size = new System.Drawing.Size(155, 13);
		   this.labelRestart.TabIndex = 1;
		   this.labelRestart.Text = "&Restart the sequence in region:";
		   // 
		   // _targetRegionComboBox
		   // 
		   this._targetRegionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
		               | System.Windows.Forms.AnchorStyles.Right));
		   this._targetRegionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		   this._targetRegionComboBox.FormattingEnabled = true;
		   this._targetRegionComboBox.Location = new System.Drawing.Point(163, 14);
		   this._targetRegionComboBox.Margin = new System.Windows.Forms.Padding(2);
		   this._targetRegionComboBox.Name = "_targetRegionComboBox";
		   this._targetRegionComboBox.Size = new System.Drawing.Size(231, 21);
		   this._targetRegionComboBox.TabIndex = 5;
		   // 
		   // RestartBehaviorControl
		   // 
		   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		   this.Controls.Add(this._targetRegionComboBox);
		   this.Controls.Add(this.labelRestart);
		   this.Name = "RestartBehaviorControl";
		   this.Size = new System.Drawing.Size(396, 293);
		   this.ResumeLayout(false);
		   this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label labelRestart;
		private System.Windows.Forms.ComboBox _targetRegionComboBox;
	}
}
