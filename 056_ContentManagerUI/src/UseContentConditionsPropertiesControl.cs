using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>Whether a content feed plays only the items whose own conditions hold.</summary>
    public class UseContentConditionsPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _useConditionsCheckBox = new CheckBox { Text = "Use the &conditions of the feed's contents", AutoSize = true, Location = new Point(0, 2) };

        public UseContentConditionsPropertiesControl()
        {
            Size = new Size(382, 24);
            Controls.Add(_useConditionsCheckBox);
            _useConditionsCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Conditions";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _useConditionsCheckBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _useConditionsCheckBox.Checked = ((ContentFeedContent)value).UseContentConditions;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((ContentFeedContent)value).UseContentConditions = _useConditionsCheckBox.Checked;
        }
    }
}
