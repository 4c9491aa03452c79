/*
 * Lets the user edit a filter rule value as one of three kinds, chosen by radio buttons: a literal
 * typed as text, a day with an optional whole-day offset, or a date and time with an optional
 * TimeSpan offset. Setting Value loads an existing value into the controls, and reading Value
 * builds a new value object from their current state. Every CheckedChanged handler calls
 * CheckRadioButtonControls, so the enabled states follow whichever radio button and offset check
 * box are set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.LiveData;

namespace ContentManager.UI.Forms.LiveData
{
    public partial class FilterRuleValueDialog : Form
    {
        private string _fieldName;

        protected IEnumerable<Event> _eventData;

        public FilterRuleValueDialog()
        {
            // Assigning an empty literal value here checks the literal radio button, so the dialog
            // opens with a kind already selected and the Value getter has a branch to take.
            InitializeComponent();
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Value = new FilterRuleLiteralValue();
        }

        /// <summary>
        /// An offset input is enabled only when its check box is enabled, meaning its radio button
        /// is selected, and also checked. For example, selecting the literal kind disables both
        /// check boxes and so both offset inputs, whatever their checked state.
        /// </summary>
        private void CheckRadioButtonControls()
        {
            literalValueTextBox.Enabled = literalValueRadioButton.Checked;
            offsetDateTimeCheckBox.Enabled = dateTimeRadioButton.Checked;
            offsetDayCheckBox.Enabled = dayRadioButton.Checked;
            offsetDayUpDown.Enabled = offsetDayCheckBox.Enabled && offsetDayCheckBox.Checked;
            offsetDateTimeTimeSpanControl.Enabled = offsetDateTimeCheckBox.Enabled && offsetDateTimeCheckBox.Checked;
        }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        public IEnumerable<Event> EventData
        {
            get { return _eventData; }
            set
            {
                _eventData = value;
                // Refreshes the enabled states whenever event data is assigned.
                CheckRadioButtonControls();
            }
        }

        public FilterRuleValue Value
        {
            get
            {
                FilterRuleValue ret;
                // Only the selected kind is read, so anything left in the controls of the other
                // kinds is dropped.
                if (literalValueRadioButton.Checked)
                {
                    ret = new FilterRuleLiteralValue(literalValueTextBox.Text);
                }
                else if (dayRadioButton.Checked)
                {
                    ret = new FilterRuleDayValue()
                    {
                        Offset = offsetDayCheckBox.Checked ? (int)offsetDayUpDown.Value : 0,
                    };
                }
                else if (dateTimeRadioButton.Checked)
                {
                    ret = new FilterRuleDateValue()
                    {
                        Offset =
                            offsetDateTimeCheckBox.Checked ? offsetDateTimeTimeSpanControl.Value : TimeSpan.Zero,
                    };
                }
                else
                {
                    throw new InvalidOperationException("No radio button is selected.");
                }

                return ret;
            }
            set
            {
                if (value == null)
                {
                    // A null value leaves the controls as they are.
                    return;
                }

                // Types are tested in the order literal, day, date-time. A value of any other type
                // leaves the dialog unchanged.
                var literalValue = value as FilterRuleLiteralValue;
                if (literalValue != null)
                {
                    literalValueRadioButton.Checked = true;
                    literalValueTextBox.Text = literalValue.LiteralValue.ToString();
                    return;
                }

                var dayValue = value as FilterRuleDayValue;
                if (dayValue != null)
                {
                    dayRadioButton.Checked = true;
                    // A zero offset clears the check box, so Offset 0 reads back as 0. Offset -3
                    // checks the box and puts -3 in the up-down, which the getter reads back as
                    // -3. NumericUpDown throws ArgumentOutOfRangeException for an offset outside
                    // the Minimum and Maximum set in InitializeComponent.
                    offsetDayCheckBox.Checked = dayValue.Offset != 0;
                    offsetDayUpDown.Value = dayValue.Offset;
                    return;
                }

                var dateTimeValue = value as FilterRuleDateValue;
                if (dateTimeValue != null)
                {
                    dateTimeRadioButton.Checked = true;
                    offsetDateTimeCheckBox.Checked = dateTimeValue.Offset != TimeSpan.Zero;
                    offsetDateTimeTimeSpanControl.Value = dateTimeValue.Offset;
                }
            }
        }

        private void DateTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckRadioButtonControls();
        }

        private void LiteralValueRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckRadioButtonControls();
        }

        private void OffsetDateTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckRadioButtonControls();
        }

        private void OffsetDayCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckRadioButtonControls();
        }

        private void DayRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckRadioButtonControls();
        }
    }
}
