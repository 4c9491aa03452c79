using System.Drawing;
using System.Windows.Forms;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>A panel of one check box bound to one yes/no setting of the item (muted audio, slide durations...).</summary>
    public abstract class CheckBoxPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _checkBox = new CheckBox { AutoSize = true, Location = new Point(0, 2) };
        readonly string _caption;

        protected CheckBoxPropertiesControl(string text, string caption)
        {
            _checkBox.Text = text;
            _caption = caption;
            Size = new Size(382, 24);
            Controls.Add(_checkBox);
            _checkBox.CheckedChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => _caption;

        protected abstract bool ReadValue(object value);

        protected abstract void WriteValue(object value, bool isChecked);

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _checkBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _checkBox.Checked = ReadValue(value);
        }

        public override void Write(object value)
        {
            base.Write(value);
            WriteValue(value, _checkBox.Checked);
        }
    }
}
