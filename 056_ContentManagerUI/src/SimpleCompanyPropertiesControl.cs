using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The new-install wizard's project page: the company's name, which is required.
    /// </summary>
    public class SimpleCompanyPropertiesControl : EntityPropertiesControl
    {
        private readonly TextBox _nameTextBox = new TextBox { Location = new Point(110, 12), Width = 300 };

        public SimpleCompanyPropertiesControl()
        {
            Size = new Size(430, 48);
            Controls.Add(new Label { Text = "Name: *", AutoSize = true, Location = new Point(8, 15) });
            Controls.Add(_nameTextBox);
            _nameTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid => _nameTextBox.Text.Trim().Length > 0;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool FinishButtonState => IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            if (value is ILevel company)
            {
                _nameTextBox.Text = company.Name;
            }
            RaiseStateChanged();
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (value is ILevel company)
            {
                company.Name = _nameTextBox.Text.Trim();
            }
        }
    }
}
