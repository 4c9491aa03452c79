namespace ContentManager.UI
{
	partial class ScreenFlushPropertiesControl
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
			this._screenFlushGroupBox = new System.Windows.Forms.GroupBox();
			this._inheritPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._changeLinkLabel = new System.Windows.Forms.LinkLabel();
			this._parentLabel = new System.Windows.Forms.Label();
			this._parentIcon = new System.Windows.Forms.PictureBox();
			this._directionLabel = new System.Windows.Forms.Label();
			this._durationStaticLabel = new System.Windows.Forms.Label();
			this._intervalStaticLabel = new System.Windows.Forms.Label();
			this._intervalControl = new ContentManager.UI.Forms.Controls.TimeSpanControl();
			this._imageUrlPropertiesControl = new ContentManager.UI.PropertyControls.DynamicUrlPropertiesControl();
			this._recurrenceControl = new ContentManager.UI.Schedules.RecurrenceControl();
			this._recurrenceStaticLabel = new System.Windows.Forms.Label();
			this._durationControl = new ContentManager.UI.Forms.Controls.TimeSpanControl();
			this._imageUrlLabel = new System.Windows.Forms.Label();
			this._recurrenceLabel = new System.Windows.Forms.Label();
			this._intervalLabel = new System.Windows.Forms.Label();
			this._durationLabel = new System.Windows.Forms.Label();
			this._imageUrlStaticLabel = new System.Windows.Forms.Label();
			this._screenFlushGroupBox.SuspendLayout();
			this._inheritPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._parentIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// _screenFlushGroupBox
			// 
			this._screenFlushGroupBox.Controls.Add(this._inheritPanel);
			this._screenFlushGroupBox.Controls.Add(this._durationStaticLabel);
			this._screenFlushGroupBox.Controls.Add(this._intervalStaticLabel);
			this._screenFlushGroupBox.Controls.Add(this._intervalControl);
			this._screenFlushGroupBox.Controls.Add(this._imageUrlPropertiesControl);
			this._screenFlushGroupBox.Controls.Add(this._recurrenceControl);
			this._screenFlushGroupBox.Controls.Add(this._recurrenceStaticLabel);
			this._screenFlushGroupBox.Controls.Add(this._durationControl);
			this._screenFlushGroupBox.Controls.Add(this._imageUrlLabel);
			this._screenFlushGroupBox.Controls.Add(this._recurrenceLabel);
			this._screenFlushGroupBox.Controls.Add(this._intervalLabel);
			this._screenFlushGroupBox.Controls.Add(this._durationLabel);
			this._screenFlushGroupBox.Controls.Add(this._imageUrlStaticLabel);
			this._screenFlushGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._screenFlushGroupBox.Location = new System.Drawing.Point(0, 0);
			this._screenFlushGroupBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._screenFlushGroupBox.Name = "_screenFlushGroupBox";
			this._screenFlushGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._screenFlushGroupBox.Size = new System.Drawing.Size(479, 181);
			this._screenFlushGroupBox.TabIndex = 0;
			this._screenFlushGroupBox.TabStop = false;
			this._screenFlushGroupBox.Text = "Screen Flush";
			// 
			// _inheritPanel
			// 
			this._inheritPanel.Controls.Add(this._changeLinkLabel);
			this._inheritPanel.Controls.Add(this._parentLabel);
			this._inheritPanel.Controls.Add(this._parentIcon);
			this._inheritPanel.Controls.Add(this._directionLabel);
			this._inheritPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._inheritPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this._inheritPanel.Location = new System.Drawing.Point(4, 147);
			this._inheritPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._inheritPanel.Name = "_inheritPanel";
			this._inheritPanel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
			this._inheritPanel.Size = new System.Drawing.Size(471, 31);
			this._inheritPanel.TabIndex = 8;
			// 
			// _changeLinkLabel
			// 
			this._changeLinkLabel.AutoSize = true;
			this._changeLinkLabel.Location = new System.Drawing.Point(415, 9);
			this._changeLinkLabel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._changeLinkLabel.Name = "_changeLinkLabel";
			this._changeLinkLabel.Size = new System.Drawing.Size(52, 15);
			this._changeLinkLabel.TabIndex = 2;
			this._changeLinkLabel.TabStop = true;
			this._changeLinkLabel.Text = "Override";
			this._changeLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ChangeLinkLabel_LinkClicked);
			// 
			// _parentLabel
			// 
			this._parentLabel.AutoSize = true;
			this._parentLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(143)))), ((int)(((byte)(143)))), ((int)(((byte)(143)))));
			this._parentLabel.Location = new System.Drawing.Point(366, 9);
			this._parentLabel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._parentLabel.Name = "_parentLabel";
			this._parentLabel.Size = new System.Drawing.Size(41, 15);
			this._parentLabel.TabIndex = 1;
			this._parentLabel.Text = "Parent";
			// 
			// _parentIcon
			// 
			this._parentIcon.Location = new System.Drawing.Point(343, 7);
			this._parentIcon.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
			this._parentIcon.Name = "_parentIcon";
			this._parentIcon.Size = new System.Drawing.Size(19, 18);
			this._parentIcon.TabIndex = 3;
			this._parentIcon.TabStop = false;
			// 
			// _directionLabel
			// 
			this._directionLabel.AutoSize = true;
			this._directionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(143)))), ((int)(((byte)(143)))), ((int)(((byte)(143)))));
			this._directionLabel.Location = new System.Drawing.Point(304, 9);
			this._directionLabel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this._directionLabel.Name = "_directionLabel";
			this._directionLabel.Size = new System.Drawing.Size(35, 15);
			this._directionLabel.TabIndex = 0;
			this._directionLabel.Text = "From";
			// 
			// _durationStaticLabel
			// 
			this._durationStaticLabel.AutoSize = true;
			this._durationStaticLabel.Location = new System.Drawing.Point(7, 25);
			this._durationStaticLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this._durationStaticLabel.Name = "_durationStaticLabel";
			this._durationStaticLabel.Size = new System.Drawing.Size(56, 15);
			this._durationStaticLabel.TabIndex = 0;
			this._durationStaticLabel.Text = "&Duration:";
			// 
			// _intervalStaticLabel
			// 
			this._intervalStaticLabel.AutoSize = true;
			this._intervalStaticLabel.Location = new System.Drawing.Point(7, 55);
			this._intervalStaticLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this._intervalStaticLabel.Name = "_intervalStaticLabel";
			this._intervalStaticLabel.Size = new System.Drawing.Size(49, 15);
			this._intervalStaticLabel.TabIndex = 2;
			this._intervalStaticLabel.Text = "&Interval:";
			// 
			// _intervalControl
			// 
			this._intervalControl.AutoSize = true;
			this._intervalControl.IncludeDays = false;
			this._intervalControl.Location = new System.Drawing.Point(196, 52);
			this._intervalControl.Margin = new System.Windows.Forms.Padding(5);
			this._intervalControl.Name = "_intervalControl";
			this._intervalControl.Size = new System.Drawing.Size(273, 23);
			this._intervalControl.TabIndex = 3;
			this._intervalControl.ValueChanged += new System.EventHandler(this.DurationControl_ValueChanged);
			// 
			// _imageUrlPropertiesControl
			// 
			this._imageUrlPropertiesControl.AutoSize = true;
			this._imageUrlPropertiesControl.CanBeEmpty = true;
			this._imageUrlPropertiesControl.CanBrowseContent = true;
			this._imageUrlPropertiesControl.CanClear = true;
			this._imageUrlPropertiesControl.DynamicUrlDialogCaption = "Select Screen Flush Image";
			this._imageUrlPropertiesControl.FileDialogFilter = "";
			this._imageUrlPropertiesControl.IsReadOnly = false;
			this._imageUrlPropertiesControl.Location = new System.Drawing.Point(196, 112);
			this._imageUrlPropertiesControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
			this._imageUrlPropertiesControl.Name = "_imageUrlPropertiesControl";
			this._imageUrlPropertiesControl.Size = new System.Drawing.Size(273, 27);
			this._imageUrlPropertiesControl.TabIndex = 7;
			this._imageUrlPropertiesControl.UseValidation = true;
			this._imageUrlPropertiesControl.ValidExtensions = null;
			this._imageUrlPropertiesControl.ValueChanged += new System.EventHandler(this.ImageUrlPropertiesControl_ValueChanged);
			this._imageUrlPropertiesControl.UrlSelected += new System.EventHandler(this.ImageUrlPropertiesControl_UrlSelected);
			// 
			// _recurrenceControl
			// 
			this._recurrenceControl.Location = new System.Drawing.Point(196, 82);
			this._recurrenceControl.Margin = new System.Windows.Forms.Padding(5);
			this._recurrenceControl.Name = "_recurrenceControl";
			this._recurrenceControl.Size = new System.Drawing.Size(274, 23);
			this._recurrenceControl.TabIndex = 5;
			this._recurrenceControl.ValueChanged += new System.EventHandler(this.RecurrenceControl_ValueChanged);
			// 
			// _recurrenceStaticLabel
			// 
			this._recurrenceStaticLabel.AutoSize = true;
			this._recurrenceStaticLabel.Location = new System.Drawing.Point(7, 85);
			this._recurrenceStaticLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this._recurrenceStaticLabel.Name = "_recurrenceStaticLabel";
			this._recurrenceStaticLabel.Size = new System.Drawing.Size(69, 15);
			this._recurrenceStaticLabel.TabIndex = 4;
			this._recurrenceStaticLabel.Text = "&Recurrence:";
			// 
			// _durationControl
			// 
			this._durationControl.AutoSize = true;
			this._durationControl.IncludeDays = false;
			this._durationControl.Location = new System.Drawing.Point(196, 22);
			this._durationControl.Margin = new System.Windows.Forms.Padding(5);
			this._durationControl.Name = "_durationControl";
			this._durationControl.Size = new System.Drawing.Size(273, 23);
			this._durationControl.TabIndex = 1;
			this._durationControl.ValueChanged += new System.EventHandler(this.DurationControl_ValueChanged);
			// 
			// _imageUrlLabel
			// 
			this._imageUrlLabel.AutoEllipsis = true;
			this._imageUrlLabel.Location = new System.Drawing.Point(196, 115);
			this._imageUrlLabel.Margin = new System.Windows.Forms.Padding(5);
			this._imageUrlLabel.Name = "_imageUrlLabel";
			this._imageUrlLabel.Size = new System.Drawing.Size(273, 15);
			this._imageUrlLabel.TabIndex = 7;
			this._imageUrlLabel.Text = "Custom Image";
			this._imageUrlLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _recurrenceLabel
			// 
			this._recurrenceLabel.AutoEllipsis = true;
			this._recurrenceLabel.Location = new System.Drawing.Point(196, 85);
			this._recurrenceLabel.Margin = new System.Windows.Forms.Padding(5);
			this._recurrenceLabel.Name = "_recurrenceLabel";
			this._recurrenceLabel.Size = new System.Drawing.Size(273, 15);
			this._recurrenceLabel.TabIndex = 5;
			this._recurrenceLabel.Text = "Recurrence";
			this._recurrenceLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _intervalLabel
			// 
			this._intervalLabel.AutoEllipsis = true;
			this._intervalLabel.Location = new System.Drawing.Point(196, 52);
			this._intervalLabel.Margin = new System.Windows.Forms.Padding(5);
			this._intervalLabel.Name = "_intervalLabel";
			this._intervalLabel.Size = new System.Drawing.Size(273, 23);
			this._intervalLabel.TabIndex = 3;
			this._intervalLabel.Text = "Interval";
			this._intervalLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _durationLabel
			// 
			this._durationLabel.AutoEllipsis = true;
			this._durationLabel.Location = new System.Drawing.Point(196, 22);
			this._durationLabel.Margin = new System.Windows.Forms.Padding(5);
			this._durationLabel.Name = "_durationLabel";
			this._durationLabel.Size = new System.Drawing.Size(273, 23);
			this._durationLabel.TabIndex = 1;
			this._durationLabel.Text = "Duration";
			this._durationLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _imageUrlStaticLabel
			// 
			this._imageUrlStaticLabel.AutoSize = true;
			this._imageUrlStaticLabel.Location = new System.Drawing.Point(7, 115);
			this._imageUrlStaticLabel.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this._imageUrlStaticLabel.Name = "_imageUrlStaticLabel";
			this._imageUrlStaticLabel.Size = new System.Drawing.Size(88, 15);
			this._imageUrlStaticLabel.TabIndex = 6;
			this._imageUrlStaticLabel.Text = "&Custom image:";
			// 
			// ScreenFlushPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._screenFlushGroupBox);
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "ScreenFlushPropertiesControl";
			this.Size = new System.Drawing.Size(479, 181);
			this._screenFlushGroupBox.ResumeLayout(false);
			this._screenFlushGroupBox.PerformLayout();
			this._inheritPanel.ResumeLayout(false);
			this._inheritPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._parentIcon)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private bool _inheriting;
		private readonly System.Windows.Forms.ToolTip _errorToolTip = new System.Windows.Forms.ToolTip();
		private System.Windows.Forms.Label _durationStaticLabel;
		private System.Windows.Forms.Label _intervalStaticLabel;
		private ContentManager.UI.Forms.Controls.TimeSpanControl _intervalControl;
		private System.Windows.Forms.Label _imageUrlStaticLabel;
		private System.Windows.Forms.GroupBox _screenFlushGroupBox;
		private PropertyControls.DynamicUrlPropertiesControl _imageUrlPropertiesControl;
		private UI.Schedules.RecurrenceControl _recurrenceControl;
		private System.Windows.Forms.Label _recurrenceStaticLabel;
		private ContentManager.UI.Forms.Controls.TimeSpanControl _durationControl;
		private System.Windows.Forms.FlowLayoutPanel _inheritPanel;
		private System.Windows.Forms.LinkLabel _changeLinkLabel;
		private System.Windows.Forms.Label _parentLabel;
		private System.Windows.Forms.Label _directionLabel;
		private System.Windows.Forms.PictureBox _parentIcon;
		private System.Windows.Forms.Label _imageUrlLabel;
		private System.Windows.Forms.Label _recurrenceLabel;
		private System.Windows.Forms.Label _intervalLabel;
		private System.Windows.Forms.Label _durationLabel;
	}
}
