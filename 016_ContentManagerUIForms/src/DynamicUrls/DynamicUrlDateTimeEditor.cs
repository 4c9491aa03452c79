/*
 * Edits a DynamicUrlDateTime as a format string plus an optional time offset. The format can be
 * typed or picked from a context menu, which the date-format decorator fills at construction and
 * resolves on click. The offset control is enabled only while its checkbox is ticked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.Forms.DynamicUrls
{
	/// <summary>
	/// User control for editing Dynamic URL DateTime settings.
	/// </summary>
	public class DynamicUrlDateTimeEditor : UserControl
	{
		private readonly DateFormatComboBoxDecorator _decorator = new();
		
		public DynamicUrlDateTimeEditor()
		{
			InitializeComponent();
			
			_decorator.Populate(formatContextMenu);
		}

		[Browsable(false),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DynamicUrlDateTime Value
		{
			// Builds a new object on each read. When the checkbox is cleared, the control's value
			// is ignored, so a 2-hour offset with the box unticked reads back as TimeSpan.Zero.
			get => new()
			       {
				       Format = formatTextBox.Text,
				       Offset = offsetCheckBox.Checked ? offsetControl.Value : TimeSpan.Zero
			       };

			set
			{
				formatTextBox.Text = value.Format;
				// A zero offset leaves the box unticked, which matches the getter's mapping back
				// to zero.
				offsetCheckBox.Checked = value.Offset != TimeSpan.Zero;
				offsetControl.Value = value.Offset;
				// CheckedChanged fires only on a real change, so this call keeps Enabled in step
				// even when Checked stays the same.
				CheckTimeSpanControl();
			}
		}

		private void FormatContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			formatTextBox.Text = _decorator.SelectedFormat(e.ClickedItem);
		}

		private void FormatButton_Click(object sender, EventArgs e)
		{
			// Opens the menu just below the button's bottom-left corner.
			formatContextMenu.Show(formatButton, new Point(0, formatButton.Height));
		}

		private void OffsetCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckTimeSpanControl();
		}

		private void CheckTimeSpanControl()
		{
			offsetControl.Enabled = offsetCheckBox.Checked;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		
		private IContainer components;
		private SimpleTimeSpanControl offsetControl;
		private CheckBox offsetCheckBox;
		private Label formatLabel;
		private TextBox formatTextBox;
		private Button formatButton;
		private ContextMenuStrip formatContextMenu;
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			offsetControl = new SimpleTimeSpanControl();
			offsetCheckBox = new CheckBox();
			formatLabel = new Label();
			formatTextBox = new TextBox();
			formatButton = new Button();
			formatContextMenu = new ContextMenuStrip(components);
			SuspendLayout();
			//
			// offsetControl
			//
			offsetControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			offsetControl.Location = new Point(49, 55);
			offsetControl.Margin = new Padding(4);
			offsetControl.Name = "offsetControl";
			offsetControl.Size = new Size(254, 32);
			offsetControl.TabIndex = 5;
			//
			// offsetCheckBox
			//
			offsetCheckBox.AutoSize = true;
			offsetCheckBox.Location = new Point(5, 31);
			offsetCheckBox.Name = "offsetCheckBox";
			offsetCheckBox.Size = new Size(128, 17);
			offsetCheckBox.TabIndex = 4;
			offsetCheckBox.Text = "&Offset current date by";
			offsetCheckBox.UseVisualStyleBackColor = true;
			offsetCheckBox.CheckedChanged += OffsetCheckBox_CheckedChanged;
			//
			// formatLabel
			//
			formatLabel.AutoSize = true;
			formatLabel.Location = new Point(2, 7);
			formatLabel.Margin = new Padding(2, 0, 2, 0);
			formatLabel.Name = "formatLabel";
			formatLabel.Size = new Size(42, 13);
			formatLabel.TabIndex = 0;
			formatLabel.Text = "&Format:";
			//
			// formatTextBox
			//
			formatTextBox.Location = new Point(49, 5);
			formatTextBox.Margin = new Padding(2);
			formatTextBox.Name = "formatTextBox";
			formatTextBox.Size = new Size(254, 20);
			formatTextBox.TabIndex = 1;
			//
			// formatButton
			//
			formatButton.Image = Properties.Resources.RightArrow;
			formatButton.Location = new Point(302, 5);
			formatButton.Margin = new Padding(2);
			formatButton.Name = "formatButton";
			formatButton.Size = new Size(18, 19);
			formatButton.TabIndex = 6;
			formatButton.UseVisualStyleBackColor = true;
			formatButton.Click += FormatButton_Click;
			//
			// formatContextMenu
			//
			formatContextMenu.Name = "formatContextMenu";
			formatContextMenu.ShowItemToolTips = false;
			formatContextMenu.Size = new Size(61, 4);
			formatContextMenu.ItemClicked += FormatContextMenu_ItemClicked;
			//
			// DynamicUrlDateTimeEditor
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(formatButton);
			Controls.Add(formatTextBox);
			Controls.Add(formatLabel);
			Controls.Add(offsetControl);
			Controls.Add(offsetCheckBox);
			Margin = new Padding(2);
			Name = "DynamicUrlDateTimeEditor";
			Size = new Size(325, 91);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
