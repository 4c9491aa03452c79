using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI
{
    /// <summary>Whether a PDF shows each page for a set time, and that time.</summary>
    public class PdfPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _usePageDurationCheckBox = new CheckBox { Text = "&Page duration:", AutoSize = true, Location = new Point(0, 3) };
        readonly TimeSpanControl _pageDurationControl = new TimeSpanControl { Location = new Point(110, 0) };

        public PdfPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_usePageDurationCheckBox);
            Controls.Add(_pageDurationControl);
            _usePageDurationCheckBox.CheckedChanged += (s, e) =>
            {
                _pageDurationControl.Enabled = _usePageDurationCheckBox.Checked;
                RaiseStateChanged();
            };
            _pageDurationControl.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "PDF";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _usePageDurationCheckBox.Enabled = !value;
                _pageDurationControl.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || !_usePageDurationCheckBox.Checked || _pageDurationControl.IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var pdf = (PdfContent)value;
            _usePageDurationCheckBox.Checked = pdf.UsePageDuration;
            _pageDurationControl.Enabled = pdf.UsePageDuration;
            _pageDurationControl.Value = pdf.PageDuration;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var pdf = (PdfContent)value;
            pdf.UsePageDuration = _usePageDurationCheckBox.Checked;
            if (pdf.UsePageDuration)
                pdf.PageDuration = _pageDurationControl.Value;
        }
    }
}
