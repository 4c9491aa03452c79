/*
 * Edits a TextContent entity: its literal text, a text URL, a markup flag and a background image
 * URL. Read copies these four values from the entity into the controls after the base class has
 * read it, and Write copies them back. The flag is stored only while its check box is both enabled
 * and ticked. The two URL editors are UrlBasedPropertiesControl instances, one limited to text
 * content and one to image content. Context is passed down to both, and IsReadOnly goes to every
 * direct child that is an EntityPropertiesControl.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.Forms;

namespace ContentManager.UI
{
	public class TextPropertiesControl : EntityPropertiesControl
	{
		#region Data Members

		internal UrlBasedPropertiesControl textUrlPropertiesControl;

		#endregion

		#region Constructors

		public TextPropertiesControl()
		{
			InitializeComponent();
			// These settings come after InitializeComponent because the URL controls are created
			// there.
			textUrlPropertiesControl.BrowseContentTypes = new Type[] { typeof(TextContent) };
			textUrlPropertiesControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(TextContent));

			backgroundUrlPropertiesControl.BrowseContentTypes = new Type[] { typeof(ImageContent) };
			backgroundUrlPropertiesControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));
		}

		#endregion

		#region Properties


		public override ZalvaTro.Download.Context.IPlayerContext Context
		{
			get { return base.Context; }
			set
			{
				base.Context = value;
				this.textUrlPropertiesControl.Context = Context;
				this.backgroundUrlPropertiesControl.Context = Context;
			}
		}

		#endregion

		#region Public Methods

		public override void Read(object value, IDataProviderHelper provider)
		{
			base.Read(value, provider);
			// The cast throws InvalidCastException for anything but a TextContent, so callers must
			// pass that type to both Read and Write.
			TextContent textContent = (TextContent)value;
			this.textTextBox.Text = textContent.Text;
			textUrlPropertiesControl.DynamicUrl = textContent.TextUrl;
			this.markupCheckBox.Checked = textContent.IsMarkup;
			backgroundUrlPropertiesControl.DynamicUrl = textContent.BackgroundUrl;
		}

		public override void Write(object value)
		{
			TextContent textContent = (TextContent)value;
			textContent.Text = this.textTextBox.Text;
			textContent.TextUrl = textUrlPropertiesControl.DynamicUrl;
			// Example: a ticked but disabled box stores false.
			textContent.IsMarkup = this.markupCheckBox.Enabled && this.markupCheckBox.Checked;
			textContent.BackgroundUrl = this.backgroundUrlPropertiesControl.DynamicUrl;
		}

		public override bool IsReadOnly
		{
			get
			{
				return base.IsReadOnly;
			}
			set
			{
				base.IsReadOnly = value;

				// Only direct children are checked; controls nested deeper are reached only if
				// their own parent passes the flag on.
				foreach (Control control in Controls)
				{
					EntityPropertiesControl propControl = control as EntityPropertiesControl;

					if (propControl != null)
					{
						propControl.IsReadOnly = value;
					}
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool IsValid
		{
			// Always reports valid, whatever the URL controls contain.
			get
			{
				return true;
			}
		}

		#endregion

		#region Event Handlers

		private void TextTextBox_TextChanged(object sender, EventArgs e)
		{
			// Each change to the text box raises StateChanged for listeners on this control.
			RaiseStateChanged();
		}

		private void TextTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// The sender is passed with as, so a sender that is not a TextBox arrives as null.
			UiUtil.TextBoxSelectAllText(sender as TextBox, e);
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
			this.label1 = new System.Windows.Forms.Label();
			this.textTextBox = new System.Windows.Forms.TextBox();
			this.markupCheckBox = new System.Windows.Forms.CheckBox();
			this.textUrlPropertiesControl = new ContentManager.UI.PropertyControls.UrlBasedPropertiesControl();
			this.backgroundUrlPropertiesControl = new ContentManager.UI.PropertyControls.UrlBasedPropertiesControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(31, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Text:";
			// 
			// textTextBox
			// 
			this.textTextBox.Location = new System.Drawing.Point(139, 0);
			this.textTextBox.Multiline = true;
			this.textTextBox.Name = "textTextBox";
			this.textTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textTextBox.Size = new System.Drawing.Size(233, 128);
			this.textTextBox.TabIndex = 1;
			this.textTextBox.TextChanged += new System.EventHandler(this.TextTextBox_TextChanged);
			this.textTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextTextBox_KeyDown);
			// 
			// markupCheckBox
			// 
			this.markupCheckBox.AutoSize = true;
			this.markupCheckBox.Location = new System.Drawing.Point(139, 163);
			this.markupCheckBox.Name = "markupCheckBox";
			this.markupCheckBox.Size = new System.Drawing.Size(110, 17);
			this.markupCheckBox.TabIndex = 4;
			this.markupCheckBox.Text = "&Has markup fields";
			this.markupCheckBox.UseVisualStyleBackColor = true;
			// 
			// textUrlPropertiesControl
			// 
			this.textUrlPropertiesControl.AutoSize = true;
			this.textUrlPropertiesControl.CanBeEmpty = true;
			this.textUrlPropertiesControl.CanClear = true;
			this.textUrlPropertiesControl.DynamicUrlDialogCaption = null;
			this.textUrlPropertiesControl.FileDialogFilter = "";
			this.textUrlPropertiesControl.IsReadOnly = false;
			this.textUrlPropertiesControl.Location = new System.Drawing.Point(0, 134);
			this.textUrlPropertiesControl.Name = "textUrlPropertiesControl";
			this.textUrlPropertiesControl.PropertyName = "TextUrl";
			this.textUrlPropertiesControl.Size = new System.Drawing.Size(382, 25);
			this.textUrlPropertiesControl.TabIndex = 3;
			this.textUrlPropertiesControl.TitleText = "Te&xt URL:";
			// 
			// backgroundUrlPropertiesControl
			// 
			this.backgroundUrlPropertiesControl.AutoSize = true;
			this.backgroundUrlPropertiesControl.CanBeEmpty = true;
			this.backgroundUrlPropertiesControl.CanBrowseContent = true;
			this.backgroundUrlPropertiesControl.CanClear = true;
			this.backgroundUrlPropertiesControl.DynamicUrlDialogCaption = "Select Background Image";
			this.backgroundUrlPropertiesControl.FileDialogFilter = "";
			this.backgroundUrlPropertiesControl.IsReadOnly = false;
			this.backgroundUrlPropertiesControl.Location = new System.Drawing.Point(0, 186);
			this.backgroundUrlPropertiesControl.Name = "backgroundUrlPropertiesControl";
			this.backgroundUrlPropertiesControl.PropertyName = "BackgroundUrl";
			this.backgroundUrlPropertiesControl.Size = new System.Drawing.Size(382, 25);
			this.backgroundUrlPropertiesControl.TabIndex = 6;
			this.backgroundUrlPropertiesControl.TitleText = "Backgr&ound URL:";
			// 
			// TextPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this.backgroundUrlPropertiesControl);
			this.Controls.Add(this.textUrlPropertiesControl);
			this.Controls.Add(this.markupCheckBox);
			this.Controls.Add(this.textTextBox);
			this.Controls.Add(this.label1);
			this.Name = "TextPropertiesControl";
			this.Size = new System.Drawing.Size(385, 214);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion


		#region Data Members

		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox textTextBox;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox markupCheckBox;
		private UrlBasedPropertiesControl backgroundUrlPropertiesControl;

		#endregion
	}
}
