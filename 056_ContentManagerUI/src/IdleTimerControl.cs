using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI
{
    /// <summary>
    /// How long an interactive content waits, untouched, before it counts as done playing (unchecked: it plays until
    /// touched). The duration may not be under the channel minimum.
    /// </summary>
    public class IdleTimerControl : EntityPropertiesControl
    {
        readonly CheckBox _idleCheckBox = new CheckBox { Text = "&Idle timer:", AutoSize = true, Location = new Point(0, 3) };
        readonly TimeSpanControl _durationControl = new TimeSpanControl { Location = new Point(110, 0) };

        public IdleTimerControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_idleCheckBox);
            Controls.Add(_durationControl);
            _idleCheckBox.CheckedChanged += (s, e) =>
            {
                _durationControl.Enabled = _idleCheckBox.Checked;
                RaiseStateChanged();
            };
            _durationControl.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Idle timer";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _idleCheckBox.Enabled = !value;
                _durationControl.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || !_idleCheckBox.Checked
            || (_durationControl.IsValid && _durationControl.Value.TotalSeconds >= Channel.MinimumIdleTimerDuration.TotalSeconds);

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var duration = ((InteractiveContent)value).IdleTimerDuration;
            _idleCheckBox.Checked = duration != TimeSpan.Zero;
            _durationControl.Enabled = _idleCheckBox.Checked;
            _durationControl.Value = duration != TimeSpan.Zero ? duration : Channel.MinimumIdleTimerDuration;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((InteractiveContent)value).IdleTimerDuration = _idleCheckBox.Checked ? _durationControl.Value : TimeSpan.Zero;
        }
    }
}
