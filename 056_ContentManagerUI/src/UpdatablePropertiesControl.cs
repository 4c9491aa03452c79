using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI
{
    /// <summary>
    /// Edits how often an updatable item (IUpdatable: a data content, an app...) is fetched again: its update
    /// interval, as hours, minutes and seconds (and days when IncludeDays is set).
    /// </summary>
    public class UpdatablePropertiesControl : EntityPropertiesControl
    {
        readonly Label _label = new Label { Text = "Update every:", AutoSize = true, Location = new Point(0, 5) };
        readonly TimeSpanControl _intervalControl = new TimeSpanControl { Location = new Point(110, 0) };

        public UpdatablePropertiesControl()
        {
            Size = new Size(320, 26);
            Controls.Add(_label);
            Controls.Add(_intervalControl);
            _intervalControl.ValueChanged += (s, e) =>
            {
                RaiseStateChanged();
                OnIsValidChanged(EventArgs.Empty);
            };
        }

        public override string Caption => "Update";

        /// <summary>Whether the interval is entered with days too.</summary>
        public bool IncludeDays
        {
            get => _intervalControl.IncludeDays;
            set => _intervalControl.IncludeDays = value;
        }

        public TimeSpan UpdateInterval
        {
            get => _intervalControl.Value;
            set => _intervalControl.Value = value;
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _intervalControl.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || _intervalControl.IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            if (value is IUpdatable updatable)
                UpdateInterval = updatable.UpdateInterval;
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (value is IUpdatable updatable)
                updatable.UpdateInterval = UpdateInterval;
        }
    }
}
