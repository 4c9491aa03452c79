/*
 * Shows a text format as read-only text beside a "..." button that edits it in a TextFormatDialog.
 * Clicking the button seeds the dialog with the current format and three size behaviors. Only an
 * OK result stores the dialog's format through the TextFormat property, which refreshes the text
 * box, and then raises Changed. Context is only stored here and handed to the dialog's settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ContentManager.UI.LiveData;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Wpf;
using ContentManager.UI.Properties;

namespace ContentManager.UI
{
	public class TextFormatControl : UserControl
	{
		#region Data Members

		private IPlayerContext _context;
		/// <summary>
		/// This default holds until a caller sets TextFormat, but the text box stays empty until
		/// that setter runs, because only the setter calls CheckTextFormat.
		/// </summary>
		private TextFormat _textFormat = new TextFormat("Arial", 12f, FontStyle.Bold, System.Drawing.Color.White, ContentAlignment.MiddleLeft);

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button textFormatButton;
		private System.Windows.Forms.TextBox textFormatTextBox;

		#endregion

		#region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IPlayerContext Context
		{
			get { return _context; }
			set { _context = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TextFormat TextFormat
		{
			get { return _textFormat; }
			set
			{
				_textFormat = value;
				CheckTextFormat();
			}
		}


		#endregion

		#region Events

		/// <summary>
		/// Raised when a format is chosen in the dialog and confirmed with OK.
		/// </summary>
		public event EventHandler Changed;
		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed != null)
				Changed(this, e);
		}

		#endregion


		#region Constructor

		public TextFormatControl()
		{
			InitializeComponent();

			textFormatButton.Click += new EventHandler(textFormatButton_Click);
		}

		#endregion

		#region Private Methods

		private void CheckTextFormat()
		{
			textFormatTextBox.Text = _textFormat == null ? "<none>" : _textFormat.ToString();
		}

		#endregion

		#region Events

		private void textFormatButton_Click(object sender, EventArgs e)
		{
			// The using block disposes the dialog after it closes; a fresh UserSettings and
			// ListBehaviorControlFactory are built on each click.
			using (Forms.TextFormatDialog dlg = new Forms.TextFormatDialog(new UISettings(Context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory()), new DialogFactory()) { AvailableSizeBehaviors = new[] { TextSizeBehavior.AutoFit, TextSizeBehavior.ShrinkToFit, TextSizeBehavior.UseMaxSize }, TextFormat = this.TextFormat })
			{
				var result = dlg.ShowDialog();
				if (result == DialogResult.OK)
				{
					// Assigning through the property updates the text box before Changed is
					// raised, so handlers see the new value in both places.
					this.TextFormat = dlg.TextFormat;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textFormatButton = new System.Windows.Forms.Button();
			this.textFormatTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textFormatButton
			// 
			this.textFormatButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.textFormatButton.Location = new System.Drawing.Point(185, 0);
			this.textFormatButton.Name = "textFormatButton";
			this.textFormatButton.Size = new System.Drawing.Size(27, 20);
			this.textFormatButton.TabIndex = 67;
			this.textFormatButton.Text = "...";
			this.textFormatButton.UseVisualStyleBackColor = true;
			// 
			// textFormatTextBox
			// 
			this.textFormatTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textFormatTextBox.Location = new System.Drawing.Point(0, 0);
			this.textFormatTextBox.Margin = new System.Windows.Forms.Padding(0);
			this.textFormatTextBox.Name = "textFormatTextBox";
			this.textFormatTextBox.ReadOnly = true;
			this.textFormatTextBox.Size = new System.Drawing.Size(184, 20);
			this.textFormatTextBox.TabIndex = 66;
			// 
			// TextFormatControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textFormatButton);
			this.Controls.Add(this.textFormatTextBox);
			this.Name = "TextFormatControl";
			this.Size = new System.Drawing.Size(212, 26);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
