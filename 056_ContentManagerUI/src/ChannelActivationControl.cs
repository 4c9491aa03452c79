using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The Activation page of a channel: whether the channel is activated from data, and the rule (the
    /// value at an XPath of the data at a URL, compared with a value by an operator).
    /// </summary>
    public class ChannelActivationControl : EntityPropertiesControl
    {
        readonly CheckBox _activatedCheckBox = new CheckBox { Text = "Activate this channel &dynamically", AutoSize = true };
        readonly CheckBox _impliesCheckBox = new CheckBox { Text = "Rule match &implies activation", AutoSize = true };
        readonly TextBox _urlTextBox = new TextBox();
        readonly TextBox _xpathTextBox = new TextBox();
        readonly ComboBox _operatorComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox _valueTextBox = new TextBox();
        DynamicUrl _url;

        public ChannelActivationControl()
        {
            var table = AddTable();
            AddRow(table, string.Empty, _activatedCheckBox).CheckedChanged += (s, e) => CheckControlState();
            AddRow(table, string.Empty, _impliesCheckBox);
            AddRow(table, "Data &URL:", _urlTextBox);
            AddRow(table, "&XPath:", _xpathTextBox);
            AddRow(table, "&Operator:", _operatorComboBox);
            AddRow(table, "&Value:", _valueTextBox);
            foreach (EventListFilterOperator op in Enum.GetValues(typeof(EventListFilterOperator)))
            {
                _operatorComboBox.Items.Add(op);
            }
            Width = 400;
            FitHeight(table);
            CheckControlState();
        }

        public override string Caption => "Activation";

        protected internal override void CheckControlState()
        {
            foreach (Control control in new Control[] { _impliesCheckBox, _urlTextBox, _xpathTextBox, _operatorComboBox, _valueTextBox })
            {
                control.Enabled = _activatedCheckBox.Checked;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var channel = (Channel)value;
            _url = channel.ActivationUrl;
            _activatedCheckBox.Checked = channel.IsDynamicallyActivated;
            _impliesCheckBox.Checked = channel.ActivationImplies;
            _urlTextBox.Text = _url?.Path;
            _xpathTextBox.Text = channel.ActivationXPath;
            _operatorComboBox.SelectedItem = channel.ActivationOperator;
            _valueTextBox.Text = channel.ActivationValue;
            CheckControlState();
            RaiseStateChanged();
        }

        public override void Write(object value)
        {
            base.Write(value);
            var channel = (Channel)value;
            channel.IsDynamicallyActivated = _activatedCheckBox.Checked;
            channel.ActivationImplies = _impliesCheckBox.Checked;
            // The URL read keeps its other settings unless its path was changed.
            if (_urlTextBox.Text != (_url?.Path ?? string.Empty))
            {
                channel.ActivationUrl = new DynamicUrl(_urlTextBox.Text);
            }
            channel.ActivationXPath = _xpathTextBox.Text;
            if (_operatorComboBox.SelectedItem is EventListFilterOperator op)
            {
                channel.ActivationOperator = op;
            }
            channel.ActivationValue = _valueTextBox.Text;
        }
    }
}
