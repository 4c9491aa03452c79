using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The file a file-based content plays, typed or browsed for; the form names an unnamed content after it
    /// (<see cref="FileName"/>).
    /// </summary>
    public class FileBasedPropertiesControl : EntityPropertiesControl
    {
        readonly Label _label = new Label { Text = "&File:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _fileTextBox = new TextBox { Location = new Point(110, 2), Width = 236 };
        readonly Button _browseButton = new Button { Text = "&...", Location = new Point(348, 1), Size = new Size(30, 23) };

        public FileBasedPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.AddRange(new Control[] { _label, _fileTextBox, _browseButton });
            _fileTextBox.TextChanged += (s, e) => RaiseStateChanged();
            _browseButton.Click += BrowseButton_Click;
        }

        public override string Caption => "File";

        /// <summary>The file name being edited.</summary>
        public string FileName
        {
            get => _fileTextBox.Text.Trim();
            set => _fileTextBox.Text = value ?? string.Empty;
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _fileTextBox.ReadOnly = value;
                _browseButton.Enabled = !value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || FileName.Length > 0;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            FileName = ((Content)value).DynamicUrl?.Path;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var content = (Content)value;
            if (FileName != content.DynamicUrl?.Path)
                content.DynamicUrl = new DynamicUrl(FileName);
        }

        void BrowseButton_Click(object sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog { FileName = FileName };
            if (dialog.ShowDialog(this) == DialogResult.OK)
                FileName = dialog.FileName;
        }
    }
}
