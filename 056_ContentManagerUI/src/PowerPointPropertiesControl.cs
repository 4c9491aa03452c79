using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>What plays a PowerPoint presentation on the player (its host).</summary>
    public class PowerPointPropertiesControl : EntityPropertiesControl
    {
        readonly Label _label = new Label { Text = "Play &with:", AutoSize = true, Location = new Point(0, 5) };
        readonly ComboBox _hostComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 2), Width = 268 };

        public PowerPointPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_label);
            Controls.Add(_hostComboBox);
            foreach (PowerPointHost host in Enum.GetValues(typeof(PowerPointHost)))
                _hostComboBox.Items.Add(host);
            _hostComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "PowerPoint";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _hostComboBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _hostComboBox.SelectedItem = ((PowerPointContent)value).Host;
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (_hostComboBox.SelectedItem is PowerPointHost host)
                ((PowerPointContent)value).Host = host;
        }
    }
}
