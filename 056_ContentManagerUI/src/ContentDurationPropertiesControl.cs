using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI
{
    /// <summary>
    /// How long a content plays: its duration, or the variable that gives it, and whether the duration is kept exactly.
    /// </summary>
    public class ContentDurationPropertiesControl : EntityPropertiesControl
    {
        readonly Label _label = new Label { Text = "D&uration:", AutoSize = true, Location = new Point(0, 5) };
        readonly TimeSpanControl _durationControl = new TimeSpanControl { Location = new Point(110, 0) };
        readonly CheckBox _exactCheckBox = new CheckBox { Text = "Use e&xact duration", AutoSize = true, Location = new Point(110, 28) };
        readonly Label _variableLabel = new Label { Text = "Duration &variable:", AutoSize = true, Location = new Point(0, 57) };
        readonly TextBox _variableTextBox = new TextBox { Location = new Point(110, 54), Width = 268 };

        public ContentDurationPropertiesControl()
        {
            Size = new Size(382, 80);
            Controls.AddRange(new Control[] { _label, _durationControl, _exactCheckBox, _variableLabel, _variableTextBox });
            _durationControl.ValueChanged += (s, e) => RaiseStateChanged();
            _exactCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _variableTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Duration";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _durationControl.ReadOnly = value;
                _exactCheckBox.Enabled = !value;
                _variableTextBox.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || _durationControl.IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var content = (Content)value;
            _durationControl.Value = content.Duration;
            _exactCheckBox.Checked = content.UseExactDuration;
            _variableTextBox.Text = content.DurationVariableName ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var content = (Content)value;
            content.Duration = _durationControl.Value;
            content.UseExactDuration = _exactCheckBox.Checked;
            content.DurationVariableName = string.IsNullOrWhiteSpace(_variableTextBox.Text) ? null : _variableTextBox.Text.Trim();
        }
    }
}
