namespace ContentManager.UI.Forms.Triggers
{
	partial class StopEventControl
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
			this._invokeConditionComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// _invokeConditionComboBox
			// 
			this._invokeConditionComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._invokeConditionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._invokeConditionComboBox.FormattingEnabled = true;
			this._invokeConditionComboBox.Location = new System.Drawing.Point(0, 0);
			this._invokeConditionComboBox.Name = "_invokeConditionComboBox";
			this._invokeConditionComboBox.Size = new System.Drawing.Size(150, 21);
			this._invokeConditionComboBox.TabIndex = 0;
			this._invokeConditionComboBox.SelectedIndexChanged += new System.EventHandler(this._invokeConditionComboBox_SelectedIndexChanged);
			// 
			// StopEventControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._invokeConditionComboBox);
			this.Name = "StopEventControl";
			this.Size = new System.Drawing.Size(150, 25);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ComboBox _invokeConditionComboBox;
	}
}
