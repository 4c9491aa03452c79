/*
 * Shows a format template editor's regions as a list in a tool window and keeps that list in step
 * with the editor. The constructor subscribes to the editor's region-list and selection events: a
 * list change rebuilds the list, and a selection change re-marks the selected row. List selection,
 * double-clicks, right-clicks and the three buttons are passed back to the editor as calls.
 * Dispose removes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ContentManager;
using ContentManager.UI.Templates;

namespace ContentManager.UI.Templates
{
	public class TemplateEditorRegionListForm : Form
	{
		#region Constructors

		/// <summary>
		/// This is null only through the parameterless constructor, and then no events are hooked
		/// and the list stays empty.
		/// </summary>
		private readonly FormatTemplateEditor _editor;

		private TemplateEditorRegionListForm()
			: this(null)
		{
		}

		public TemplateEditorRegionListForm(FormatTemplateEditor editor)
		{
			InitializeComponent();

			_editor = editor;

			Owner = editor?.Owner;

			if (_editor != null)
			{
				_editor.RegionListChanged += Editor_RegionListChanged;
				_editor.SelectedRegionChanged += Editor_SelectedRegionChanged;

				UpdateRegionList();
			}
		}

		#endregion

		#region Event Handlers

		private void Editor_SelectedRegionChanged(object sender, EventArgs e)
		{
			UpdateSelectedRegion();
		}

		private void Editor_RegionListChanged(object sender, EventArgs e)
		{
			UpdateRegionList();
		}

		#endregion

		#region Overridden Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			// Unhooking here stops the editor from keeping a reference to this form and calling
			// its handlers after disposal.
			if (disposing && _editor != null)
			{
				_editor.RegionListChanged -= Editor_RegionListChanged;
				_editor.SelectedRegionChanged -= Editor_SelectedRegionChanged;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// This list runs parallel to the list box items: entry i is the region editor whose name
		/// is shown in row i, and the index-based handlers use it to map a row to its editor.
		/// </summary>
		private readonly List<FormatTemplateRegionEditor> _regionEditors = new List<FormatTemplateRegionEditor>();

		private void UpdateRegionList()
		{
			_regionListBox.BeginUpdate();

			_regionEditors.Clear();

			_regionListBox.Items.Clear();

			// The loop walks backwards, so the rows show the editor's regions in reverse order.
			// With editors A, B, C the rows read C, B, A, and row 0 maps to C.
			for (var i = _editor.RegionEditors.Count - 1; i >= 0; i--)
			{
				var editor = _editor.RegionEditors[i];

				_regionListBox.Items.Add(editor.Region.Name);
				_regionEditors.Add(editor);
			}

			_regionListBox.EndUpdate();

			UpdateSelectedRegion();
		}

		private void UpdateSelectedRegion()
		{
			if (_editor.SelectedRegionEditor != null)
			{
				_regionListBox.SelectedIndex = _regionEditors.IndexOf(_editor.SelectedRegionEditor);
				// Writing the name back into the row shows a renamed region's new name without
				// rebuilding the whole list.
				_regionListBox.Items[_regionListBox.SelectedIndex] = _editor.SelectedRegionEditor.Region.Name;

				_propertiesButton.Enabled = true;
			}
			else
			{
				// Setting -1 clears the selection, and the properties button is disabled because
				// no region is selected.
				_regionListBox.SelectedIndex = -1;

				_propertiesButton.Enabled = false;
			}
		}

		private void MoveUpButton_Click(object sender, EventArgs e)
		{
			_editor.MoveRegionUp(_editor.SelectedRegionEditor);
		}

		private void MoveDownButton_Click(object sender, EventArgs e)
		{
			_editor.MoveRegionDown(_editor.SelectedRegionEditor);
		}

		private void PropertiesButton_Click(object sender, EventArgs e)
		{
			// The button location is in form client coordinates, so PointToScreen places the menu
			// at the button's top-left corner.
			_editor.ShowRegionPropertiesMenu(_editor.SelectedRegionEditor, PointToScreen(_propertiesButton.Location));
		}

		private void RegionListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An index of -1 means no row is selected, so nothing is passed to the editor.
			if (_regionListBox.SelectedIndex >= 0)
			{
				var editor = _regionEditors[_regionListBox.SelectedIndex];

				_editor.SelectRegionEditor(editor);
			}
		}

		private void RegionListBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (_regionListBox.SelectedIndex >= 0)
			{
				var editor = _regionEditors[_regionListBox.SelectedIndex];

				_editor.EditRegionProperties(editor);
			}
		}

		private void RegionListBox_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// The list box sits at (0, 0) in the form, so its mouse coordinates convert
				// correctly through the form's PointToScreen.
				_editor.ShowRegionPropertiesMenu(_editor.SelectedRegionEditor, PointToScreen(e.Location));
			}
		}
		#endregion

		#region Windows Form Designer generated code

		private IContainer components;
		private ListBox _regionListBox;
		private Button _moveUpButton;
		private Button _moveDownButton;
		private Button _propertiesButton;

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TemplateEditorRegionListForm));
			_regionListBox = new ListBox();
			_moveUpButton = new Button();
			_moveDownButton = new Button();
			_propertiesButton = new Button();
			SuspendLayout();
			// 
			// _regionListBox
			// 
			_regionListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_regionListBox.BorderStyle = BorderStyle.None;
			_regionListBox.FormattingEnabled = true;
			_regionListBox.Location = new Point(0, 0);
			_regionListBox.Margin = new Padding(0);
			_regionListBox.Name = "_regionListBox";
			_regionListBox.Size = new Size(248, 299);
			_regionListBox.TabIndex = 0;
			_regionListBox.SelectedIndexChanged += RegionListBox_SelectedIndexChanged;
			_regionListBox.MouseDoubleClick += RegionListBox_MouseDoubleClick;
			_regionListBox.MouseUp += RegionListBox_MouseUp;
			// 
			// _moveUpButton
			// 
			_moveUpButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_moveUpButton.FlatStyle = FlatStyle.Popup;
			_moveUpButton.Image = ContentManager.UI.Properties.Resources.MoveUp;
			_moveUpButton.Location = new Point(4, 305);
			_moveUpButton.Margin = new Padding(0, 3, 0, 3);
			_moveUpButton.Name = "_moveUpButton";
			_moveUpButton.Size = new Size(23, 23);
			_moveUpButton.TabIndex = 1;
			_moveUpButton.UseVisualStyleBackColor = true;
			_moveUpButton.Click += MoveUpButton_Click;
			// 
			// _moveDownButton
			// 
			_moveDownButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_moveDownButton.FlatStyle = FlatStyle.Popup;
			_moveDownButton.Image = ContentManager.UI.Properties.Resources.MoveDown;
			_moveDownButton.Location = new Point(27, 305);
			_moveDownButton.Margin = new Padding(0, 3, 0, 3);
			_moveDownButton.Name = "_moveDownButton";
			_moveDownButton.Size = new Size(23, 23);
			_moveDownButton.TabIndex = 2;
			_moveDownButton.UseVisualStyleBackColor = true;
			_moveDownButton.Click += MoveDownButton_Click;
			// 
			// _propertiesButton
			// 
			_propertiesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_propertiesButton.FlatStyle = FlatStyle.Popup;
			_propertiesButton.Image = ContentManager.UI.Properties.Resources.Properties;
			_propertiesButton.Location = new Point(50, 305);
			_propertiesButton.Margin = new Padding(0, 3, 0, 3);
			_propertiesButton.Name = "_propertiesButton";
			_propertiesButton.Size = new Size(23, 23);
			_propertiesButton.TabIndex = 3;
			_propertiesButton.UseVisualStyleBackColor = true;
			_propertiesButton.Click += PropertiesButton_Click;
			// 
			// TemplateEditorRegionListForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(248, 332);
			Controls.Add(_propertiesButton);
			Controls.Add(_moveDownButton);
			Controls.Add(_moveUpButton);
			Controls.Add(_regionListBox);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "TemplateEditorRegionListForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "Region List";
			ResumeLayout(false);
		}

		#endregion
	}
}
