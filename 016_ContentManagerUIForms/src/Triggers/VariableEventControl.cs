/*
 * Edits a variable-trigger event as a single variable name typed into a text box. Each text change
 * raises Changed, and reading Event builds a new VariableTriggerEvent from the current text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	public class VariableEventControl : UserControl, IEventControl
	{
		private IContainer components;
		private Label _variableNameLabel;
		private TextBox _variableNameTextBox;

		public VariableEventControl()
		{
			InitializeComponent();
		}

		private string VariableName
		{
			get
			{
				var s = _variableNameTextBox.Text;
				// Blank or whitespace-only text counts as no name, so IsValid is false and Event
				// carries null.
				return string.IsNullOrWhiteSpace(s) ? null : s;
			}
			// A null name shows as an empty box.
			set => _variableNameTextBox.Text = value ?? string.Empty;
		}

		public bool IsValid => !string.IsNullOrWhiteSpace(VariableName);

		public event EventHandler Changed;

		protected virtual void OnChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		private void _variableNameTextBox_TextChanged(object sender, EventArgs e)
		{
			OnChanged(e);
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TriggerEvent Event
		{
			// A new object on each read; changing it does not change the text box.
			get => new VariableTriggerEvent{ VariableName = VariableName };
			set
			{
				// Any other event type, or null, throws.
				if (value is not VariableTriggerEvent b)
				{
					throw new ArgumentException("value must be of type VariableTriggerEvent");
				}

				VariableName = b.VariableName;
			}
		}

		public TriggerEvent CreateDefaultEvent()
		{
			return new VariableTriggerEvent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_variableNameLabel = new Label();
			_variableNameTextBox = new TextBox();
			SuspendLayout();
			// 
			// _variableNameLabel
			// 
			_variableNameLabel.AutoSize = true;
			_variableNameLabel.Location = new Point(0, 3);
			_variableNameLabel.Name = "_variableNameLabel";
			_variableNameLabel.Size = new Size(77, 13);
			_variableNameLabel.TabIndex = 0;
			_variableNameLabel.Text = "Variable name:";
			// 
			// _variableNameTextBox
			// 
			_variableNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_variableNameTextBox.Location = new Point(80, 0);
			_variableNameTextBox.Margin = new Padding(0);
			_variableNameTextBox.Name = "_variableNameTextBox";
			_variableNameTextBox.Size = new Size(118, 20);
			_variableNameTextBox.TabIndex = 1;
			_variableNameTextBox.TextChanged += _variableNameTextBox_TextChanged;
			// 
			// VariableEventControl
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(_variableNameTextBox);
			Controls.Add(_variableNameLabel);
			Margin = new Padding(0);
			Name = "VariableEventControl";
			Size = new Size(198, 27);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
