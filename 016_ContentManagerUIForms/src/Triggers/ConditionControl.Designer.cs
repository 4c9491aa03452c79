namespace ContentManager.UI.Forms.Triggers
{
	partial class ConditionControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConditionControl));
			this._conditionsPanel = new System.Windows.Forms.TableLayoutPanel();
			this._isEnabledCheckBox = new System.Windows.Forms.CheckBox();
			this._rightValueTextBox = new System.Windows.Forms.TextBox();
			this._operatorControl = new ContentManager.UI.Forms.Controls.FilterOperatorControl();
			this._leftValueTextBox = new System.Windows.Forms.TextBox();
			this._conditionsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _conditionsPanel
			// 
			this._conditionsPanel.AutoSize = true;
			this._conditionsPanel.ColumnCount = 4;
			this._conditionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._conditionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._conditionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._conditionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._conditionsPanel.Controls.Add(this._isEnabledCheckBox, 0, 0);
			this._conditionsPanel.Controls.Add(this._rightValueTextBox, 3, 0);
			this._conditionsPanel.Controls.Add(this._operatorControl, 2, 0);
			this._conditionsPanel.Controls.Add(this._leftValueTextBox, 1, 0);
			this._conditionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._conditionsPanel.Location = new System.Drawing.Point(0, 0);
			this._conditionsPanel.Margin = new System.Windows.Forms.Padding(0);
			this._conditionsPanel.MinimumSize = new System.Drawing.Size(0, 40);
			this._conditionsPanel.Name = "_conditionsPanel";
			this._conditionsPanel.RowCount = 1;
			this._conditionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._conditionsPanel.Size = new System.Drawing.Size(768, 40);
			this._conditionsPanel.TabIndex = 0;
			// 
			// _isEnabledCheckBox
			// 
			this._isEnabledCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._isEnabledCheckBox.AutoSize = true;
			this._isEnabledCheckBox.Location = new System.Drawing.Point(0, 5);
			this._isEnabledCheckBox.Margin = new System.Windows.Forms.Padding(0);
			this._isEnabledCheckBox.Name = "_isEnabledCheckBox";
			this._isEnabledCheckBox.Size = new System.Drawing.Size(120, 29);
			this._isEnabledCheckBox.TabIndex = 1;
			this._isEnabledCheckBox.Text = "&Condition:";
			this._isEnabledCheckBox.UseVisualStyleBackColor = true;
			this._isEnabledCheckBox.CheckedChanged += new System.EventHandler(this.ConditionCheckBox_CheckedChanged);
			// 
			// _rightValueTextBox
			// 
			this._rightValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._rightValueTextBox.Location = new System.Drawing.Point(515, 4);
			this._rightValueTextBox.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this._rightValueTextBox.MinimumSize = new System.Drawing.Size(44, 4);
			this._rightValueTextBox.Name = "_rightValueTextBox";
			this._rightValueTextBox.Size = new System.Drawing.Size(253, 31);
			this._rightValueTextBox.TabIndex = 4;
			this._rightValueTextBox.TextChanged += new System.EventHandler(this.ConditionRValTextBox_TextChanged);
			// 
			// _operatorControl
			// 
			this._operatorControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._operatorControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._operatorControl.Image = global::ContentManager.UI.Forms.Properties.Resources.DownArrow;
			this._operatorControl.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._operatorControl.Location = new System.Drawing.Point(383, 1);
			this._operatorControl.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this._operatorControl.Name = "_operatorControl";
			this._operatorControl.Size = new System.Drawing.Size(127, 37);
			this._operatorControl.TabIndex = 3;
			this._operatorControl.Text = "operator";
			this._operatorControl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._operatorControl.Click += new System.EventHandler(this.ConditionOperatorControl_Click);
			// 
			// _leftValueTextBox
			// 
			this._leftValueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._leftValueTextBox.Location = new System.Drawing.Point(120, 4);
			this._leftValueTextBox.Margin = new System.Windows.Forms.Padding(0);
			this._leftValueTextBox.MinimumSize = new System.Drawing.Size(44, 4);
			this._leftValueTextBox.Name = "_leftValueTextBox";
			this._leftValueTextBox.Size = new System.Drawing.Size(258, 31);
			this._leftValueTextBox.TabIndex = 2;
			this._leftValueTextBox.TextChanged += new System.EventHandler(this.ConditionLValTextBox_TextChanged);
			// 
			// ConditionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._conditionsPanel);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "ConditionControl";
			this.Size = new System.Drawing.Size(768, 40);
			this._conditionsPanel.ResumeLayout(false);
			this._conditionsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel _conditionsPanel;
		private System.Windows.Forms.CheckBox _isEnabledCheckBox;
		private System.Windows.Forms.TextBox _rightValueTextBox;
		private ContentManager.UI.Forms.Controls.FilterOperatorControl _operatorControl;
		private System.Windows.Forms.TextBox _leftValueTextBox;
	}
}
