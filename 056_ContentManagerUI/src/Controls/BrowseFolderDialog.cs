/*
 * Modal form pairing a description label with an editable path; its folder button opens a folder
 * browser seeded with the current path.
 */
using System;
using System.Windows.Forms;

namespace ContentManager.UI.Controls;

public partial class BrowseFolderDialog : Form
{
	public BrowseFolderDialog()
	{
		this.InitializeComponent();
	}

	public string DescriptionLabel
	{
		get => this._descriptionLabel.Text;
		set => this._descriptionLabel.Text = value;
	}

	public string Directory
	{
		get => this._pathTextBox.Text;
		set => this._pathTextBox.Text = value;
	}

	#region Event handlers

	private void _folderButton_Click(object sender, EventArgs e)
	{
		// The path is replaced only when the helper returns true, so cancelling the browser keeps
		// whatever was typed.
		if ( Forms.DialogHelper.ShowFolderBrowserDialog(
			this.DescriptionLabel,
			showNewFolderButton: true,
			this.Directory,
			owner: this,
			out string selectedPath
		) )
		{
			this.Directory = selectedPath;
		}
	}

	#endregion Event handlers
}
