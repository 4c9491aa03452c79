using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// How a slot topper's meter is laid out: the odometer kind, the justification, the digits shown and which
    /// symbols (currency, separators, fractions) go with them.
    /// </summary>
    public class SlotTopperLayoutPropertiesControl : EntityPropertiesControl
    {
        readonly Label _typeLabel = new Label { Text = "&Odometer:", AutoSize = true, Location = new Point(0, 5) };
        readonly ComboBox _typeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 2), Width = 150 };
        readonly Label _justifyLabel = new Label { Text = "&Justify:", AutoSize = true, Location = new Point(0, 32) };
        readonly ComboBox _justifyComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 29), Width = 150 };
        readonly Label _digitsLabel = new Label { Text = "&Digits:", AutoSize = true, Location = new Point(0, 59) };
        readonly NumericUpDown _digitsUpDown = new NumericUpDown { Minimum = 1, Maximum = 20, Location = new Point(110, 56), Width = 60 };
        readonly CheckBox _currencyCheckBox = new CheckBox { Text = "&Currency symbol", AutoSize = true, Location = new Point(0, 84) };
        readonly CheckBox _trailingCurrencyCheckBox = new CheckBox { Text = "&After the amount", AutoSize = true, Location = new Point(190, 84) };
        readonly CheckBox _separatorsCheckBox = new CheckBox { Text = "&Separators", AutoSize = true, Location = new Point(0, 108) };
        readonly CheckBox _fractionalsCheckBox = new CheckBox { Text = "&Fractions", AutoSize = true, Location = new Point(110, 108) };
        readonly CheckBox _incrementFractionalsCheckBox = new CheckBox { Text = "&Increment fractions", AutoSize = true, Location = new Point(220, 108) };

        public SlotTopperLayoutPropertiesControl()
        {
            Size = new Size(382, 132);
            Controls.AddRange(new Control[] { _typeLabel, _typeComboBox, _justifyLabel, _justifyComboBox, _digitsLabel, _digitsUpDown,
                _currencyCheckBox, _trailingCurrencyCheckBox, _separatorsCheckBox, _fractionalsCheckBox, _incrementFractionalsCheckBox });
            foreach (OdometerType type in Enum.GetValues(typeof(OdometerType)))
                _typeComboBox.Items.Add(type);
            foreach (OdoJustify justify in Enum.GetValues(typeof(OdoJustify)))
                _justifyComboBox.Items.Add(justify);
            foreach (Control control in Controls)
            {
                if (control is CheckBox checkBox)
                    checkBox.CheckedChanged += (s, e) => RaiseStateChanged();
                else if (control is ComboBox comboBox)
                    comboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            }
            _digitsUpDown.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Layout";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                foreach (Control control in Controls)
                {
                    if (!(control is Label))
                        control.Enabled = !value;
                }
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var topper = (SlotTopperContent)value;
            _typeComboBox.SelectedItem = topper.OdometerType;
            _justifyComboBox.SelectedItem = topper.Justify;
            _digitsUpDown.Value = Math.Max(_digitsUpDown.Minimum, Math.Min(_digitsUpDown.Maximum, topper.OptimumDigits));
            _currencyCheckBox.Checked = topper.DisplayCurrencySymbol;
            _trailingCurrencyCheckBox.Checked = topper.TrailingCurrencySymbol;
            _separatorsCheckBox.Checked = topper.DisplaySeparators;
            _fractionalsCheckBox.Checked = topper.DisplayFractionals;
            _incrementFractionalsCheckBox.Checked = topper.IncrementFractionals;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var topper = (SlotTopperContent)value;
            if (_typeComboBox.SelectedItem is OdometerType type)
                topper.OdometerType = type;
            if (_justifyComboBox.SelectedItem is OdoJustify justify)
                topper.Justify = justify;
            topper.OptimumDigits = (int)_digitsUpDown.Value;
            topper.DisplayCurrencySymbol = _currencyCheckBox.Checked;
            topper.TrailingCurrencySymbol = _trailingCurrencyCheckBox.Checked;
            topper.DisplaySeparators = _separatorsCheckBox.Checked;
            topper.DisplayFractionals = _fractionalsCheckBox.Checked;
            topper.IncrementFractionals = _incrementFractionalsCheckBox.Checked;
        }
    }
}
