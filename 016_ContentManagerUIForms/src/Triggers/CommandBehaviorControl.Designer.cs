namespace ContentManager.UI.Forms.Triggers
{
	partial class CommandBehaviorControl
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
			this._isRemoteCheckbox = new System.Windows.Forms.CheckBox();
			this._performThisCommandLabel = new System.Windows.Forms.Label();
			this._commandNameComboBox = new System.Windows.Forms.ComboBox();
			this._parametersControl = new ContentManager.UI.Forms.Controls.NameValueControl();
			this._parametersLabel = new System.Windows.Forms.Label();
			this._tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this._remoteConditionTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this._remoteConditionLabel = new System.Windows.Forms.Label();
			this._remoteConditionTextBox = new System.Windows.Forms.TextBox();
			this._tableLayoutPanel.SuspendLayout();
			this._remoteConditionTableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _isRemoteCheckbox
			// 
			this._isRemoteCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._isRemoteCheckbox.AutoSize = true;
			this._isRemoteCheckbox.Location = new System.Drawing.Point(0, 64);
			this._isRemoteCheckbox.Margin = new System.Windows.Forms.Padding(0);
			this._isRemoteCheckbox.Name = "_isRemoteCheckbox";
			this._isRemoteCheckbox.Size = new System.Drawing.Size(847, 29);
			this._isRemoteCheckbox.TabIndex = 2;
			this._isRemoteCheckbox.Text = "Send command over &multicast";
			this._isRemoteCheckbox.UseVisualStyleBackColor = true;
			// 
			// _performThisCommandLabel
			// 
			this._performThisCommandLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._performThisCommandLabel.AutoSize = true;
			this._performThisCommandLabel.Location = new System.Drawing.Point(0, 0);
			this._performThisCommandLabel.Margin = new System.Windows.Forms.Padding(0);
			this._performThisCommandLabel.Name = "_performThisCommandLabel";
			this._performThisCommandLabel.Size = new System.Drawing.Size(847, 25);
			this._performThisCommandLabel.TabIndex = 0;
			this._performThisCommandLabel.Text = "&Perform this command:";
			// 
			// _commandNameComboBox
			// 
			this._commandNameComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._commandNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._commandNameComboBox.FormattingEnabled = true;
			this._commandNameComboBox.Location = new System.Drawing.Point(3, 28);
			this._commandNameComboBox.Name = "_commandNameComboBox";
			this._commandNameComboBox.Size = new System.Drawing.Size(841, 33);
			this._commandNameComboBox.TabIndex = 1;
			// 
			// _parametersControl
			// 
			this._parametersControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._parametersControl.Location = new System.Drawing.Point(6, 168);
			this._parametersControl.Margin = new System.Windows.Forms.Padding(6, 7, 6, 7);
			this._parametersControl.Name = "_parametersControl";
			this._parametersControl.Size = new System.Drawing.Size(835, 463);
			this._parametersControl.TabIndex = 6;
			// 
			// _parametersLabel
			// 
			this._parametersLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._parametersLabel.AutoSize = true;
			this._parametersLabel.Location = new System.Drawing.Point(0, 136);
			this._parametersLabel.Margin = new System.Windows.Forms.Padding(0);
			this._parametersLabel.Name = "_parametersLabel";
			this._parametersLabel.Size = new System.Drawing.Size(847, 25);
			this._parametersLabel.TabIndex = 5;
			this._parametersLabel.Text = "&Parameters:";
			// 
			// _tableLayoutPanel
			// 
			this._tableLayoutPanel.AutoSize = true;
			this._tableLayoutPanel.ColumnCount = 1;
			this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._tableLayoutPanel.Controls.Add(this._performThisCommandLabel, 0, 0);
			this._tableLayoutPanel.Controls.Add(this._commandNameComboBox, 0, 1);
			this._tableLayoutPanel.Controls.Add(this._isRemoteCheckbox, 0, 2);
			this._tableLayoutPanel.Controls.Add(this._parametersControl, 0, 5);
			this._tableLayoutPanel.Controls.Add(this._parametersLabel, 0, 4);
			this._tableLayoutPanel.Controls.Add(this._remoteConditionTableLayoutPanel, 0, 3);
			this._tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel.Name = "_tableLayoutPanel";
			this._tableLayoutPanel.RowCount = 6;
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._tableLayoutPanel.Size = new System.Drawing.Size(847, 638);
			this._tableLayoutPanel.TabIndex = 8;
			// 
			// _remoteConditionTableLayoutPanel
			// 
			this._remoteConditionTableLayoutPanel.AutoSize = true;
			this._remoteConditionTableLayoutPanel.ColumnCount = 2;
			this._remoteConditionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._remoteConditionTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._remoteConditionTableLayoutPanel.Controls.Add(this._remoteConditionLabel, 0, 0);
			this._remoteConditionTableLayoutPanel.Controls.Add(this._remoteConditionTextBox, 1, 0);
			this._remoteConditionTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._remoteConditionTableLayoutPanel.Location = new System.Drawing.Point(3, 96);
			this._remoteConditionTableLayoutPanel.Name = "_remoteConditionTableLayoutPanel";
			this._remoteConditionTableLayoutPanel.RowCount = 1;
			this._remoteConditionTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._remoteConditionTableLayoutPanel.Size = new System.Drawing.Size(841, 37);
			this._remoteConditionTableLayoutPanel.TabIndex = 7;
			// 
			// _remoteConditionLabel
			// 
			this._remoteConditionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._remoteConditionLabel.AutoSize = true;
			this._remoteConditionLabel.Location = new System.Drawing.Point(3, 6);
			this._remoteConditionLabel.Name = "_remoteConditionLabel";
			this._remoteConditionLabel.Size = new System.Drawing.Size(157, 25);
			this._remoteConditionLabel.TabIndex = 9;
			this._remoteConditionLabel.Text = "&Remote condition:";
			this._remoteConditionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _remoteConditionTextBox
			// 
			this._remoteConditionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this._remoteConditionTextBox.Location = new System.Drawing.Point(166, 3);
			this._remoteConditionTextBox.Name = "_remoteConditionTextBox";
			this._remoteConditionTextBox.Size = new System.Drawing.Size(672, 31);
			this._remoteConditionTextBox.TabIndex = 10;
			// 
			// CommandBehaviorControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this._tableLayoutPanel);
			this.Margin = new System.Windows.Forms.Padding(6, 7, 6, 7);
			this.Name = "CommandBehaviorControl";
			this.Size = new System.Drawing.Size(847, 638);
			this._tableLayoutPanel.ResumeLayout(false);
			this._tableLayoutPanel.PerformLayout();
			this._remoteConditionTableLayoutPanel.ResumeLayout(false);
			this._remoteConditionTableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.CheckBox _isRemoteCheckbox;
		private System.Windows.Forms.Label _performThisCommandLabel;
		private System.Windows.Forms.ComboBox _commandNameComboBox;
		private ContentManager.UI.Forms.Controls.NameValueControl _parametersControl;
		private System.Windows.Forms.Label _parametersLabel;
		private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel _remoteConditionTableLayoutPanel;
		private System.Windows.Forms.Label _remoteConditionLabel;
		private System.Windows.Forms.TextBox _remoteConditionTextBox;
	}
}
