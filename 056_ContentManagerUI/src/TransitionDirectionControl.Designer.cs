using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComboBox = System.Windows.Forms.ComboBox;

namespace ContentManager.UI;

public partial class TransitionDirectionControl : UserControl {
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private IContainer components = null;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing) {
		// Only the designer container is disposed here; the base call disposes the child combo
		// box.
		if (disposing && (components != null)) {
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Component Designer generated code

	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
		_directionComboBox = new ComboBox();
		SuspendLayout();
		// 
		// _directionComboBox
		// 
		_directionComboBox.Dock               = DockStyle.Fill;
		_directionComboBox.DropDownStyle      = ComboBoxStyle.DropDownList;
		_directionComboBox.FormattingEnabled  = true;
		_directionComboBox.Location           = new Point(0, 0);
		_directionComboBox.Margin             = new Padding(0);
		_directionComboBox.Name               = "_directionComboBox";
		_directionComboBox.Size               = new Size(175, 23);
		_directionComboBox.TabIndex           = 0;
		// 
		// TransitionDirectionControl
		// 
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode       = AutoScaleMode.Font;
		Controls.Add(_directionComboBox);
		Margin = new Padding(0);
		Name   = "TransitionDirectionControl";
		Size   = new Size(175, 24);
		ResumeLayout(false);
	}

	#endregion
	/// <summary>
	/// Docked to fill, so the combo box takes the size given to this control.
	/// </summary>
	private System.Windows.Forms.ComboBox _directionComboBox;
}
