using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>Whether a PowerPoint presentation's slides all take the content's duration instead of their own timings.</summary>
    public class PowerPointAdvancedPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _overrideCheckBox = new CheckBox { Text = "&Override the slide durations of the presentation", AutoSize = true, Location = new Point(0, 2) };

        public PowerPointAdvancedPropertiesControl()
        {
            Size = new Size(382, 24);
            Controls.Add(_overrideCheckBox);
            _overrideCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Slides";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _overrideCheckBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _overrideCheckBox.Checked = ((PowerPointContent)value).OverrideSlideDurations;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((PowerPointContent)value).OverrideSlideDurations = _overrideCheckBox.Checked;
        }
    }
}
