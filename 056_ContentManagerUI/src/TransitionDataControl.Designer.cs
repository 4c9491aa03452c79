using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI;

public partial class TransitionDataControl : UserControl {
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private IContainer components = null;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing) {
		// Components held in the container are disposed only on an explicit Dispose, not from a
		// finalizer.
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
		_transitionTypeLabel   = new Label();
		_transitionTypeComboBox = new ComboBox();
		_attributesGroupBox = new GroupBox();
		_decelerationUpDown = new NumericUpDown();
		_decelerationLabel  = new Label();
		_accelerationUpDown = new NumericUpDown();
		_accelerationLabel  = new Label();
		_isClippedCheckBox = new CheckBox();
		_directionControl  = new TransitionDirectionControl();
		_durationLabel     = new Label();
		_directionLabel    = new Label();
		_durationUpDown         = new NumericUpDown();
		_durationSecondsLabel = new Label();
		_attributesGroupBox.SuspendLayout();
		((ISupportInitialize) _decelerationUpDown).BeginInit();
		((ISupportInitialize) _accelerationUpDown).BeginInit();
		((ISupportInitialize) _durationUpDown).BeginInit();
		SuspendLayout();
		// 
		// _transitionTypeLabel
		// 
		_transitionTypeLabel.AutoSize = true;
		_transitionTypeLabel.Location = new Point(0, 4);
		_transitionTypeLabel.Margin   = new Padding(0);
		_transitionTypeLabel.Name     = "_transitionTypeLabel";
		_transitionTypeLabel.Size     = new Size(106, 17);
		_transitionTypeLabel.TabIndex = 0;
		_transitionTypeLabel.Text     = "&Transition type:";
		// 
		// _transitionTypeComboBox
		// 
		_transitionTypeComboBox.Anchor        = AnchorStyles.Top                   | AnchorStyles.Left | AnchorStyles.Right;
		_transitionTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		_transitionTypeComboBox.FormattingEnabled = true;
		_transitionTypeComboBox.Location          = new Point(113, 0);
		_transitionTypeComboBox.Margin            = new Padding(4, 0, 0, 0);
		_transitionTypeComboBox.Name              = "_transitionTypeComboBox";
		_transitionTypeComboBox.Size              = new Size(499, 24);
		_transitionTypeComboBox.TabIndex          = 1;
		_transitionTypeComboBox.SelectedIndexChanged += _transitionTypeComboBox_SelectedIndexChanged;
		// 
		// _attributesGroupBox
		// 
		_attributesGroupBox.Controls.Add(_decelerationUpDown);
		_attributesGroupBox.Controls.Add(_decelerationLabel);
		_attributesGroupBox.Controls.Add(_accelerationUpDown);
		_attributesGroupBox.Controls.Add(_accelerationLabel);
		_attributesGroupBox.Controls.Add(_isClippedCheckBox);
		_attributesGroupBox.Controls.Add(_directionControl);
		_attributesGroupBox.Controls.Add(_durationLabel);
		_attributesGroupBox.Controls.Add(_directionLabel);
		_attributesGroupBox.Controls.Add(_durationUpDown);
		_attributesGroupBox.Controls.Add(_durationSecondsLabel);
		_attributesGroupBox.Location = new Point(0, 37);
		_attributesGroupBox.Margin   = new Padding(0, 4, 0, 0);
		_attributesGroupBox.Name     = "_attributesGroupBox";
		_attributesGroupBox.Padding  = new Padding(4, 4, 4, 4);
		_attributesGroupBox.Size     = new Size(613, 110);
		_attributesGroupBox.TabIndex = 2;
		_attributesGroupBox.TabStop  = false;
		_attributesGroupBox.Text     = "Attributes";
		// 
		// _decelerationUpDown
		// 
		_decelerationUpDown.Location = new Point(333, 54);
		_decelerationUpDown.Margin   = new Padding(4);
		_decelerationUpDown.Name     = "_decelerationUpDown";
		_decelerationUpDown.Size     = new Size(73, 22);
		_decelerationUpDown.TabIndex = 8;
		_decelerationUpDown.ValueChanged += _decelerationUpDown_ValueChanged;
		// 
		// _decelerationLabel
		// 
		_decelerationLabel.AutoSize = true;
		_decelerationLabel.Location = new Point(232, 57);
		_decelerationLabel.Margin   = new Padding(4, 0, 4, 0);
		_decelerationLabel.Name     = "_decelerationLabel";
		_decelerationLabel.Size     = new Size(92, 17);
		_decelerationLabel.TabIndex = 7;
		_decelerationLabel.Text     = "&Deceleration:";
		// 
		// _accelerationUpDown
		// 
		_accelerationUpDown.Location = new Point(333, 23);
		_accelerationUpDown.Margin   = new Padding(4);
		_accelerationUpDown.Name     = "_accelerationUpDown";
		_accelerationUpDown.Size     = new Size(73, 22);
		_accelerationUpDown.TabIndex = 6;
		_accelerationUpDown.ValueChanged += _accelerationUpDown_ValueChanged;
		// 
		// _accelerationLabel
		// 
		_accelerationLabel.AutoSize = true;
		_accelerationLabel.Location = new Point(232, 26);
		_accelerationLabel.Margin   = new Padding(4, 0, 4, 0);
		_accelerationLabel.Name     = "_accelerationLabel";
		_accelerationLabel.Size     = new Size(90, 17);
		_accelerationLabel.TabIndex = 5;
		_accelerationLabel.Text     = "&Acceleration:";
		// 
		// _isClippedCheckBox
		// 
		_isClippedCheckBox.AutoSize    = true;
		_isClippedCheckBox.Checked     = true;
		_isClippedCheckBox.CheckState  = CheckState.Checked;
		_isClippedCheckBox.Location    = new Point(12, 81);
		_isClippedCheckBox.Margin      = new Padding(4);
		_isClippedCheckBox.Name        = "_isClippedCheckBox";
		_isClippedCheckBox.Size        = new Size(143, 21);
		_isClippedCheckBox.TabIndex    = 4;
		_isClippedCheckBox.Text        = "&Within region only";
		_isClippedCheckBox.UseVisualStyleBackColor = true;
		// 
		// _directionControl
		// 
		_directionControl.Location = new Point(83, 52);
		_directionControl.Margin   = new Padding(0);
		_directionControl.Name             = "_directionControl";
		_directionControl.Size             = new Size(119, 26);
		_directionControl.TabIndex         = 4;
		// 
		// _durationLabel
		// 
		_durationLabel.AutoSize = true;
		_durationLabel.Location = new Point(8, 26);
		_durationLabel.Margin   = new Padding(4, 0, 4, 0);
		_durationLabel.Name     = "_durationLabel";
		_durationLabel.Size     = new Size(66, 17);
		_durationLabel.TabIndex = 0;
		_durationLabel.Text     = "&Duration:";
		// 
		// _directionLabel
		// 
		_directionLabel.AutoSize = true;
		_directionLabel.Location = new Point(8, 57);
		_directionLabel.Margin   = new Padding(4, 0, 4, 0);
		_directionLabel.Name     = "_directionLabel";
		_directionLabel.Size     = new Size(68, 17);
		_directionLabel.TabIndex = 3;
		_directionLabel.Text     = "Di&rection:";
		// 
		// _durationUpDown
		// 
		_durationUpDown.DecimalPlaces = 1;
		_durationUpDown.Location      = new Point(83, 23);
		_durationUpDown.Margin        = new Padding(4);
		_durationUpDown.Name          = "_durationUpDown";
		_durationUpDown.Size          = new Size(59, 22);
		_durationUpDown.TabIndex      = 1;
		_durationUpDown.TextAlign     = HorizontalAlignment.Right;
		_durationUpDown.Value         = new decimal(new int[] { 1, 0, 0, 0 });
		// 
		// _durationSecondsLabel
		// 
		_durationSecondsLabel.AutoSize = true;
		_durationSecondsLabel.Location = new Point(149, 26);
		_durationSecondsLabel.Margin   = new Padding(4, 0, 4, 0);
		_durationSecondsLabel.Name     = "_durationSecondsLabel";
		_durationSecondsLabel.Size     = new Size(61, 17);
		_durationSecondsLabel.TabIndex = 2;
		_durationSecondsLabel.Text     = "seconds";
		// 
		// TransitionDataControl
		// 
		AutoScaleDimensions = new SizeF(8F, 16F);
		AutoScaleMode       = AutoScaleMode.Font;
		Controls.Add(_attributesGroupBox);
		Controls.Add(_transitionTypeComboBox);
		Controls.Add(_transitionTypeLabel);
		Margin = new Padding(4);
		Name   = "TransitionDataControl";
		Size   = new Size(613, 146);
		_attributesGroupBox.ResumeLayout(false);
		_attributesGroupBox.PerformLayout();
		((ISupportInitialize) _decelerationUpDown).EndInit();
		((ISupportInitialize) _accelerationUpDown).EndInit();
		((ISupportInitialize) _durationUpDown).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// No Minimum or Maximum is set, so the NumericUpDown default range of 0 to 100 applies, which
	/// matches the percent scale.
	/// </summary>
	private NumericUpDown _decelerationUpDown;
	private Label         _decelerationLabel;
	private NumericUpDown _accelerationUpDown;
	private Label         _accelerationLabel;
	private CheckBox      _isClippedCheckBox;

	private TransitionDirectionControl _directionControl;
	private Label                      _durationLabel;
	private Label                      _directionLabel;
	private GroupBox                   _attributesGroupBox;
	/// <summary>
	/// Holds seconds to one decimal place and starts at 1; the default maximum of 100 bounds the
	/// duration.
	/// </summary>
	private NumericUpDown              _durationUpDown;
	private Label                      _durationSecondsLabel;
	/// <summary>
	/// Items are TransitionMetadata objects, which the Data getter casts SelectedItem back to.
	/// </summary>
	private ComboBox                   _transitionTypeComboBox;
	private Label                      _transitionTypeLabel;

	#endregion
}
