using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A web map's mapping settings: the map service, its key, and the "you are here" place (address and title) the
    /// map centres on.
    /// </summary>
    public class VirtualEarthPropertiesControl : EntityPropertiesControl
    {
        readonly Label _mapTypeLabel = new Label { Text = "Map &service:", AutoSize = true, Location = new Point(0, 5) };
        readonly ComboBox _mapTypeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 2), Width = 150 };
        readonly Label _keyLabel = new Label { Text = "&Key:", AutoSize = true, Location = new Point(0, 32) };
        readonly TextBox _keyTextBox = new TextBox { Location = new Point(110, 29), Width = 268 };
        readonly Label _addressLabel = new Label { Text = "You are here &address:", AutoSize = true, Location = new Point(0, 59) };
        readonly TextBox _addressTextBox = new TextBox { Location = new Point(110, 56), Width = 268 };
        readonly Label _titleLabel = new Label { Text = "You are here &title:", AutoSize = true, Location = new Point(0, 86) };
        readonly TextBox _titleTextBox = new TextBox { Location = new Point(110, 83), Width = 268 };

        public VirtualEarthPropertiesControl()
        {
            Size = new Size(382, 108);
            Controls.AddRange(new Control[] { _mapTypeLabel, _mapTypeComboBox, _keyLabel, _keyTextBox, _addressLabel, _addressTextBox, _titleLabel, _titleTextBox });
            foreach (MapType type in Enum.GetValues(typeof(MapType)))
                _mapTypeComboBox.Items.Add(type);
            _mapTypeComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            _keyTextBox.TextChanged += (s, e) => RaiseStateChanged();
            _addressTextBox.TextChanged += (s, e) => RaiseStateChanged();
            _titleTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Mapping";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _mapTypeComboBox.Enabled = !value;
                _keyTextBox.ReadOnly = _addressTextBox.ReadOnly = _titleTextBox.ReadOnly = value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var map = (VirtualEarthContent)value;
            _mapTypeComboBox.SelectedItem = map.MapType;
            _keyTextBox.Text = map.Key ?? string.Empty;
            _addressTextBox.Text = map.YouAreHereAddress ?? string.Empty;
            _titleTextBox.Text = map.YouAreHereTitle ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var map = (VirtualEarthContent)value;
            if (_mapTypeComboBox.SelectedItem is MapType type)
                map.MapType = type;
            map.Key = _keyTextBox.Text.Trim();
            map.YouAreHereAddress = _addressTextBox.Text;
            map.YouAreHereTitle = _titleTextBox.Text;
        }
    }
}
