/*
 * Edits one optional condition made of an enable checkbox, a left markup text, an operator and a
 * right literal value. Condition gives null while the checkbox is clear, and otherwise an
 * EventListFilterRule built from the fields. Every edit raises Changed.
 */
using System;
using System.Windows.Forms;
using ContentManager.UI.Forms.Controls;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Triggers
{
	internal partial class ConditionControl : UserControl
	{
		public ConditionControl()
		{
			InitializeComponent();
		}

		public event System.EventHandler Changed;

		protected virtual void OnChanged(System.EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			// CheckedChanged fires only when the value changes, so the enabled state is synced
			// here once at load.
			CheckConditionControls();
		}

		public bool IsValid
		{
			get
			{
				// A disabled condition is always valid. An enabled one needs left text, while the
				// right value may be empty.
				return !_isEnabledCheckBox.Checked || !string.IsNullOrEmpty(_leftValueTextBox.Text);
			}
		}

		private void ConditionCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckConditionControls();
			this.OnChanged(e);
		}

		private void CheckConditionControls()
		{
			_leftValueTextBox.Enabled = _operatorControl.Enabled = _rightValueTextBox.Enabled = _isEnabledCheckBox.Checked;
		}

		public BooleanValue Condition
		{
			get
			{
				if (!_isEnabledCheckBox.Checked)
					return null;


				return new EventListFilterRule()
				{
					MarkupData = new FreeFormMarkupData { Text = _leftValueTextBox.Text },
					Operator = _operatorControl.SelectedOperator,
					Value = new FilterRuleLiteralValue(_rightValueTextBox.Text),
				};
			}
			set
			{
				// Null clears both texts and unticks the box. Each of these steps can raise
				// Changed.
				if (value == null)
				{
					_leftValueTextBox.Text = string.Empty;
					_rightValueTextBox.Text = string.Empty;
					_isEnabledCheckBox.Checked = false;
					return;
				}

				// Other BooleanValue types leave every control as it was.
				if (value is EventListFilterRule filterRule)
				{
					// Ticking first enables the fields before they are filled.
					_isEnabledCheckBox.Checked = true;
					_operatorControl.SelectedOperator = filterRule.Operator;
					_leftValueTextBox.Text = filterRule.MarkupData != null ? filterRule.MarkupData.Text : string.Empty;
					// A non-literal right value shows as empty text.
					_rightValueTextBox.Text = filterRule.Value is FilterRuleLiteralValue frlv ? frlv.LiteralValue.ToString() : string.Empty;
				}
			}
		}

		private void ConditionLValTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this.OnChanged(e);
		}

		private void ConditionOperatorControl_Click(object sender, System.EventArgs e)
		{
			this.OnChanged(e);
		}

		private void ConditionRValTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this.OnChanged(e);
		}
	}
}
