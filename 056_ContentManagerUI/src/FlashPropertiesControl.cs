using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>How the player tells a Flash movie has ended, and whether the movie's background is transparent.</summary>
    public class FlashPropertiesControl : EntityPropertiesControl
    {
        readonly Label _endLabel = new Label { Text = "&End detection:", AutoSize = true, Location = new Point(0, 5) };
        readonly ComboBox _endComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 2), Width = 268 };
        readonly CheckBox _transparentCheckBox = new CheckBox { Text = "&Transparent background", AutoSize = true, Location = new Point(110, 29) };

        public FlashPropertiesControl()
        {
            Size = new Size(382, 52);
            Controls.AddRange(new Control[] { _endLabel, _endComboBox, _transparentCheckBox });
            foreach (FlashContent.ContentEndCheckMethod method in Enum.GetValues(typeof(FlashContent.ContentEndCheckMethod)))
                _endComboBox.Items.Add(method);
            _endComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            _transparentCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Flash";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _endComboBox.Enabled = _transparentCheckBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var flash = (FlashContent)value;
            _endComboBox.SelectedItem = flash.EndCheckMethod;
            _transparentCheckBox.Checked = flash.IsTransparent;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var flash = (FlashContent)value;
            if (_endComboBox.SelectedItem is FlashContent.ContentEndCheckMethod method)
                flash.EndCheckMethod = method;
            flash.IsTransparent = _transparentCheckBox.Checked;
        }
    }
}
