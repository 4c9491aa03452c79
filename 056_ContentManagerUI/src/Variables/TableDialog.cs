/*
 * A modal form that wraps one TableControl with OK and Cancel buttons and an optional Add Column
 * bar, forwarding its properties straight to the control. A caller builds it with Translations,
 * then sets ColumnNames directly or through SetColumnNamesFromTable. Next it sets Value and the
 * permission flags, shows the form, and reads Value back. The bar is shown only while
 * CanAddColumns is true, kept in step through the control's CanAddColumnsChanged event.
 */
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.Variables
{
	public class TableDialog : Form
	{
		/// <summary>
		/// Chains to the private constructor so that InitializeComponent has created the control
		/// before Translations is passed to it.
		/// </summary>
		public TableDialog(Translations translations) : this()
		{
			Translations = translations;
		}

		private TableDialog()
		{
			InitializeComponent();

			// The handler is subscribed before the first check so later changes update the bar.
			// The explicit check is needed because the control's initial false raises no event.
			_tableControl.CanAddColumnsChanged += TableControl_CanAddColumnsChanged;

			CheckCanAddColumns();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Commits a value still being typed in a cell so that Value, read after the dialog
			// closes, includes it; this also happens on Cancel.
			_tableControl.CommitCurrentCell();
			base.OnFormClosing(e);
		}

		#region Properties

		public IEnumerable<string> ColumnNames
		{
			get { return _tableControl.ColumnNames; }
			set { _tableControl.ColumnNames = value; }
		}

		public Translations Translations
		{
			get { return _tableControl.Translations; }
			set { _tableControl.Translations = value; }
		}

		public void SetColumnNamesFromTable(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table)
		{
			// Must run before Value is set, since the control's Value setter only reads keys that
			// already have columns.
			ColumnNames = TableControl.ColumnNamesFromTable(table);
		}

		public List<IDictionary<string, string>> Value
		{
			get { return _tableControl.Value; }
			set { _tableControl.Value = value; }
		}

		public bool CanAddColumns
		{
			get { return _tableControl.CanAddColumns; }
			set { _tableControl.CanAddColumns = value; }
		}

		public bool CanDeleteColumns
		{
			get { return _tableControl.CanDeleteColumns; }
			set { _tableControl.CanDeleteColumns = value; }
		}

		public bool CanRenameColumns
		{
			get { return _tableControl.CanRenameColumns; }
			set { _tableControl.CanRenameColumns = value; }
		}

		public bool CanDeleteRows
		{
			get { return _tableControl.CanDeleteRows; }
			set { _tableControl.CanDeleteRows = value; }
		}

		#endregion

		private void _addColumnButton_Click(object sender, EventArgs e)
		{
			// Same prompt as the control's header menu; the new column is appended at the end, and
			// a null or empty answer adds nothing.
			string name = InputBox.Query("Add Column", "Name for new column:");
			if (!String.IsNullOrEmpty(name))
				_tableControl.AddColumn(name);
		}

		#region Event Handlers
		private void TableControl_CanAddColumnsChanged(object sender, EventArgs e)
		{
			CheckCanAddColumns();
		}
		#endregion

		#region Implementation

		private void CheckCanAddColumns()
		{
			_addColumnButton.Enabled = CanAddColumns;
			CheckButtonPanel();
		}

		private void CheckButtonPanel()
		{
			// The bar holds only the add-column button, so it is hidden whenever that button is
			// disabled.
			_buttonPanel.Visible = _addColumnButton.Enabled;
		}
		#endregion

		#region Fields

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Component Designer generated code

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

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private Button okButton;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private Button cancelButton;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private TableControl _tableControl;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.TableLayoutPanel _mainPanel;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.Panel _buttonPanel;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.Button _addColumnButton;

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this._mainPanel = new System.Windows.Forms.TableLayoutPanel();
			this._tableControl = new ContentManager.UI.Variables.TableControl();
			this._buttonPanel = new System.Windows.Forms.Panel();
			this._addColumnButton = new System.Windows.Forms.Button();
			this._mainPanel.SuspendLayout();
			this._buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(471, 347);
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
			this.cancelButton.Location = new System.Drawing.Point(552, 347);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// _mainPanel
			// 
			this._mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._mainPanel.ColumnCount = 1;
			this._mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._mainPanel.Controls.Add(this._tableControl, 0, 1);
			this._mainPanel.Controls.Add(this._buttonPanel, 0, 0);
			this._mainPanel.Location = new System.Drawing.Point(12, 12);
			this._mainPanel.Name = "_mainPanel";
			this._mainPanel.RowCount = 2;
			this._mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this._mainPanel.Size = new System.Drawing.Size(615, 329);
			this._mainPanel.TabIndex = 0;
			// 
			// _tableControl
			// 
			this._tableControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableControl.Location = new System.Drawing.Point(0, 29);
			this._tableControl.Margin = new System.Windows.Forms.Padding(0);
			this._tableControl.Name = "_tableControl";
			this._tableControl.Size = new System.Drawing.Size(615, 300);
			this._tableControl.TabIndex = 0;
			// 
			// _buttonPanel
			// 
			this._buttonPanel.Controls.Add(this._addColumnButton);
			this._buttonPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._buttonPanel.Location = new System.Drawing.Point(0, 0);
			this._buttonPanel.Margin = new System.Windows.Forms.Padding(0);
			this._buttonPanel.Name = "_buttonPanel";
			this._buttonPanel.Size = new System.Drawing.Size(615, 29);
			this._buttonPanel.TabIndex = 1;
			// 
			// _addColumnButton
			// 
			this._addColumnButton.Location = new System.Drawing.Point(0, 0);
			this._addColumnButton.Name = "_addColumnButton";
			this._addColumnButton.Size = new System.Drawing.Size(91, 23);
			this._addColumnButton.TabIndex = 3;
			this._addColumnButton.Text = "&Add Column...";
			this._addColumnButton.UseVisualStyleBackColor = true;
			this._addColumnButton.Click += new System.EventHandler(this._addColumnButton_Click);
			// 
			// TableDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(639, 382);
			this.Controls.Add(this._mainPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TableDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Values";
			this._mainPanel.ResumeLayout(false);
			this._buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
