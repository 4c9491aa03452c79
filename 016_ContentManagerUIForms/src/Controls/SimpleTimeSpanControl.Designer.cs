namespace ContentManager.UI.Forms.Controls
{
	partial class SimpleTimeSpanControl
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
			this.offsetUnitsComboBox = new System.Windows.Forms.ComboBox();
			this.offsetAmountUpDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.offsetAmountUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// offsetUnitsComboBox
			// 
			this.offsetUnitsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.offsetUnitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.offsetUnitsComboBox.FormattingEnabled = true;
			this.offsetUnitsComboBox.Location = new System.Drawing.Point(61, 0);
			this.offsetUnitsComboBox.Name = "offsetUnitsComboBox";
			this.offsetUnitsComboBox.Size = new System.Drawing.Size(121, 21);
			this.offsetUnitsComboBox.TabIndex = 1;
			// 
			// offsetAmountUpDown
			// 
			this.offsetAmountUpDown.Location = new System.Drawing.Point(0, 1);
			this.offsetAmountUpDown.Minimum = new decimal(new int[] {
			100,
			0,
			0,
			-2147483648});
			this.offsetAmountUpDown.Name = "offsetAmountUpDown";
			this.offsetAmountUpDown.Size = new System.Drawing.Size(55, 20);
			this.offsetAmountUpDown.TabIndex = 0;
			// 
			// SimpleTimeSpanControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.offsetUnitsComboBox);
			this.Controls.Add(this.offsetAmountUpDown);
			this.Name = "SimpleTimeSpanControl";
			this.Size = new System.Drawing.Size(182, 21);
			((System.ComponentModel.ISupportInitialize)(this.offsetAmountUpDown)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ComboBox offsetUnitsComboBox;
		private System.Windows.Forms.NumericUpDown offsetAmountUpDown;
	}
}
