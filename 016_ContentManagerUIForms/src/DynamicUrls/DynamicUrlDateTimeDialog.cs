/*
 * Hosts a DynamicUrlDateTimeEditor in a fixed-size dialog. The OK and Cancel buttons close it
 * through their DialogResult values. Callers set Value before showing the dialog and read it back
 * after OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.DynamicUrls
{
	/// <summary>
	/// Dialog that displays the DynamicUrlDateTimeEditor.
	/// </summary>
	public class DynamicUrlDateTimeDialog : Form
	{
		public DynamicUrlDateTimeDialog()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Reads and writes pass straight through to the embedded editor, so the dialog keeps no
		/// copy of its own.
		/// </summary>
		public DynamicUrlDateTime Value
		{
			get => dateTimeEditor.Value;
			set => dateTimeEditor.Value = value;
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
		private GroupBox groupBox1;
		private Button okButton;
		private Button cancelButton;
		private DynamicUrlDateTimeEditor dateTimeEditor;
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			groupBox1 = new GroupBox();
			dateTimeEditor = new DynamicUrlDateTimeEditor();
			okButton = new Button();
			cancelButton = new Button();
			groupBox1.SuspendLayout();
			SuspendLayout();
			//
			// groupBox1
			//
			groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			groupBox1.Controls.Add(dateTimeEditor);
			groupBox1.Location = new Point(14, 15);
			groupBox1.Margin = new Padding(4, 3, 4, 3);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(4, 3, 4, 3);
			groupBox1.Size = new Size(397, 144);
			groupBox1.TabIndex = 0;
			groupBox1.TabStop = false;
			//
			// dateTimeEditor
			//
			dateTimeEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dateTimeEditor.Location = new Point(6, 21);
			dateTimeEditor.Margin = new Padding(2);
			dateTimeEditor.Name = "dateTimeEditor";
			dateTimeEditor.Size = new Size(385, 105);
			dateTimeEditor.TabIndex = 0;
			//
			// okButton
			//
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(229, 165);
			okButton.Margin = new Padding(4, 3, 4, 3);
			okButton.Name = "okButton";
			okButton.Size = new Size(88, 27);
			okButton.TabIndex = 1;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			//
			// cancelButton
			//
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(323, 165);
			cancelButton.Margin = new Padding(4, 3, 4, 3);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(88, 27);
			cancelButton.TabIndex = 2;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			//
			// DynamicUrlDateTimeDialog
			//
			AutoScaleDimensions = new SizeF(7F, 15F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(425, 205);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(groupBox1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = Properties.Resources.ContentManagerClient;
			Margin = new Padding(4, 3, 4, 3);
			Name = "DynamicUrlDateTimeDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Date/Time Properties";
			groupBox1.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion
	}
}
