/*
 * A modal WinForms dialog that lets the user pick one kind of built-in field value (a date with an
 * optional offset, a machine variable, a row or page number with an optional offset, total pages
 * or total rows) and turns the choice into a FieldDataBuiltin. The caller seeds it through the
 * Builtin init accessor, which checks the matching radio button and fills that kind's option
 * controls. Reading Builtin later builds a new object from whichever radio button is checked. Each
 * radio button, offset check box and variable combo box event calls ControlStateChanged, which
 * reruns CheckControls to enable only the chosen kind's controls and to gate the OK button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.Properties;

namespace ContentManager.UI.Forms.LiveData {
	public class BuiltinDialog : Form {
		#region Construction

		/// <summary>
		/// No radio button is checked by the designer, so this first CheckControls call falls into
		/// its final branch and leaves OK disabled until a choice is made or Builtin is seeded.
		/// </summary>
		public BuiltinDialog() {
			InitializeComponent();
			CheckControls();
		}

		#endregion

		#region Public properties

#pragma warning disable CA1033 // Interface methods should be callable by child types
		/// <summary>
		/// Filter mode is kept in its own field, since a control's Visible reads false while the
		/// form is not shown.
		/// </summary>
		public bool UsedInFilter {
			get {
				return _usedInFilter;
			}
			// Height is computed from the Bottom of a control inside the group box, which is
			// relative to the group box rather than the form. At 100% scaling and the designer
			// sizes, filter mode gives 154 + 20 + 120 = 294 pixels, and normal mode gives 269 + 17
			// + 120 = 406.
			set {
				_usedInFilter = value;
				pageNumberRadioButton.Visible = 
					pageNumberOffsetUpDown.Visible = 
						pageNumberOffsetCheckBox.Visible = 
							this._totalPagesRadioButton.Visible = 
								this._totalRowsRadioButton.Visible = !value;
				Height = value ? rowNumberOffsetUpDown.Bottom + LogicalToDeviceUnits(120) : 
					this._totalPagesRadioButton.Bottom + LogicalToDeviceUnits(120);
			}
		}

		public FieldDataBuiltin Builtin {
			// Radio buttons are tested in a fixed order and the first checked one wins. The
			// exception is reached when no radio button is checked, for example when this is read
			// on a dialog whose Builtin was never seeded.
			get {
				if ( dateRadioButton.Checked ) {
					DateBuiltin result = new DateBuiltin();
					// When the box is unchecked, the time-span control's value is ignored even if
					// it was edited.
					if ( dateOffsetCheckBox.Checked )
						result.Offset = dateOffsetControl.Value;
					return result;
				}
				if ( machineVariableRadioButton.Checked )
					return new MachineVariableBuiltin {
						VariableName = variableNameComboBox.Text
					};
				if ( rowNumberRadioButton.Checked )
					return new RowNumberBuiltin {
						Offset = rowNumberOffsetCheckBox.Checked ? (int)rowNumberOffsetUpDown.Value : 0
					};
				if ( pageNumberRadioButton.Checked )
					return new PageNumberBuiltin {
						Offset = pageNumberOffsetCheckBox.Checked ? (int)pageNumberOffsetUpDown.Value : 0
					};
				if ( _totalPagesRadioButton.Checked )
					return new TotalPagesBuiltin();
				if ( _totalRowsRadioButton.Checked )
					return new TotalRowsBuiltin();
				throw new ApplicationException("Unexpected radio-button state.");
			}
			init {
				// A null value is treated as a new DateBuiltin and then handled like any other
				// date.
				if ( value is null )
					value = new DateBuiltin();
				if ( value is DateBuiltin dt ) {
					dateRadioButton.Checked = true;
					// A zero offset leaves the check box clear and the time-span control
					// unchanged, so the getter returns a date without setting Offset.
					if ( dt.Offset == TimeSpan.Zero )
						dateOffsetCheckBox.Checked = false;
					else {
						dateOffsetCheckBox.Checked = true;
						dateOffsetControl.Value = dt.Offset;
					}
				} else if ( value is MachineVariableBuiltin mv ) {
					machineVariableRadioButton.Checked = true;
					variableNameComboBox.Text = mv.VariableName;
				} else if ( value is RowNumberBuiltin rn ) {
					rowNumberRadioButton.Checked = true;
					rowNumberOffsetCheckBox.Checked = rn.Offset != 0;
					// If the offset lies outside the up-down's Minimum..Maximum range, setting
					// Value throws ArgumentOutOfRangeException.
					rowNumberOffsetUpDown.Value = rn.Offset;
				} else if ( value is PageNumberBuiltin pn ) {
					pageNumberRadioButton.Checked = true;
					pageNumberOffsetCheckBox.Checked = pn.Offset != 0;
					pageNumberOffsetUpDown.Value = pn.Offset;
				} else if ( value is TotalRowsBuiltin ) {
					this._totalRowsRadioButton.Checked = true;
				} else if ( value is TotalPagesBuiltin ) {
					this._totalPagesRadioButton.Checked = true;
				} else
					throw new ApplicationException("Unknown built-in class: " + value.GetType());
			}
		}
#pragma warning restore CA1033 // Interface methods should be callable by child types

		#endregion

		#region Private methods

		/// <summary>
		/// Each branch enables only the selected kind's controls, and the offset value controls
		/// stay disabled until their check box is ticked. Only the machine-variable branch can be
		/// invalid, when its name text is empty.
		/// </summary>
		private void CheckControls() {
			bool isValid;
			if ( dateRadioButton.Checked ) {
				dateOffsetCheckBox.Enabled = true;
				dateOffsetControl.Enabled = dateOffsetCheckBox.Checked;
				variableNameLabel.Enabled = false;
				variableNameComboBox.Enabled = false;
				rowNumberOffsetCheckBox.Enabled = false;
				rowNumberOffsetUpDown.Enabled = false;
				pageNumberOffsetCheckBox.Enabled = false;
				pageNumberOffsetUpDown.Enabled = false;
				isValid = true;
			} else if ( machineVariableRadioButton.Checked ) {
				dateOffsetCheckBox.Enabled = false;
				dateOffsetControl.Enabled = false;
				variableNameLabel.Enabled = true;
				variableNameComboBox.Enabled = true;
				rowNumberOffsetCheckBox.Enabled = false;
				rowNumberOffsetUpDown.Enabled = false;
				pageNumberOffsetCheckBox.Enabled = false;
				pageNumberOffsetUpDown.Enabled = false;
				isValid = !string.IsNullOrEmpty(variableNameComboBox.Text);
			} else if ( rowNumberRadioButton.Checked ) {
				dateOffsetCheckBox.Enabled = false;
				dateOffsetControl.Enabled = false;
				variableNameLabel.Enabled = false;
				variableNameComboBox.Enabled = false;
				rowNumberOffsetCheckBox.Enabled = true;
				rowNumberOffsetUpDown.Enabled = rowNumberOffsetCheckBox.Checked;
				pageNumberOffsetCheckBox.Enabled = false;
				pageNumberOffsetUpDown.Enabled = false;
				isValid = true;
			} else if ( pageNumberRadioButton.Checked ) {
				dateOffsetCheckBox.Enabled = false;
				dateOffsetControl.Enabled = false;
				variableNameLabel.Enabled = false;
				variableNameComboBox.Enabled = false;
				rowNumberOffsetCheckBox.Enabled = false;
				rowNumberOffsetUpDown.Enabled = false;
				pageNumberOffsetCheckBox.Enabled = true;
				pageNumberOffsetUpDown.Enabled = pageNumberOffsetCheckBox.Checked;
				isValid = true;
			} else if ( this._totalPagesRadioButton.Checked || this._totalRowsRadioButton.Checked ) {
				dateOffsetCheckBox.Enabled = false;
				dateOffsetControl.Enabled = false;
				variableNameLabel.Enabled = false;
				variableNameComboBox.Enabled = false;
				rowNumberOffsetCheckBox.Enabled = false;
				rowNumberOffsetUpDown.Enabled = false;
				pageNumberOffsetCheckBox.Enabled = false;
				pageNumberOffsetUpDown.Enabled = false;
				isValid = true;
			} else
				isValid = false;
			// OK already carries DialogResult.OK, so disabling it is the only thing that stops an
			// invalid choice from being accepted.
			okButton.Enabled = isValid;
		}

		private void ControlStateChanged(object sender, EventArgs e) {
			CheckControls();
		}

		#endregion

		/// <summary>
		/// Backs UsedInFilter so the mode still reads correctly before the form is shown.
		/// </summary>
		private bool _usedInFilter;

		#region Component Designer generated code
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private IContainer components;
		private GroupBox groupBox1;
		private Button okButton;
		private Button cancelButton;
		private RadioButton dateRadioButton;
		private CheckBox dateOffsetCheckBox;
		private Label variableNameLabel;
		private RadioButton machineVariableRadioButton;
		private ComboBox variableNameComboBox;
		private CheckBox rowNumberOffsetCheckBox;
		private RadioButton rowNumberRadioButton;
		private NumericUpDown rowNumberOffsetUpDown;
		private NumericUpDown pageNumberOffsetUpDown;
		private CheckBox pageNumberOffsetCheckBox;
		private RadioButton pageNumberRadioButton;
		private SimpleTimeSpanControl dateOffsetControl;
		private RadioButton _totalPagesRadioButton;
		private RadioButton _totalRowsRadioButton;

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if ( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(BuiltinDialog));
			this.groupBox1 = new GroupBox();
			this._totalRowsRadioButton = new RadioButton();
			this._totalPagesRadioButton = new RadioButton();
			this.dateOffsetControl = new SimpleTimeSpanControl();
			this.pageNumberOffsetUpDown = new NumericUpDown();
			this.pageNumberOffsetCheckBox = new CheckBox();
			this.pageNumberRadioButton = new RadioButton();
			this.rowNumberOffsetUpDown = new NumericUpDown();
			this.rowNumberOffsetCheckBox = new CheckBox();
			this.rowNumberRadioButton = new RadioButton();
			this.variableNameComboBox = new ComboBox();
			this.variableNameLabel = new Label();
			this.machineVariableRadioButton = new RadioButton();
			this.dateOffsetCheckBox = new CheckBox();
			this.dateRadioButton = new RadioButton();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pageNumberOffsetUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rowNumberOffsetUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
			| AnchorStyles.Left) 
			| AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this._totalRowsRadioButton);
			this.groupBox1.Controls.Add(this._totalPagesRadioButton);
			this.groupBox1.Controls.Add(this.dateOffsetControl);
			this.groupBox1.Controls.Add(this.pageNumberOffsetUpDown);
			this.groupBox1.Controls.Add(this.pageNumberOffsetCheckBox);
			this.groupBox1.Controls.Add(this.pageNumberRadioButton);
			this.groupBox1.Controls.Add(this.rowNumberOffsetUpDown);
			this.groupBox1.Controls.Add(this.rowNumberOffsetCheckBox);
			this.groupBox1.Controls.Add(this.rowNumberRadioButton);
			this.groupBox1.Controls.Add(this.variableNameComboBox);
			this.groupBox1.Controls.Add(this.variableNameLabel);
			this.groupBox1.Controls.Add(this.machineVariableRadioButton);
			this.groupBox1.Controls.Add(this.dateOffsetCheckBox);
			this.groupBox1.Controls.Add(this.dateRadioButton);
			this.groupBox1.Location = new Point(12, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(333, 301);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// _totalRowsRadioButton
			// 
			this._totalRowsRadioButton.AutoSize = true;
			this._totalRowsRadioButton.Location = new Point(6, 177);
			this._totalRowsRadioButton.Name = "_totalRowsRadioButton";
			this._totalRowsRadioButton.Size = new Size(124, 17);
			this._totalRowsRadioButton.TabIndex = 13;
			this._totalRowsRadioButton.TabStop = true;
			this._totalRowsRadioButton.Text = "Total number of ro&ws";
			this._totalRowsRadioButton.UseVisualStyleBackColor = true;
			this._totalRowsRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// _totalPagesRadioButton
			// 
			this._totalPagesRadioButton.AutoSize = true;
			this._totalPagesRadioButton.Location = new Point(7, 269);
			this._totalPagesRadioButton.Name = "_totalPagesRadioButton";
			this._totalPagesRadioButton.Size = new Size(131, 17);
			this._totalPagesRadioButton.TabIndex = 12;
			this._totalPagesRadioButton.TabStop = true;
			this._totalPagesRadioButton.Text = "&Total number of pages";
			this._totalPagesRadioButton.UseVisualStyleBackColor = true;
			this._totalPagesRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// dateOffsetControl
			// 
			this.dateOffsetControl.Location = new Point(159, 40);
			this.dateOffsetControl.Name = "dateOffsetControl";
			this.dateOffsetControl.Size = new Size(167, 21);
			this.dateOffsetControl.TabIndex = 2;
			// 
			// pageNumberOffsetUpDown
			// 
			this.pageNumberOffsetUpDown.Location = new Point(105, 234);
			this.pageNumberOffsetUpDown.Margin = new Padding(2);
			this.pageNumberOffsetUpDown.Minimum = new decimal(new int[] {
			100,
			0,
			0,
			-2147483648});
			this.pageNumberOffsetUpDown.Name = "pageNumberOffsetUpDown";
			this.pageNumberOffsetUpDown.Size = new Size(90, 20);
			this.pageNumberOffsetUpDown.TabIndex = 11;
			// 
			// pageNumberOffsetCheckBox
			// 
			this.pageNumberOffsetCheckBox.AutoSize = true;
			this.pageNumberOffsetCheckBox.Location = new Point(26, 235);
			this.pageNumberOffsetCheckBox.Name = "pageNumberOffsetCheckBox";
			this.pageNumberOffsetCheckBox.Size = new Size(68, 17);
			this.pageNumberOffsetCheckBox.TabIndex = 10;
			this.pageNumberOffsetCheckBox.Text = "&Offset by";
			this.pageNumberOffsetCheckBox.UseVisualStyleBackColor = true;
			this.pageNumberOffsetCheckBox.CheckedChanged += this.ControlStateChanged;
			// 
			// pageNumberRadioButton
			// 
			this.pageNumberRadioButton.AutoSize = true;
			this.pageNumberRadioButton.Location = new Point(6, 212);
			this.pageNumberRadioButton.Name = "pageNumberRadioButton";
			this.pageNumberRadioButton.Size = new Size(88, 17);
			this.pageNumberRadioButton.TabIndex = 9;
			this.pageNumberRadioButton.TabStop = true;
			this.pageNumberRadioButton.Text = "&Page number";
			this.pageNumberRadioButton.UseVisualStyleBackColor = true;
			this.pageNumberRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// rowNumberOffsetUpDown
			// 
			this.rowNumberOffsetUpDown.Location = new Point(104, 154);
			this.rowNumberOffsetUpDown.Margin = new Padding(2);
			this.rowNumberOffsetUpDown.Minimum = new decimal(new int[] {
			100,
			0,
			0,
			-2147483648});
			this.rowNumberOffsetUpDown.Name = "rowNumberOffsetUpDown";
			this.rowNumberOffsetUpDown.Size = new Size(90, 20);
			this.rowNumberOffsetUpDown.TabIndex = 8;
			// 
			// rowNumberOffsetCheckBox
			// 
			this.rowNumberOffsetCheckBox.AutoSize = true;
			this.rowNumberOffsetCheckBox.Location = new Point(25, 154);
			this.rowNumberOffsetCheckBox.Name = "rowNumberOffsetCheckBox";
			this.rowNumberOffsetCheckBox.Size = new Size(68, 17);
			this.rowNumberOffsetCheckBox.TabIndex = 7;
			this.rowNumberOffsetCheckBox.Text = "&Offset by";
			this.rowNumberOffsetCheckBox.UseVisualStyleBackColor = true;
			this.rowNumberOffsetCheckBox.CheckedChanged += this.ControlStateChanged;
			// 
			// rowNumberRadioButton
			// 
			this.rowNumberRadioButton.AutoSize = true;
			this.rowNumberRadioButton.Location = new Point(6, 131);
			this.rowNumberRadioButton.Name = "rowNumberRadioButton";
			this.rowNumberRadioButton.Size = new Size(85, 17);
			this.rowNumberRadioButton.TabIndex = 6;
			this.rowNumberRadioButton.TabStop = true;
			this.rowNumberRadioButton.Text = "&Row number";
			this.rowNumberRadioButton.UseVisualStyleBackColor = true;
			this.rowNumberRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// variableNameComboBox
			// 
			this.variableNameComboBox.FormattingEnabled = true;
			this.variableNameComboBox.Location = new Point(104, 98);
			this.variableNameComboBox.Margin = new Padding(2);
			this.variableNameComboBox.Name = "variableNameComboBox";
			this.variableNameComboBox.Size = new Size(134, 21);
			this.variableNameComboBox.TabIndex = 5;
			this.variableNameComboBox.SelectedIndexChanged += this.ControlStateChanged;
			this.variableNameComboBox.TextChanged += this.ControlStateChanged;
			// 
			// variableNameLabel
			// 
			this.variableNameLabel.AutoSize = true;
			this.variableNameLabel.Location = new Point(22, 100);
			this.variableNameLabel.Margin = new Padding(2, 0, 2, 0);
			this.variableNameLabel.Name = "variableNameLabel";
			this.variableNameLabel.Size = new Size(77, 13);
			this.variableNameLabel.TabIndex = 4;
			this.variableNameLabel.Text = "&Variable name:";
			// 
			// machineVariableRadioButton
			// 
			this.machineVariableRadioButton.AutoSize = true;
			this.machineVariableRadioButton.Location = new Point(7, 75);
			this.machineVariableRadioButton.Name = "machineVariableRadioButton";
			this.machineVariableRadioButton.Size = new Size(106, 17);
			this.machineVariableRadioButton.TabIndex = 3;
			this.machineVariableRadioButton.TabStop = true;
			this.machineVariableRadioButton.Text = "&Machine variable";
			this.machineVariableRadioButton.UseVisualStyleBackColor = true;
			this.machineVariableRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// dateOffsetCheckBox
			// 
			this.dateOffsetCheckBox.AutoSize = true;
			this.dateOffsetCheckBox.Location = new Point(25, 43);
			this.dateOffsetCheckBox.Name = "dateOffsetCheckBox";
			this.dateOffsetCheckBox.Size = new Size(128, 17);
			this.dateOffsetCheckBox.TabIndex = 1;
			this.dateOffsetCheckBox.Text = "&Offset current date by";
			this.dateOffsetCheckBox.UseVisualStyleBackColor = true;
			this.dateOffsetCheckBox.CheckedChanged += this.ControlStateChanged;
			// 
			// dateRadioButton
			// 
			this.dateRadioButton.AutoSize = true;
			this.dateRadioButton.Location = new Point(7, 20);
			this.dateRadioButton.Name = "dateRadioButton";
			this.dateRadioButton.Size = new Size(129, 17);
			this.dateRadioButton.TabIndex = 0;
			this.dateRadioButton.TabStop = true;
			this.dateRadioButton.Text = "&Date and/or time data";
			this.dateRadioButton.UseVisualStyleBackColor = true;
			this.dateRadioButton.CheckedChanged += this.ControlStateChanged;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(189, 320);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(270, 320);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// BuiltinDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(357, 355);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = Resources.ContentManagerClient;
			this.Name = "BuiltinDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Built-in";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pageNumberOffsetUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rowNumberOffsetUpDown)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
