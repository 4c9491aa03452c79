using System.Drawing;
using ContentManager.DataModel;
using ContentManager.Services;
using System.Windows.Forms;

namespace ContentManager.UI
{
    /// <summary>Whether a video plays with its sound muted.</summary>
    public class AudioMutedControl : EntityPropertiesControl
    {
        readonly CheckBox _mutedCheckBox = new CheckBox { Text = "&Mute audio", AutoSize = true, Location = new Point(0, 2) };

        public AudioMutedControl()
        {
            Size = new Size(382, 24);
            Controls.Add(_mutedCheckBox);
            _mutedCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Audio";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _mutedCheckBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _mutedCheckBox.Checked = ((VideoContent)value).AudioMuted;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((VideoContent)value).AudioMuted = _mutedCheckBox.Checked;
        }
    }
}
