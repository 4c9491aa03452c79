using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>A web page's browser settings: whether it may open pop-ups, and the page elements to take out before it shows.</summary>
    public class HtmlPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _allowPopupsCheckBox = new CheckBox { Text = "Allow &pop-ups", AutoSize = true, Location = new Point(0, 2) };
        readonly Label _elementsLabel = new Label { Text = "&Elements to remove:", AutoSize = true, Location = new Point(0, 32) };
        readonly TextBox _elementsTextBox = new TextBox { Location = new Point(110, 29), Width = 268 };

        public HtmlPropertiesControl()
        {
            Size = new Size(382, 54);
            Controls.AddRange(new Control[] { _allowPopupsCheckBox, _elementsLabel, _elementsTextBox });
            _allowPopupsCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _elementsTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Web page";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _allowPopupsCheckBox.Enabled = !value;
                _elementsTextBox.ReadOnly = value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var html = (HtmlContent)value;
            _allowPopupsCheckBox.Checked = html.AllowPopups;
            _elementsTextBox.Text = html.ElementsToRemove ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var html = (HtmlContent)value;
            html.AllowPopups = _allowPopupsCheckBox.Checked;
            html.ElementsToRemove = _elementsTextBox.Text;
        }
    }
}
