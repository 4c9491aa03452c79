/*
 * Edits the scale mode and optional clip rectangle of an ImageContent. Read copies the content's
 * values into a scale-mode combo box, a check box and a text box, and Write copies them back,
 * parsing the text box as a comma-separated rectangle. The check box drives the text box: it
 * enables it, and while it is ticked IsValid requires the text to parse. Both change handlers
 * recolour the text box and raise StateChanged, so a host is told after each edit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Utilities;
using ContentManager.Util;

namespace ContentManager.UI
{
	/// <summary>
	/// A control for showing properties of an <see cref="ImageContent"/> instance.
	/// </summary>
	public class ImagePropertiesControl : EntityPropertiesControl
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public ImagePropertiesControl ()
		{
			this.InitializeComponent ();
			// The designer leaves the check box unticked, so the clip-rectangle text box starts
			// disabled until Read or the user ticks it.
			CheckCaptureAreaTextBox ();
		}

		/// <inheritdoc />
		public override void Read (object value, IDataProviderHelper provider)
		{
			base.Read (value, provider);

			// The direct cast means a value that is not an ImageContent throws
			// InvalidCastException instead of being skipped.
			ImageContent content = (ImageContent) value;

			this.scaleModeComboBox.ScaleMode = content.ScaleMode;
			// Assigning Checked and Text here can raise the change handlers below, which re-sync
			// the text box's enabled state and colour and raise StateChanged during Read.
			this.captureAreaCheckBox.Checked = content.UseClipRectangle;
			this.captureAreaTextBox.Text = ContentManager.Util.Forms.RectangleToText (content.ClipRectangle, null, ClipRectangleSeparator);
		}

		/// <inheritdoc />
		public override void Write (object value)
		{
			ImageContent content = (ImageContent) value;

			content.ScaleMode = this.scaleModeComboBox.ScaleMode;
			content.UseClipRectangle = this.captureAreaCheckBox.Checked;

			// The rectangle is stored only when the text parses; otherwise ClipRectangle keeps its
			// previous value, while UseClipRectangle is still written from the check box.
			if (ContentManager.Util.Forms.TryRectangleFromText (this.captureAreaTextBox.Text, null, ClipRectangleSeparators, out Rectangle rectangle))
			{
				content.ClipRectangle = rectangle;
			}
		}

		private void captureAreaCheckBox_CheckedChanged (object sender, EventArgs e)
		{
			// This handler toggles whether the text box is enabled, then refreshes the text colour
			// before StateChanged is raised.
			CheckCaptureAreaTextBox ();
			// CheckCaptureAreaText reads the text box's Enabled flag, so CheckCaptureAreaTextBox
			// must run first or the colour would reflect the old state.
			CheckCaptureAreaText ();
			RaiseStateChanged ();
		}

		private void CheckCaptureAreaTextBox ()
		{
			// An unticked check box disables the text box, so its text is neither shown in the
			// error colour nor checked by IsValid.
			this.captureAreaTextBox.Enabled = this.captureAreaCheckBox.Checked;
		}

		private void captureAreaTextBox_TextChanged (object sender, EventArgs e)
		{
			CheckCaptureAreaText ();
			// Each text change re-runs the parse for the colour and raises StateChanged.
			RaiseStateChanged ();
		}

		/// <inheritdoc />
		public override bool IsValid
		{
			get
			{
				if (this.captureAreaCheckBox.Checked)
				{
					// Only the parse result matters here; the parsed rectangle is discarded and
					// parsed again in Write.
					return ContentManager.Util.Forms.TryRectangleFromText (this.captureAreaTextBox.Text, null, ClipRectangleSeparators, out Rectangle rectangle);
				}
				else
				{
					// With clipping off, any text is accepted, even text that would not parse.
					return true;
				}
			}
		}

		private void CheckCaptureAreaText ()
		{
			// A disabled box is never shown in the error colour, matching IsValid, which ignores
			// the text when clipping is off.
			if (!this.captureAreaTextBox.Enabled)
			{
				this.captureAreaTextBox.ForeColor = Control.DefaultForeColor;
				return;
			}

			// Empty text keeps the default colour, although while the box is ticked IsValid still
			// depends on whether that text parses.
			if (String.IsNullOrEmpty (this.captureAreaTextBox.Text))
			{
				this.captureAreaTextBox.ForeColor = Control.DefaultForeColor;
				return;
			}

			if (ContentManager.Util.Forms.TryRectangleFromText (this.captureAreaTextBox.Text, null, ClipRectangleSeparators, out Rectangle rectangle))
			{
				this.captureAreaTextBox.ForeColor = Control.DefaultForeColor;
			}
			else
			{
				// Only enabled, non-empty text that fails to parse reaches this branch.
				this.captureAreaTextBox.ForeColor = UiUtil.ErrorTextColor;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent ()
		{
            this.scaleModeLabel = new System.Windows.Forms.Label();
            this.scaleModeComboBox = new ContentManager.UI.Forms.Controls.ImageScaleModeComboBox();
            this.captureAreaTextBox = new System.Windows.Forms.TextBox();
            this.captureAreaCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // scaleModelLabel
            // 
            this.scaleModeLabel.AutoSize = true;
            this.scaleModeLabel.Location = new System.Drawing.Point(3, 3);
            this.scaleModeLabel.Name = "scaleModelLabel";
            this.scaleModeLabel.Size = new System.Drawing.Size(66, 13);
            this.scaleModeLabel.TabIndex = 0;
            this.scaleModeLabel.Text = "&Scale mode:";
            // 
            // scaleModeComboBox
            // 
            this.scaleModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.scaleModeComboBox.FormattingEnabled = true;
            this.scaleModeComboBox.Location = new System.Drawing.Point(139, 0);
            this.scaleModeComboBox.Name = "scaleModeComboBox";
            this.scaleModeComboBox.Size = new System.Drawing.Size(236, 21);
            this.scaleModeComboBox.TabIndex = 1;
            // 
            // captureAreaTextBox
            // 
            this.captureAreaTextBox.Location = new System.Drawing.Point(139, 27);
            this.captureAreaTextBox.Name = "captureAreaTextBox";
            this.captureAreaTextBox.Size = new System.Drawing.Size(236, 20);
            this.captureAreaTextBox.TabIndex = 3;
            // Text changes here and check-state changes below are the two events wired in this
            // method, and both handlers end in RaiseStateChanged.
            this.captureAreaTextBox.TextChanged += new System.EventHandler(this.captureAreaTextBox_TextChanged);
            // 
            // captureAreaCheckBox
            // 
            this.captureAreaCheckBox.AutoSize = true;
            this.captureAreaCheckBox.Location = new System.Drawing.Point(6, 29);
            this.captureAreaCheckBox.Name = "captureAreaCheckBox";
            this.captureAreaCheckBox.Size = new System.Drawing.Size(93, 17);
            // TabIndex 2 places the check box before the text box (3) in tab order, so focus
            // reaches the toggle before the text it enables.
            this.captureAreaCheckBox.TabIndex = 2;
            this.captureAreaCheckBox.Text = "&Clip rectangle:";
            this.captureAreaCheckBox.UseVisualStyleBackColor = true;
            this.captureAreaCheckBox.CheckedChanged += new System.EventHandler(this.captureAreaCheckBox_CheckedChanged);
            // 
            // ImagePropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.captureAreaCheckBox);
            this.Controls.Add(this.captureAreaTextBox);
            this.Controls.Add(this.scaleModeComboBox);
            this.Controls.Add(this.scaleModeLabel);
            this.Name = "ImagePropertiesControl";
            this.Size = new System.Drawing.Size(378, 50);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label scaleModeLabel;
		private ContentManager.UI.Forms.Controls.ImageScaleModeComboBox scaleModeComboBox;
		private System.Windows.Forms.TextBox captureAreaTextBox;
		private System.Windows.Forms.CheckBox captureAreaCheckBox;

        /// <summary>
        /// The single comma used when formatting the rectangle in Read.
        /// </summary>
        private static readonly string ClipRectangleSeparator = ",";

		/// <summary>
		/// The parser takes an array of separators; building it from ClipRectangleSeparator keeps
		/// formatting and parsing on the same character.
		/// </summary>
		private static readonly string[] ClipRectangleSeparators = new [] { ClipRectangleSeparator };
    }
}
