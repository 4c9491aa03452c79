using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>Which parts of each RSS item show (title, description, publication date) and the date's format.</summary>
    public class RssPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _titleCheckBox = new CheckBox { Text = "Show &title", AutoSize = true, Location = new Point(0, 2) };
        readonly CheckBox _descriptionCheckBox = new CheckBox { Text = "Show &description", AutoSize = true, Location = new Point(110, 2) };
        readonly CheckBox _pubDateCheckBox = new CheckBox { Text = "Show &publication date:", AutoSize = true, Location = new Point(0, 29) };
        readonly TextBox _pubDateFormatTextBox = new TextBox { Location = new Point(160, 27), Width = 218 };

        public RssPropertiesControl()
        {
            Size = new Size(382, 52);
            Controls.AddRange(new Control[] { _titleCheckBox, _descriptionCheckBox, _pubDateCheckBox, _pubDateFormatTextBox });
            _titleCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _descriptionCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _pubDateCheckBox.CheckedChanged += (s, e) =>
            {
                _pubDateFormatTextBox.Enabled = _pubDateCheckBox.Checked;
                RaiseStateChanged();
            };
            _pubDateFormatTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "RSS";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _titleCheckBox.Enabled = _descriptionCheckBox.Enabled = _pubDateCheckBox.Enabled = !value;
                _pubDateFormatTextBox.ReadOnly = value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var rss = (SyndicatedContent)value;
            _titleCheckBox.Checked = rss.UseTitle;
            _descriptionCheckBox.Checked = rss.UseDescription;
            _pubDateCheckBox.Checked = rss.UsePubDate;
            _pubDateFormatTextBox.Enabled = rss.UsePubDate;
            _pubDateFormatTextBox.Text = rss.PubDateFormat ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var rss = (SyndicatedContent)value;
            rss.UseTitle = _titleCheckBox.Checked;
            rss.UseDescription = _descriptionCheckBox.Checked;
            rss.UsePubDate = _pubDateCheckBox.Checked;
            rss.PubDateFormat = _pubDateFormatTextBox.Text;
        }
    }
}
