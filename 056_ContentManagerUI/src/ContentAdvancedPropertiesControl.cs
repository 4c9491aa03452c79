using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A content's advanced settings: whether its plays are logged, and its opacity (0 clear to 255 opaque) over the
    /// region it plays in.
    /// </summary>
    public class ContentAdvancedPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _isLoggedCheckBox = new CheckBox { Text = "&Log plays", AutoSize = true, Location = new Point(0, 2) };
        readonly Label _opacityLabel = new Label { Text = "&Opacity:", AutoSize = true, Location = new Point(0, 32) };
        readonly NumericUpDown _opacityUpDown = new NumericUpDown { Minimum = 0, Maximum = 255, Value = 255, Location = new Point(110, 29), Width = 60 };

        public ContentAdvancedPropertiesControl()
        {
            Size = new Size(382, 56);
            Controls.AddRange(new Control[] { _isLoggedCheckBox, _opacityLabel, _opacityUpDown });
            _isLoggedCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _opacityUpDown.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Advanced";

        /// <summary>The region the edited content is scheduled in (null for an unscheduled edit): its name labels the opacity.</summary>
        public ScheduledFormatTemplateRegion ScheduledRegion
        {
            get => _scheduledRegion;
            set
            {
                _scheduledRegion = value;
                _opacityLabel.Text = value?.Region != null ? "&Opacity in " + value.Region.Name + ":" : "&Opacity:";
            }
        }
        ScheduledFormatTemplateRegion _scheduledRegion;

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _isLoggedCheckBox.Enabled = !value;
                _opacityUpDown.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var content = (Content)value;
            _isLoggedCheckBox.Checked = content.IsLogged;
            _opacityUpDown.Value = content.Opacity;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var content = (Content)value;
            content.IsLogged = _isLoggedCheckBox.Checked;
            content.Opacity = (int)_opacityUpDown.Value;
        }
    }
}
