/*
 * A modal form that edits an optional marker image. A checkbox chooses whether a custom image is
 * used, and when it is checked the URL control and four numeric boxes (offsets and maximum size)
 * become editable. Callers assign MarkerImage before showing the dialog and read it back after OK.
 * The getter builds a new object from the controls each time, or returns null when the box is
 * unchecked. OK is re-evaluated after every URL or checkbox change.
 */
#nullable enable
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
	public class MarkerImageDialog : Form
	{
		#region Instantiated Objects

		private IContainer components;
		private Button _okButton;
		private Button _cancelButton;
		private GroupBox _groupBox;
		private CheckBox _customImageCheckBox;
		private UI.PropertyControls.DynamicUrlPropertiesControl _imageUrlControl;
		private Label _imageUrlLabel;
		private NumericUpDown _offsetXUpDown;
		private Label _offsetXLabel;
		private NumericUpDown _offsetYUpDown;
		private Label _offsetYLabel;
		private NumericUpDown _heightUpDown;
		private Label _heightLabel;
		private NumericUpDown _widthUpDown;
		private Label _widthLabel;

		#endregion

		#region Init

		/// <summary>
		/// Chains to the main constructor with a null player context.
		/// </summary>
		private MarkerImageDialog()
			: this(null)
		{
		}

		public MarkerImageDialog(IPlayerContext context)
		{
			InitializeComponent();
			_imageUrlControl.Context = context;
			_imageUrlControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));
			_imageUrlControl.FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof(ImageContent));
			_imageUrlControl.UrlSelected += _imageUrlControl_UrlSelected;
			_imageUrlControl.ValueChanged += _imageUrlControl_ValueChanged;

			// CheckedChanged has not fired yet, so the enabled states are synced once here, after
			// InitializeComponent has created the controls.
			CheckUseCustomImageCheckBox();
			UpdateOkButton();
		}

		public MarkerImage MarkerImage
		{
			get
			{
				if (_customImageCheckBox.Checked)
				{
					return new MarkerImage()
					{
						ImageUrl = ImageUrl,
						MaxWidth = MaxImageWidth,
						MaxHeight = MaxImageHeight,
						OffsetX = OffsetX,
						OffsetY = OffsetY,
					};
				}

				// Unchecked means no custom image, whatever the URL and numeric boxes still hold.
				return null;
			}

			set
			{
				if (value == null)
				{
					// The other fields keep their old values and are only disabled.
					_customImageCheckBox.Checked = false;
				}
				else
				{
					_customImageCheckBox.Checked = true;
					ImageUrl = value.ImageUrl;
					OffsetX = value.OffsetX;
					OffsetY = value.OffsetY;
					// NumericUpDown throws if the value is outside its range: 0 to 1000 for width
					// and height, and -1000 to 1000 for the offsets.
					MaxImageWidth = value.MaxWidth;
					MaxImageHeight = value.MaxHeight;
				}
			}
		}

		#endregion

		#region EventHandler's

		private void _imageUrlControl_UrlSelected(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void _imageUrlControl_ValueChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void _customImageCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckUseCustomImageCheckBox();
			UpdateOkButton();
		}

		#endregion

		#region Methods

		private void CheckUseCustomImageCheckBox()
		{
			// The single checkbox state drives all five editors at once.
			_imageUrlControl.Enabled = _offsetXUpDown.Enabled = _offsetYUpDown.Enabled = _widthUpDown.Enabled = _heightUpDown.Enabled = _customImageCheckBox.Checked;
		}

		private void UpdateOkButton()
		{
			// With the box unchecked, OK is enabled even for an invalid URL; with it checked, OK
			// requires IsValid to be true.
			_okButton.Enabled = !_customImageCheckBox.Checked || _imageUrlControl.IsValid;
		}

		#endregion

		#region Properties

		private DynamicUrl ImageUrl
		{
			get { return _imageUrlControl.DynamicUrl; }
			set { _imageUrlControl.DynamicUrl = value; }
		}

		private double MaxImageWidth
		{
			get { return (double)_widthUpDown.Value; }
			set { _widthUpDown.Value = (decimal)value; }
		}

		private double MaxImageHeight
		{
			get { return (double)_heightUpDown.Value; }
			set { _heightUpDown.Value = (decimal)value; }
		}

		private double OffsetX
		{
			get { return (double)_offsetXUpDown.Value; }
			set { _offsetXUpDown.Value = (decimal)value; }
		}

		private double OffsetY
		{
			get { return (double)_offsetYUpDown.Value; }
			set { _offsetYUpDown.Value = (decimal)value; }
		}

		#endregion

		#region Generated Code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._groupBox = new System.Windows.Forms.GroupBox();
			this._heightUpDown = new System.Windows.Forms.NumericUpDown();
			this._heightLabel = new System.Windows.Forms.Label();
			this._widthUpDown = new System.Windows.Forms.NumericUpDown();
			this._widthLabel = new System.Windows.Forms.Label();
			this._offsetYUpDown = new System.Windows.Forms.NumericUpDown();
			this._offsetYLabel = new System.Windows.Forms.Label();
			this._offsetXUpDown = new System.Windows.Forms.NumericUpDown();
			this._offsetXLabel = new System.Windows.Forms.Label();
			this._imageUrlLabel = new System.Windows.Forms.Label();
			this._imageUrlControl = new ContentManager.UI.PropertyControls.DynamicUrlPropertiesControl();
			this._customImageCheckBox = new System.Windows.Forms.CheckBox();
			this._groupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._heightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._widthUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._offsetYUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._offsetXUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this._okButton.DialogResult = DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(259, 209);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(75, 23);
			this._okButton.TabIndex = 100;
			this._okButton.Text = "OK";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this._cancelButton.DialogResult = DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(340, 209);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 101;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _groupBox
			// 
			this._groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this._groupBox.Controls.Add(this._heightUpDown);
			this._groupBox.Controls.Add(this._heightLabel);
			this._groupBox.Controls.Add(this._widthUpDown);
			this._groupBox.Controls.Add(this._widthLabel);
			this._groupBox.Controls.Add(this._offsetYUpDown);
			this._groupBox.Controls.Add(this._offsetYLabel);
			this._groupBox.Controls.Add(this._offsetXUpDown);
			this._groupBox.Controls.Add(this._offsetXLabel);
			this._groupBox.Controls.Add(this._imageUrlLabel);
			this._groupBox.Controls.Add(this._imageUrlControl);
			this._groupBox.Controls.Add(this._customImageCheckBox);
			this._groupBox.Location = new System.Drawing.Point(12, 12);
			this._groupBox.Name = "_groupBox";
			this._groupBox.Size = new System.Drawing.Size(403, 191);
			this._groupBox.TabIndex = 0;
			this._groupBox.TabStop = false;
			// 
			// _heightUpDown
			// 
			this._heightUpDown.Location = new System.Drawing.Point(78, 149);
			this._heightUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._heightUpDown.Name = "_heightUpDown";
			this._heightUpDown.Size = new System.Drawing.Size(68, 20);
			this._heightUpDown.TabIndex = 10;
			// 
			// _heightLabel
			// 
			this._heightLabel.AutoSize = true;
			this._heightLabel.Location = new System.Drawing.Point(24, 151);
			this._heightLabel.Name = "_heightLabel";
			this._heightLabel.Size = new System.Drawing.Size(41, 13);
			this._heightLabel.TabIndex = 9;
			this._heightLabel.Text = "&Height:";
			// 
			// _widthUpDown
			// 
			this._widthUpDown.Location = new System.Drawing.Point(78, 123);
			this._widthUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._widthUpDown.Name = "_widthUpDown";
			this._widthUpDown.Size = new System.Drawing.Size(68, 20);
			this._widthUpDown.TabIndex = 8;
			// 
			// _widthLabel
			// 
			this._widthLabel.AutoSize = true;
			this._widthLabel.Location = new System.Drawing.Point(24, 125);
			this._widthLabel.Name = "_widthLabel";
			this._widthLabel.Size = new System.Drawing.Size(38, 13);
			this._widthLabel.TabIndex = 7;
			this._widthLabel.Text = "&Width:";
			// 
			// _offsetYUpDown
			// 
			this._offsetYUpDown.Location = new System.Drawing.Point(78, 97);
			this._offsetYUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._offsetYUpDown.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
			this._offsetYUpDown.Name = "_offsetYUpDown";
			this._offsetYUpDown.Size = new System.Drawing.Size(68, 20);
			this._offsetYUpDown.TabIndex = 6;
			// 
			// _offsetYLabel
			// 
			this._offsetYLabel.AutoSize = true;
			this._offsetYLabel.Location = new System.Drawing.Point(24, 99);
			this._offsetYLabel.Name = "_offsetYLabel";
			this._offsetYLabel.Size = new System.Drawing.Size(48, 13);
			this._offsetYLabel.TabIndex = 5;
			this._offsetYLabel.Text = "Offset &Y:";
			// 
			// _offsetXUpDown
			// 
			this._offsetXUpDown.Location = new System.Drawing.Point(78, 71);
			this._offsetXUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._offsetXUpDown.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
			this._offsetXUpDown.Name = "_offsetXUpDown";
			this._offsetXUpDown.Size = new System.Drawing.Size(68, 20);
			this._offsetXUpDown.TabIndex = 4;
			// 
			// _offsetXLabel
			// 
			this._offsetXLabel.AutoSize = true;
			this._offsetXLabel.Location = new System.Drawing.Point(24, 73);
			this._offsetXLabel.Name = "_offsetXLabel";
			this._offsetXLabel.Size = new System.Drawing.Size(48, 13);
			this._offsetXLabel.TabIndex = 3;
			this._offsetXLabel.Text = "Offset &X:";
			// 
			// _imageUrlLabel
			// 
			this._imageUrlLabel.AutoSize = true;
			this._imageUrlLabel.Location = new System.Drawing.Point(24, 46);
			this._imageUrlLabel.Name = "_imageUrlLabel";
			this._imageUrlLabel.Size = new System.Drawing.Size(32, 13);
			this._imageUrlLabel.TabIndex = 1;
			this._imageUrlLabel.Text = "&URL:";
			// 
			// _imageUrlControl
			// 
			this._imageUrlControl.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
			this._imageUrlControl.DynamicUrlDialogCaption = null;
			this._imageUrlControl.FileDialogFilter = "";
			this._imageUrlControl.IsReadOnly = false;
			this._imageUrlControl.Location = new System.Drawing.Point(78, 43);
			this._imageUrlControl.Name = "_imageUrlControl";
			this._imageUrlControl.Size = new System.Drawing.Size(319, 20);
			this._imageUrlControl.TabIndex = 2;
			this._imageUrlControl.UseValidation = true;
			// 
			// _customImageCheckBox
			// 
			this._customImageCheckBox.AutoSize = true;
			this._customImageCheckBox.Location = new System.Drawing.Point(6, 20);
			this._customImageCheckBox.Name = "_customImageCheckBox";
			this._customImageCheckBox.Size = new System.Drawing.Size(92, 17);
			this._customImageCheckBox.TabIndex = 0;
			this._customImageCheckBox.Text = "&Custom image";
			this._customImageCheckBox.UseVisualStyleBackColor = true;
			this._customImageCheckBox.CheckedChanged += new System.EventHandler(this._customImageCheckBox_CheckedChanged);
			// 
			// MarkerImageDialog
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(427, 244);
			this.Controls.Add(this._groupBox);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MarkerImageDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Marker Image";
			this._groupBox.ResumeLayout(false);
			this._groupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._heightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._widthUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._offsetYUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._offsetXUpDown)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
