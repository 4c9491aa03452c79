/*
 * Edits the settings of a separated-text (CSV) data format in a dialog with three drop-down lists,
 * a one-character text box and a check box. The constructor fills each list from a static
 * character table and picks a default. Read copies a CsvDataFormat into the controls, and Write
 * copies the controls back. Each list ends with one extra entry ("Other:" or "{none}") that the
 * code finds by its being last, so list positions before it line up with the table entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.DataFormats
{
	public class CsvDataFormatPropertiesDialog : DataFormatPropertiesPopulator
	{
		/// <summary>
		/// Starts with a header row, a comma separator, a double-quote qualifier and a double-quote
		/// escape. The closing call leaves the free-text box disabled, because index 0 (Comma) is
		/// not the last entry.
		/// </summary>
		public CsvDataFormatPropertiesDialog()
		{
			InitializeComponent();
			this.separatedHeaderRowCheckBox.Checked = true;

			this.PopulateSeparatorComboBox();
			this.PopulateQualifierComboBox();
			this.PopulateEscapeComboBox();
			this.CheckSeparatorComboBoxSubControls();
		}

		private void CheckSeparatorComboBoxSubControls()
		{
			this.otherSeparatorTextBox.Enabled = this.IsOtherSeparatorSelected;
		}

		/// <summary>
		/// Parallel to CommonSeparatorNames: the character at index i is the one named at index i.
		/// Read and Write rely on this to convert between list position and character.
		/// </summary>
		private static readonly List<char> CommonSeparators = new List<char> { ',', ';', '\t', ' ' };
		private static readonly List<string> CommonSeparatorNames = new List<string> { "Comma", "Semicolon", "Tab", "Space" };
		private void PopulateSeparatorComboBox()
		{
			this.separatorComboBox.BeginUpdate();
			this.separatorComboBox.Items.Clear();
			foreach (var separator in CommonSeparatorNames)
				this.separatorComboBox.Items.Add(separator);
			// Added after the four names, so it sits at index 4. That last position is what
			// IsOtherSeparatorSelected and SelectOtherSeparator test for.
			this.separatorComboBox.Items.Add("Other:");
			this.separatorComboBox.EndUpdate();
			this.separatorComboBox.SelectedIndex = 0;
		}

		private void SelectNoQualifier()
		{
			this.qualifierComboBox.SelectedIndex = this.qualifierComboBox.Items.Count - 1;
		}

		/// <summary>
		/// The combo holds these as boxed chars at the same indices, followed by "{none}" at index
		/// 2.
		/// </summary>
		private static readonly List<char> CommonQualifiers = new List<char> { '\'', '"' };
		private void PopulateQualifierComboBox()
		{
			this.qualifierComboBox.BeginUpdate();
			this.qualifierComboBox.Items.Clear();
			foreach (var qualifier in CommonQualifiers)
				this.qualifierComboBox.Items.Add(qualifier);
			this.qualifierComboBox.Items.Add("{none}");
			this.qualifierComboBox.EndUpdate();
			this.qualifierComboBox.SelectedItem = '"';
		}

		private void SelectNoEscape()
		{
			this.escapeComboBox.SelectedIndex = this.escapeComboBox.Items.Count - 1;
		}

		/// <summary>
		/// Escape list positions are 0 for '"', 1 for '\'', 2 for '\\', with "{none}" added at 3.
		/// </summary>
		private static readonly List<char> CommonEscapes = new List<char> { '"', '\'', '\\' };
		private void PopulateEscapeComboBox()
		{
			this.escapeComboBox.BeginUpdate();
			this.escapeComboBox.Items.Clear();
			foreach (var escape in CommonEscapes)
				this.escapeComboBox.Items.Add(escape);
			this.escapeComboBox.Items.Add("{none}");
			this.escapeComboBox.EndUpdate();
			this.escapeComboBox.SelectedItem = '"';
		}

		private void SelectOtherSeparator()
		{
			this.separatorComboBox.SelectedIndex = this.separatorComboBox.Items.Count - 1;
		}

		private bool IsOtherSeparatorSelected
		{
			get { return this.separatorComboBox.SelectedIndex == this.separatorComboBox.Items.Count - 1; }
		}

		/// <summary>
		/// The cast requires a CsvDataFormat. A known separator selects its position; for example,
		/// ';' selects index 1 and clears the text box. Any other character, such as '|', selects
		/// "Other:" and puts "|" in the text box.
		/// </summary>
		public override void Read(DataFormat df)
		{
			var csvDF = (CsvDataFormat)df;
			if (CommonSeparators.Contains(csvDF.Separator))
			{
				this.separatorComboBox.SelectedIndex = CommonSeparators.IndexOf(csvDF.Separator);
				this.otherSeparatorTextBox.Text = string.Empty;
			}
			else
			{
				this.SelectOtherSeparator();
				this.otherSeparatorTextBox.Text = csvDF.Separator.ToString();
			}

			if (csvDF.UseQualifier)
				this.qualifierComboBox.SelectedIndex = CommonQualifiers.IndexOf(csvDF.Qualifier);
			else
				this.SelectNoQualifier();

			if (csvDF.UseEscape)
				this.escapeComboBox.SelectedIndex = CommonEscapes.IndexOf(csvDF.Escape);
			else
				this.SelectNoEscape();

			this.separatedHeaderRowCheckBox.Checked = csvDF.HasHeaderRow;
		}

		/// <summary>
		/// Indices 0 to 3 take the matching common separator. "Other:" takes the first character of
		/// the text box and leaves the separator unchanged when the box is empty. For the qualifier
		/// and escape, a table position sets the character and turns its flag on, "{none}" turns
		/// only the flag off, and no selection (-1) leaves both untouched.
		/// </summary>
		public override void Write(DataFormat df)
		{
			var csvDF = (CsvDataFormat)df;
			if (this.separatorComboBox.SelectedIndex < CommonSeparators.Count)
				csvDF.Separator = CommonSeparators[this.separatorComboBox.SelectedIndex];
			else if (this.otherSeparatorTextBox.Text.Length > 0)
				csvDF.Separator = this.otherSeparatorTextBox.Text[0];

			if (this.qualifierComboBox.SelectedIndex >= 0 && this.qualifierComboBox.SelectedIndex < CommonQualifiers.Count)
			{
				csvDF.Qualifier = CommonQualifiers[this.qualifierComboBox.SelectedIndex];
				csvDF.UseQualifier = true;
			}
			else if (this.qualifierComboBox.SelectedIndex >= 0)
				csvDF.UseQualifier = false;

			if (this.escapeComboBox.SelectedIndex >= 0 && this.escapeComboBox.SelectedIndex < CommonEscapes.Count)
			{
				csvDF.Escape = CommonEscapes[this.escapeComboBox.SelectedIndex];
				csvDF.UseEscape = true;
			}
			else if (this.escapeComboBox.SelectedIndex >= 0)
				csvDF.UseEscape = false;

			csvDF.HasHeaderRow = this.separatedHeaderRowCheckBox.Checked;
		}

		private void SeparatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.CheckSeparatorComboBoxSubControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

		#region Private Members

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private ComboBox escapeComboBox;
		private Label escapeLabel;
		private CheckBox separatedHeaderRowCheckBox;
		private TextBox otherSeparatorTextBox;
		private ComboBox qualifierComboBox;
		private Label qualifierLabel;
		private ComboBox separatorComboBox;
		private Label separatorLabel;

		/// <summary>
		/// Wires SeparatorComboBox_SelectedIndexChanged, so it must run before the lists are
		/// filled. It limits the separator text box to one character and gives OK and Cancel their
		/// DialogResult values.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(CsvDataFormatPropertiesDialog));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.escapeComboBox = new System.Windows.Forms.ComboBox();
			this.escapeLabel = new System.Windows.Forms.Label();
			this.separatedHeaderRowCheckBox = new System.Windows.Forms.CheckBox();
			this.otherSeparatorTextBox = new System.Windows.Forms.TextBox();
			this.qualifierComboBox = new System.Windows.Forms.ComboBox();
			this.qualifierLabel = new System.Windows.Forms.Label();
			this.separatorComboBox = new System.Windows.Forms.ComboBox();
			this.separatorLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.escapeComboBox);
			this.groupBox1.Controls.Add(this.escapeLabel);
			this.groupBox1.Controls.Add(this.separatedHeaderRowCheckBox);
			this.groupBox1.Controls.Add(this.otherSeparatorTextBox);
			this.groupBox1.Controls.Add(this.qualifierComboBox);
			this.groupBox1.Controls.Add(this.qualifierLabel);
			this.groupBox1.Controls.Add(this.separatorComboBox);
			this.groupBox1.Controls.Add(this.separatorLabel);
			this.groupBox1.Location = new System.Drawing.Point(12, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(243, 125);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// escapeComboBox
			// 
			this.escapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.escapeComboBox.FormattingEnabled = true;
			this.escapeComboBox.Location = new System.Drawing.Point(67, 67);
			this.escapeComboBox.Name = "escapeComboBox";
			this.escapeComboBox.Size = new System.Drawing.Size(69, 21);
			this.escapeComboBox.TabIndex = 85;
			// 
			// escapeLabel
			// 
			this.escapeLabel.AutoSize = true;
			this.escapeLabel.Location = new System.Drawing.Point(5, 70);
			this.escapeLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.escapeLabel.Name = "escapeLabel";
			this.escapeLabel.Size = new System.Drawing.Size(46, 13);
			this.escapeLabel.TabIndex = 84;
			this.escapeLabel.Text = "&Escape:";
			// 
			// separatedHeaderRowCheckBox
			// 
			this.separatedHeaderRowCheckBox.AutoSize = true;
			this.separatedHeaderRowCheckBox.Location = new System.Drawing.Point(8, 94);
			this.separatedHeaderRowCheckBox.Name = "separatedHeaderRowCheckBox";
			this.separatedHeaderRowCheckBox.Size = new System.Drawing.Size(131, 17);
			this.separatedHeaderRowCheckBox.TabIndex = 86;
			this.separatedHeaderRowCheckBox.Text = "&First row is header row";
			this.separatedHeaderRowCheckBox.UseVisualStyleBackColor = true;
			// 
			// otherSeparatorTextBox
			// 
			this.otherSeparatorTextBox.Location = new System.Drawing.Point(142, 13);
			this.otherSeparatorTextBox.MaxLength = 1;
			this.otherSeparatorTextBox.Name = "otherSeparatorTextBox";
			this.otherSeparatorTextBox.Size = new System.Drawing.Size(37, 20);
			this.otherSeparatorTextBox.TabIndex = 81;
			// 
			// qualifierComboBox
			// 
			this.qualifierComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.qualifierComboBox.FormattingEnabled = true;
			this.qualifierComboBox.Location = new System.Drawing.Point(67, 40);
			this.qualifierComboBox.Name = "qualifierComboBox";
			this.qualifierComboBox.Size = new System.Drawing.Size(69, 21);
			this.qualifierComboBox.TabIndex = 83;
			// 
			// qualifierLabel
			// 
			this.qualifierLabel.AutoSize = true;
			this.qualifierLabel.Location = new System.Drawing.Point(5, 43);
			this.qualifierLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.qualifierLabel.Name = "qualifierLabel";
			this.qualifierLabel.Size = new System.Drawing.Size(48, 13);
			this.qualifierLabel.TabIndex = 82;
			this.qualifierLabel.Text = "&Qualifier:";
			// 
			// separatorComboBox
			// 
			this.separatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.separatorComboBox.FormattingEnabled = true;
			this.separatorComboBox.Location = new System.Drawing.Point(67, 13);
			this.separatorComboBox.Name = "separatorComboBox";
			this.separatorComboBox.Size = new System.Drawing.Size(71, 21);
			this.separatorComboBox.TabIndex = 80;
			this.separatorComboBox.SelectedIndexChanged += new System.EventHandler(this.SeparatorComboBox_SelectedIndexChanged);
			// 
			// separatorLabel
			// 
			this.separatorLabel.AutoSize = true;
			this.separatorLabel.Location = new System.Drawing.Point(5, 16);
			this.separatorLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.separatorLabel.Name = "separatorLabel";
			this.separatorLabel.Size = new System.Drawing.Size(56, 13);
			this.separatorLabel.TabIndex = 79;
			this.separatorLabel.Text = "&Separator:";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(99, 144);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(180, 144);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// CsvDataFormatPropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(267, 179);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
			this.Name = "CsvDataFormatPropertiesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Separated Text Properties";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
