using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI
{
    /// <summary>
    /// A panel of a check box turning a duration setting of the item on, and the duration (not under
    /// <see cref="MinimumDuration"/> while checked): the idle timer, the PDF page duration.
    /// </summary>
    public abstract class OptionalDurationPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _checkBox = new CheckBox { AutoSize = true, Location = new Point(0, 3) };
        readonly TimeSpanControl _durationControl = new TimeSpanControl { Location = new Point(110, 0) };
        readonly string _caption;

        protected OptionalDurationPropertiesControl(string text, string caption)
        {
            _checkBox.Text = text;
            _caption = caption;
            Size = new Size(382, 27);
            Controls.Add(_checkBox);
            Controls.Add(_durationControl);
            _checkBox.CheckedChanged += (s, e) =>
            {
                _durationControl.Enabled = _checkBox.Checked;
                RaiseStateChanged();
            };
            _durationControl.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => _caption;

        protected virtual TimeSpan MinimumDuration => TimeSpan.Zero;

        protected abstract (bool isChecked, TimeSpan duration) ReadValue(object value);

        protected abstract void WriteValue(object value, bool isChecked, TimeSpan duration);

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _checkBox.Enabled = !value;
                _durationControl.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || !_checkBox.Checked
            || (_durationControl.IsValid && _durationControl.Value >= MinimumDuration);

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var (isChecked, duration) = ReadValue(value);
            _checkBox.Checked = isChecked;
            _durationControl.Enabled = isChecked;
            _durationControl.Value = duration;
        }

        public override void Write(object value)
        {
            base.Write(value);
            WriteValue(value, _checkBox.Checked, _durationControl.Value);
        }
    }
}
