using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A cloud app player's name and description (the name may not be empty); for a published cloud app its version
    /// and notes too.
    /// </summary>
    public class CloudAppPropertiesControl : EntityPropertiesControl
    {
        readonly Label _nameLabel = new Label { Text = "&Name:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _nameTextBox = new TextBox { Location = new Point(110, 2), Width = 268 };
        readonly Label _descriptionLabel = new Label { Text = "&Description:", AutoSize = true, Location = new Point(0, 32) };
        readonly TextBox _descriptionTextBox = new TextBox { Location = new Point(110, 29), Width = 268 };
        readonly Label _versionLabel = new Label { Text = "&Version:", AutoSize = true, Location = new Point(0, 59) };
        readonly TextBox _versionTextBox = new TextBox { Location = new Point(110, 56), Width = 268 };
        readonly Label _notesLabel = new Label { Text = "N&otes:", AutoSize = true, Location = new Point(0, 86) };
        readonly TextBox _notesTextBox = new TextBox { Location = new Point(110, 83), Width = 268, Height = 46, Multiline = true, ScrollBars = ScrollBars.Vertical };

        public CloudAppPropertiesControl()
        {
            Size = new Size(382, 132);
            Controls.AddRange(new Control[] { _nameLabel, _nameTextBox, _descriptionLabel, _descriptionTextBox, _versionLabel, _versionTextBox, _notesLabel, _notesTextBox });
            foreach (Control control in Controls)
            {
                if (control is TextBox textBox)
                    textBox.TextChanged += (s, e) => RaiseStateChanged();
            }
        }

        public override string Caption => "Cloud app";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _nameTextBox.ReadOnly = _descriptionTextBox.ReadOnly = _versionTextBox.ReadOnly = _notesTextBox.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || _nameTextBox.Text.Trim().Length > 0;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var machine = (Machine)value;
            _nameTextBox.Text = machine.Name ?? string.Empty;
            _descriptionTextBox.Text = machine.Description ?? string.Empty;
            var app = value as CloudApp;
            _versionLabel.Visible = _versionTextBox.Visible = _notesLabel.Visible = _notesTextBox.Visible = app != null;
            _versionTextBox.Text = app?.Version ?? string.Empty;
            _notesTextBox.Text = app?.Notes ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var machine = (Machine)value;
            machine.Name = _nameTextBox.Text.Trim();
            machine.Description = _descriptionTextBox.Text;
            if (value is CloudApp app)
            {
                app.Version = _versionTextBox.Text.Trim();
                app.Notes = _notesTextBox.Text;
            }
        }
    }
}
