using System;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>Whether a PDF shows each page for a set time, and that time.</summary>
    public class PdfPropertiesControl : OptionalDurationPropertiesControl
    {
        public PdfPropertiesControl() : base("&Page duration:", "PDF")
        {
        }

        protected override (bool isChecked, TimeSpan duration) ReadValue(object value)
        {
            var pdf = (PdfContent)value;
            return (pdf.UsePageDuration, pdf.PageDuration);
        }

        protected override void WriteValue(object value, bool isChecked, TimeSpan duration)
        {
            var pdf = (PdfContent)value;
            pdf.UsePageDuration = isChecked;
            if (isChecked)
                pdf.PageDuration = duration;
        }
    }
}
